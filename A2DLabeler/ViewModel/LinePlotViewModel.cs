/*
 * Keeps a two-series LiveCharts line plot of loss per epoch during training. Series 0 holds
 * validation loss and series 1 train loss, both stored as log10 values. ProgressEvent messages add
 * points through AddValue with repeat checking on. A TrainStateEvent shows the plot when training
 * starts, and clears both series and hides the plot when training stops. YFormatter turns
 * log-scale axis values back into losses rounded to three significant digits.
 */
using GalaSoft.MvvmLight;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using MLWS.Models;
using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using SegmenterZoom.Events;

namespace SegmenterZoom.ViewModel
{
    public class LinePlotViewModel : ViewModelBase
    {
        #region Private

        private LiveCharts.SeriesCollection chartSeries;
        /// <summary>
        /// This is a floor for losses before taking log10, so a zero or negative loss plots at -6
        /// instead of negative infinity or NaN.
        /// </summary>
        private readonly double epsilon = 0.000001;
        private System.Windows.Visibility linePLotVisibility = Visibility.Hidden;
        private Func<double, string> yFormatter;

        #endregion

        public Visibility LinePlotVisibility
        {
            get { return linePLotVisibility; }
            set
            {
                if (linePLotVisibility != value)
                {
                    linePLotVisibility = value;
                    RaisePropertyChanged(() => LinePlotVisibility);
                }
            }
        }

        public LiveCharts.SeriesCollection ChartSeries
        {
            get { return chartSeries; }
            set
            {
                if (chartSeries == value)
                    return;

                chartSeries = value;
                RaisePropertyChanged(() => ChartSeries);
            }
        }

        public Func<double, string> YFormatter
        {
            get { return yFormatter; }
            set
            {
                if (yFormatter == value)
                    return;

                yFormatter = value;
                RaisePropertyChanged(() => YFormatter);
            }
        }

        public LinePlotViewModel()
        {
            ChartSeries = new LiveCharts.SeriesCollection
            {
                new LineSeries
                {
                    Title          = "Validation",
                    Values         = new ChartValues<ObservablePoint>(),
                    PointGeometry  = DefaultGeometries.None
                },

                new LineSeries
                {
                    Title          = "Train",
                    Values         = new ChartValues<ObservablePoint>(),
                    PointGeometry  = DefaultGeometries.None
                }
            };

            // Axis values are log10 losses, so -1.5 becomes 10^-1.5, about 0.0316228, which
            // RoundToSignificantDigits turns into 0.0316.
            YFormatter = (value) => RoundToSignificantDigits(Math.Pow(10, value), 3).ToString();

            // Register for message on whether the line plot needs be visible.
            Messenger.Default.Register<TrainStateEvent>(this, msg => ReceiveTrainStateEvent(msg));
            Messenger.Default.Register<ProgressEvent>(this, msg => ReceiveProgressEvent(msg));
        }

        #region Message Receivers
        private void ReceiveTrainStateEvent(TrainStateEvent trainStateEvent)
        {
            if (trainStateEvent.IsTraining)
                LinePlotVisibility = Visibility.Visible;
            else
            {
                // Index 0 is validation and index 1 is train, following the order in the
                // constructor.
                ChartSeries[0].Values.Clear();
                ChartSeries[1].Values.Clear();
                LinePlotVisibility = Visibility.Hidden;
            }
        }

        private void ReceiveProgressEvent(ProgressEvent progressEvent)
        {
            AddValue(progressEvent.Progress, true);
        }
        #endregion

        private double RoundToSignificantDigits(double d, int digits)
        {
            if (d == 0)
                return 0;

            // The scale is the power of ten just above |d|. For 0.0316228: log10 gives about -1.5,
            // the floor is -2, so the scale is 0.1; 0.316228 rounded to 3 decimals is 0.316, and
            // times 0.1 gives 0.0316.
            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
            return scale * Math.Round(d / scale, digits);
        }

        /// <summary>
        /// Add train and validation values to a line plot
        /// </summary>
        public void AddValue(ProgressItem item, bool noRepeat = false)
        {
            // A loss of 0.01 plots at -2, and a loss of 0 is clamped to epsilon and plots at -6.
            var valLog = Math.Log10(Math.Max(item.ValidationLoss, epsilon));
            var trainLog = Math.Log10(Math.Max(item.TrainLoss, epsilon));

            if (noRepeat)
            {
                // Only the last validation value is compared, with exact equality. A match drops
                // both points, even when the train loss or the epoch differ.
                int lastId = ChartSeries[0].Values.Count;
                if (lastId > 0 && ((ObservablePoint)ChartSeries[0].Values[lastId - 1]).Y == valLog)
                    return;
            }


            // X is the epoch. Both series always get a point together, so their counts and indices
            // stay aligned.
            ChartSeries[0].Values.Add(new ObservablePoint(item.Epoch, valLog));
            ChartSeries[1].Values.Add(new ObservablePoint(item.Epoch, trainLog));
        }
    }
}
