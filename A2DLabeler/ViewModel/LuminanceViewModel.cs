/*
 * Holds a luminance window for data binding: fixed bounds MinimumValue and MaximumValue, a
 * selected LowerValue–UpperValue pair, and MinRange and MaxRange. Every setter stores the value
 * and raises PropertyChanged, even when the value has not changed. ResetValues widens the selected
 * pair back to the full bounds.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace SegmenterZoom.ViewModel
{

    public class LuminanceViewModel : ViewModelBase
    {
        private double minimumValue;

        private double maximumValue;

        private double upperValue;

        private double lowerValue;

        public double MinimumValue
        {
            get { return this.minimumValue; }
            set { this.minimumValue = value; this.RaisePropertyChanged("MinimumValue"); }
        }

        public double MaximumValue
        {
            get { return this.maximumValue; }
            set { this.maximumValue = value; this.RaisePropertyChanged("MaximumValue"); }
        }

        public double UpperValue
        {
            get { return this.upperValue; }
            set { this.upperValue = value; this.RaisePropertyChanged("UpperValue"); }
        }

        public double LowerValue
        {
            get { return this.lowerValue; }
            set { this.lowerValue = value; this.RaisePropertyChanged("LowerValue"); }
        }
        public double minRange;
        public double MinRange
        { 
            get { return this.minRange; }
            set { this.minRange = value; this.RaisePropertyChanged("MinRange"); }
        }

        public double maxRange;
        public double MaxRange
        {
            get { return this.maxRange; }
            set { this.maxRange = value; this.RaisePropertyChanged("MaxRange"); }
        }

        public LuminanceViewModel()
        {
            this.MaximumValue = 1.00;
            this.MinimumValue = 0.00;
            this.MinRange = 0.01;
            this.MaxRange = 1.00;
            // The bounds must be set first, because ResetValues copies them; after this call
            // LowerValue is 0.00 and UpperValue is 1.00.
            this.ResetValues();
        }

        /// <summary>
        /// It reads the current bounds, so if MinimumValue or MaximumValue changed after
        /// construction, the selection resets to the new values.
        /// </summary>
        public void ResetValues()
        {
            this.UpperValue = this.MaximumValue;
            this.LowerValue = this.MinimumValue;
        }
    }
}
