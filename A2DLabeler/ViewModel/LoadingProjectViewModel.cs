using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SegmentationData.DataLoaders.DataLoaderLabeling;
using SegmentationData.Events;
using SegmentationData.Exceptions;
using SegmentationData.Interfaces;
using SegmenterData.Interfaces;
using SegmenterZoom.Component;
using SegmenterZoom.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SegmenterZoom.ViewModel
{


    /// <summary>
    /// The main view model of the loading project view. The project is read and data is passed to the corresponding model.
    /// </summary>

    public class LoadingProjectViewModel : ViewModelBase
    {
        #region fields

        private Project project;
        private List<ISeries> grayscaleSeries;
        private List<ISeries> labelSeries;
        private ObservableCollection<string> seriesNames;
        private string selectedSeries;
        private string description;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadingProjectViewModel"/> class.
        /// </summary>
        public LoadingProjectViewModel()
        {
            // Every LoadProjectEvent on the default messenger reaches this instance from
            // construction on, and each one reloads the project.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<LoadProjectEvent>(
                this,
                msg => this.ReceiveLoadProjectEvent(msg));

            // The lists start empty, so name lookups in SelectedSeries and AddSeries find nothing
            // rather than throwing before a project is loaded.
            this.grayscaleSeries = new List<ISeries>();
            this.labelSeries = new List<ISeries>();
        }

        #region properties

        private string projectName = string.Empty;

        /// <summary>
        /// Gets or sets the name of the project.
        /// </summary>
        /// <value>
        /// The name of the project.
        /// </value>
        public string ProjectName
        {
            get
            {
                return this.projectName;
            }

            set
            {
                if (this.projectName == value)
                {
                    return;
                }

                this.projectName = value;
                this.RaisePropertyChanged(() => this.ProjectName);
            }
        }

        private string folderPath = string.Empty;

        /// <summary>
        /// Gets or sets the folder path of the project.
        /// </summary>
        /// <value>
        /// The folder path of the project.
        /// </value>
        public string FolderPath
        {
            get
            {
                return this.folderPath;
            }

            set
            {
                if (this.folderPath == value)
                {
                    return;
                }

                this.folderPath = value;
                this.RaisePropertyChanged(() => this.FolderPath);
            }
        }

        /// <summary>
        /// Gets or sets the label series names. These names are shown in a combo box.
        /// </summary>
        /// <value>
        /// The series names.
        /// </value>
        public ObservableCollection<string> SeriesNames
        {
            get
            {
                return seriesNames;
            }

            set
            {
                if (seriesNames == value)
                {
                    return;
                }

                seriesNames = value;
                RaisePropertyChanged("SeriesNames");
            }
        }

        /// <summary>
        /// Gets or sets the selected series. If the series is changed the description should also change. In addition it
        /// is necessary to pass the selected series to start the program.
        /// </summary>
        /// <value>
        /// The selected series.
        /// </value>
        public string SelectedSeries
        {
            get
            {
                return selectedSeries;
            }

            set
            {
                if (selectedSeries == value)
                {
                    return;
                }

                selectedSeries = value;
                this.RaisePropertyChanged("SelectedSeries");
                // Find returns null when no label series has this name, or when the selection is
                // cleared. The Description getter then shows its placeholder text.
                this.Description = labelSeries.Find(x => x.Name == value)?.Description;
            }
        }

        /// <summary>
        /// Gets or sets the description of the selected series. It might be empty.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
           get 
            {
                // Null and empty both read as the placeholder, so a bound view never shows a
                // blank. The setter still compares against the raw field.
                if (string.IsNullOrEmpty(description))
                {
                    return "No description available";
                }

                return description;
            }

            set
            {
                if (description == value)
                {
                    return;
                }

                description = value;
                this.RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// The method which is called to close the view.
        /// </summary>
        public System.Action CloseAction { get; set; }
        #endregion

        #region receivers
        /// <summary>
        /// Reads the project based on the project path. It tries to load the project and if it fails an error dialog is shown. In addition data is passed
        /// to the corresponding model.
        /// </summary>
        /// <param name="loadProjectEvent">The load project event.</param>
        private void ReceiveLoadProjectEvent(LoadProjectEvent loadProjectEvent)
        {
            try
            {
                var projectBrowser = new ProjectBrowser();
                // The loading event is sent before OpenProject so the spinner is visible during
                // the read. Every exit below sends LoadingEndedEvent to hide it again.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                    new LoadingStartedEvent()
                    {
                        LoadingMessage = "Trying to open the data collection, please wait...",
                        LoadingSpinnerVisibility = Visibility.Visible
                    });

                this.project = (Project)projectBrowser.OpenProject(loadProjectEvent.ProjectPath);

            }

            catch (ProjectInitException e)
            {
                // On an initialization failure the error is reported and the view stays open, so
                // another project can be chosen.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new NotificationEvent(AlertLevel.Error,e.Message));
                this.project = null;
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new LoadingEndedEvent());
                return;
            }

            catch(NullReferenceException)
            {
                // A NullReferenceException during opening is reported as missing or corrupt
                // labelling tasks. Unlike the case above, this also closes the view.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, "Error loading the data collection, no labelling task defined or the labeling tasks are corrupted."));

                // The close is queued on the dispatcher, so it runs only after this handler has
                // returned and LoadingEndedEvent has been sent.
                Application.Current.Dispatcher.BeginInvoke( 
                 (Action)(() =>
                 {
                     this.CloseAction.Invoke();
                 }));

                this.project = null;
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new LoadingEndedEvent());
                return;
            }
            

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                new LoadingEndedEvent()
                {
                    Message = "Data collection opened successfully"
                });

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                new ProjectOpenEvent()
                {
                    ProjectPath = loadProjectEvent.ProjectPath
                });

            // Confirm rebuilds the project path from this folder and the project's Name rather
            // than from the file name. For example, "C:\data" and "proj" give "C:\data\proj".
            FolderPath = Path.GetDirectoryName(loadProjectEvent.ProjectPath);
            ProjectName = this.project.Name;

            // get the series by checking one criteria
            System.Console.WriteLine("Series:");
            var series = this.project.SeriesList;

            // Each series lands in exactly one list. Series with no device segments become
            // grayscale sources, and series with at least one become label series.
            this.grayscaleSeries = series.Where(x => x.DeviceSegments.Count == 0).ToList();
            this.labelSeries = series.Where(x => x.DeviceSegments.Count != 0).ToList();

            // A fresh collection on each load drops names from any earlier project and replaces
            // the bound list.
            this.SeriesNames = new ObservableCollection<string>();

            foreach (var item in this.labelSeries)
            {
                System.Console.WriteLine(item.Name);
                this.SeriesNames.Add(item.Name);
            }

            // The first label series is preselected. With none, the selection is null and
            // ConfirmCommand cannot execute.
            this.SelectedSeries = this.SeriesNames.Count == 0 ? null : this.SeriesNames[0];
            
        }
        #endregion

        /// <summary>
        /// Gets the command to confirm the loaded series. Afterwards the event is send so the workspace model can be updated.
        /// </summary>
        /// <value>
        /// The confirm command.
        /// </value>
        public ICommand ConfirmCommand
        {
            get
            {
                // A new RelayCommand is built on every get. Its CanExecute depends only on whether
                // SelectedSeries is null.
                return new RelayCommand(Confirm, ConfirmCanExecute);
            }
        }

        /// <summary>
        /// Gets the command to add a new label series which was not part of the groundtruth.
        /// </summary>
        /// <value>
        /// The add series command.
        /// </value>
        public ICommand AddSeriesCommand
        {
            get
            {
                return new RelayCommand(AddSeries);
            }
        }

        /// <summary>
        /// Closes the opened view and passes selected series.
        /// </summary>
        private void Confirm()
        {
            // The view is closed before ProjectReadyEvent is sent.
            this.CloseAction();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                new ProjectReadyEvent()
                {
                    ProjectPath = Path.Combine(this.FolderPath,this.ProjectName),
                    SelectedSeries = this.SelectedSeries
                });
        }

        /// <summary>
        /// Determines whether [can confirm] [the series].
        /// </summary>
        /// <returns>True if series is selected.</returns>
        private bool ConfirmCanExecute()
        {
            if(SelectedSeries == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens a dialog so a new series can be added to the open project.
        /// </summary>
        private void AddSeries()
        {
            var newSeriesVM = new NewSeriesViewModel(this.grayscaleSeries,this.labelSeries);
            var newSeriesWindow = new NewSeriesDialog(newSeriesVM);
            newSeriesWindow.Owner = Application.Current.MainWindow;
            newSeriesWindow.DataContext = newSeriesVM;
            var result = newSeriesWindow.ShowDialog();

            if (result == true)
            {
                // The chosen source is looked up by name among the grayscale series only. It is
                // null when nothing matches.
                ISeries sourceSeries = this.grayscaleSeries.Find(x => x.Name == newSeriesVM.SelectedSource);

                try
                {
                    // If CreateSeries throws CreateSeriesException, nothing below runs. The lists
                    // and names then stay as they were.
                    ISeries newSeries = this.project.CreateSeries(newSeriesVM.Name, sourceSeries);
                    newSeries.Description = newSeriesVM.Description;
                    this.labelSeries.Add(newSeries);
                    this.SeriesNames.Add(newSeriesVM.Name);
                    // The series is added to labelSeries before it is selected, so the Description
                    // lookup in SelectedSeries finds the new series.
                    this.SelectedSeries = newSeriesVM.Name;

                    List<IDeviceSegment> labels = new List<IDeviceSegment>();
                    int i = 0;

                    foreach (var item in newSeriesVM.Labels)
                    {
                        // Labels are numbered in dialog order, with i + 1 and i as the last two
                        // arguments. For example, three labels get (1, 0), (2, 1) and (3, 2).
                        labels.Add(new Label(item.Name, item.MyColor.ToString(), i + 1, i));
                        i++;
                    }

                    //Store all the labels        
                    foreach (var label in labels)
                    {
                        // Each label is saved on its own. If one fails with SaveTaskException, the
                        // failure is reported and the rest are still added. The new series is kept
                        // either way.
                        try
                        {
                            newSeries.AddDeviceSegment(label);
                        }
                        catch (SaveTaskException e)
                        {
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                                new NotificationEvent(AlertLevel.Error, e.Message));
                        }
                    }
                }


                catch (CreateSeriesException e)
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new NotificationEvent(AlertLevel.Error,e.Message));
                }

            }
        }
    }
}
