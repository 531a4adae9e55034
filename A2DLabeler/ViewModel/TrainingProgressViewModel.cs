/*
 * Shows the name and population of the project being trained while training runs. A
 * TrainStateEvent switches the text between visible and hidden, and a TrainingProjectEvent
 * replaces both strings; the two events are independent, so the strings can change while hidden.
 * Each setter skips equal values, so no notification is raised for a repeat.
 */
using SegmenterZoom.Events;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight;
using System.Linq.Expressions;
using GalaSoft.MvvmLight.CommandWpf;

namespace SegmenterZoom.ViewModel
{
    /// <summary>
    /// A glorified text warning box.
    /// </summary>
    public class TrainingProgressViewModel : ViewModelBase
    {
        public string CurrentProjectPopulation
        {
            get { return currentProjectPopulation; }

            set
            {
                if (currentProjectPopulation == value)
                {
                    return;
                }

                currentProjectPopulation = value;
                RaisePropertyChanged(() => CurrentProjectPopulation);
            }
        }

        public string CurrentProjectName
        {
            get { return currentProjectName; }

            set
            {
                if (currentProjectName == value)
                {
                    return;
                }

                currentProjectName = value;
                RaisePropertyChanged(() => CurrentProjectName);
            }
        }

        public Visibility TextVisibility
        {
            get { return textVisibility; }

            set
            {
                if (textVisibility == value)
                {
                    return;
                }

                textVisibility = value;
                RaisePropertyChanged(() => TextVisibility);
            }
        }

        /// <summary>
        /// Only IsTraining matters: true shows the text and false hides it.
        /// </summary>
        private void ReceiveTrainStateEvent(TrainStateEvent trainStateEvent)
        {
            if (trainStateEvent.IsTraining)
            {
                TextVisibility = Visibility.Visible;
            }
            else
            {
                TextVisibility = Visibility.Hidden;
            }
        }

        private void ReceiveTrainingProjectEvent(TrainingProjectEvent projectEvent)
        {
            // Both values are copied as given, so the event's strings replace the default labels
            // in full.
            CurrentProjectName = projectEvent.ProjectName;
            CurrentProjectPopulation = projectEvent.ProjectPopulation;
        }

        /// <summary>
        /// These defaults stay on show until the first TrainingProjectEvent arrives.
        /// </summary>
        private string currentProjectPopulation = "Project Population: 0";
        private string currentProjectName = "Project Name:";
        private Visibility textVisibility = Visibility.Hidden;

        public TrainingProgressViewModel()
        {
            // Registered on the default messenger against this instance, so updates arrive once
            // the view model is constructed.
            Messenger.Default.Register<TrainStateEvent>(this, msg => ReceiveTrainStateEvent(msg));
            Messenger.Default.Register<TrainingProjectEvent>(this, msg => ReceiveTrainingProjectEvent(msg));
        }
    }

}
