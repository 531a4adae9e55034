/*
 * Backs a dialog that creates a new labeling series. The user enters a name and a description,
 * picks a grayscale source series and adds up to eight labels. The existing grayscale and label
 * series passed to the constructor fill the source list and rule out names already in use.
 * Validation sits in two places: ConfirmCanExecute gates the confirm command, and the
 * IDataErrorInfo indexer returns messages for Name and SelectedSource. Any add or remove on the
 * label collection calls Validate, which re-raises property notifications so that bindings check
 * again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SegmentationData.Interfaces;
using SegmenterZoom.Utilities;
using UnifiedUI.Utils;

namespace SegmenterZoom.ViewModel
{
    public class NewSeriesViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Used for the case-insensitive lookups in IsNameUnique; the grayscale names also fill
        /// PossibleSourceSeries.
        /// </summary>
        private readonly List<ISeries> grayscaleSeries;
        private readonly List<ISeries> labelSeries;

        private const int MaxNumberOfLabels = 8;
        private ObservableCollection<string> possibleSourceSeries;
        private string selectedSource;
        private string name = string.Empty;
        private string description = string.Empty;

        public string Name
        {
            get { return name; }
            set
            {
                // Invalid characters are stripped before the equality check, so typing "a?b"
                // stores "ab".
                value = RemoveUnsupportedCharacters(value);
                if (name == value) return;
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        private string RemoveUnsupportedCharacters(string name)
        {
            // Path and file-name invalid sets overlap, so some characters are processed twice;
            // each Replace removes every occurrence, so the second pass finds nothing.
            var invalidCharacters = new string(Path.GetInvalidPathChars()) + new string(Path.GetInvalidFileNameChars());

            for (var index = 0; index < invalidCharacters.Length; index++)
            {
                var c = invalidCharacters[index];
                name = name.Replace(c.ToString(), string.Empty);
            }

            return name;
        }

        public string Description
        {
            get { return description; }
            set
            {
                if (description == value) return;
                description = value;
                RaisePropertyChanged("Description");
            }
        }

        public ObservableCollection<string> PossibleSourceSeries
        {
            get { return possibleSourceSeries; }
            set
            {
                if (possibleSourceSeries == value)
                    return;
                possibleSourceSeries = value;
                RaisePropertyChanged("PossibleSourceSeries");
            }
        }

        public string SelectedSource
        {
            get { return selectedSource; }
            set
            {
                if (selectedSource == value)
                    return;
                selectedSource = value;
                RaisePropertyChanged("SelectedSource");
            }
        }

        public ObservableCollection<CreatingLabelViewModel> Labels { get; }

        public Action CloseAction { get; set; }

        public System.Windows.Input.ICommand AddLabelCommand
        {
            // AddLabelCanExecute caps the collection at MaxNumberOfLabels (eight).
            get { return new RelayCommand(AddLabel, AddLabelCanExecute); }
        }

        public System.Windows.Input.ICommand RemoveLabelCommand
        {
            // Removal raises CollectionChanged, which runs Validate.
            get { return new RelayCommand<CreatingLabelViewModel>(param => RemoveLabel(param)); }
        }

        public System.Windows.Input.ICommand ConfirmCommand
        {
            get { return new RelayCommand(Confirm, ConfirmCanExecute); }
        }

        private void AddLabel()
        {
            Labels.Add(new CreatingLabelViewModel(this));
        }

        private bool AddLabelCanExecute()
        {
            return Labels.Count < MaxNumberOfLabels;
        }

        private void RemoveLabel(CreatingLabelViewModel item)
        {
            Labels.Remove(item);
        }

        private void Confirm()
        {
            // Only invokes CloseAction; it must be set before the command runs, or the call throws
            // NullReferenceException.
            CloseAction();
        }

        private bool ConfirmCanExecute()
        {
            // must have a name
            if (string.IsNullOrWhiteSpace(Name)) return false;

            // must have a selected source
            if (IsSourceEmpty()) return false;

            // must be unique
            if (!IsNameUnique()) return false;

            // must be usable as a file name
            if (IsNameReserved()) return false;

            // must have at least one entry
            if (Labels.Count == 0) return false;

            // every label must have a name
            // and the names must be unique
            var distinctNames = Labels.DistinctBy(x => x.Name);
            int totalCount = Labels.Count();
            // With labels named A, B, A, there are two distinct names against a total of three, so
            // confirmation is blocked; any blank name also blocks it.
            if (Labels.Count(x => string.IsNullOrWhiteSpace(x.Name)) > 0 || distinctNames.Count() != totalCount)
            {
                return false;
            }

            // must contain N unique colors
            var distinctColors = Labels.DistinctBy(x => x.MyColor.ToString()).Count();
            // Colors are compared by their string form; if two of three labels share a color, the
            // distinct count is 2 against 3 and confirmation is blocked.
            totalCount = Labels.Count();
            if (distinctColors != totalCount)
            {
                return false;
            }

            return true;
        }

        public NewSeriesViewModel(List<ISeries> gray, List<ISeries> labels)
        {
            grayscaleSeries = gray;
            labelSeries = labels;

            PossibleSourceSeries = new ObservableCollection<string>();
            foreach (var source in grayscaleSeries)
            {
                PossibleSourceSeries.Add(source.Name);
            }

            // With no grayscale series, SelectedSource is null, and both ConfirmCanExecute and the
            // indexer treat that as a missing source.
            SelectedSource = PossibleSourceSeries.Count > 0 ? PossibleSourceSeries[0] : null;

            Labels = new ObservableCollection<CreatingLabelViewModel>();
            // Only adds, removes and resets of rows trigger Validate; edits inside a row do not
            // come through this handler.
            Labels.CollectionChanged += LabelsCollectionChanged;
        }

        private void LabelsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // validation method for names and colors for the entire labels collection
            Validate();
        }

        // Since name is in all grayscale and label series, need to validate that user didn't
        // reuse a name they have previously used for grayscale series
        public void Validate()
        {
            // Try changing properties that Confirm Button Binds to
            RaisePropertyChanged(nameof(SelectedSource));
            RaisePropertyChanged(nameof(Labels));

            // This will check each row in labels and make sure the Name and Color are unique
            foreach (var label in Labels)
            {
                // Re-raising each row's Name and MyColor lets bindings on those rows run their
                // validation again after the set of rows changes.
                label.RaisePropertyChanged(nameof(CreatingLabelViewModel.Name));
                label.RaisePropertyChanged(nameof(CreatingLabelViewModel.MyColor));
            }
        }

        private bool IsSourceEmpty()
        {
            return string.IsNullOrEmpty(SelectedSource);
        }

        private bool IsNameUnique()
        {
            // Both sides are lowercased, so "Liver" clashes with an existing "liver". Names of
            // existing grayscale and label series are both checked.
            if (grayscaleSeries.Find(x => x.Name.ToLower() == Name.ToLower()) != null)
            {
                return false;
            }

            if (labelSeries.Find(x => x.Name.ToLower() == Name.ToLower()) != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// No object-level error; all messages come from the per-property indexer.
        /// </summary>
        public string Error { get { return null; } }

        public string this[string columnName]
        {
            get
            {
                // input validation
                if (columnName == "Name")
                {
                    // The uniqueness check runs first, so a name that is both taken and reserved
                    // shows only the first message; the message uses the already stripped name.
                    if (!IsNameUnique())
                    {
                        return $"The data collection already contains a labeling task named {name}.";
                    }

                    if (IsNameReserved())
                    {
                        return $"The name is a reserved Windows file name: {name}";
                    }
                }

                if (columnName == "SelectedSource")
                {
                    if (IsSourceEmpty())
                    {
                        return "A source containing grayscale images must be specified.";
                    }
                }

                return null;
            }
        }

        private bool IsNameReserved()
        {
            // FileUtils decides which names count as reserved.
            return FileUtils.IsReservedFileName(Name);
        }
    }
}
