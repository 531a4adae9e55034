/*
 * Holds what a 2D image view binds to: the image and label sources, eight segment colours, the
 * tooltip size and the luminance window bounds. SetColors fills the eight colour slots from the
 * first eight segments of a list and resets the unused slots to the default colour. Assigning
 * LuminanceVm subscribes to that object's PropertyChanged. Its LowerValue and UpperValue changes
 * are raised again under the same names here, so bindings re-read this class's derived LowerValue
 * and UpperValue, which are recomputed from the luminance model on every read. The colour and
 * tooltip setters skip notification when the value is unchanged, while the two image setters
 * always notify.
 */
using System.ComponentModel;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using SegmenterZoom.Events;
using System.Windows;
using System.Collections.ObjectModel;
using SegmenterData.Interfaces;

namespace SegmenterZoom.ViewModel
{
    /// <summary>
    /// This class contains image viewer ViewModel.
    /// </summary>
    public class ImageViewerViewModel : ViewModelBase
    {
        #region Private

        private ImageSource currentImageRawData;
        private ImageSource currentLabelRawData;
        private Color color1shader;
        private Color color2shader;
        private Color color3shader;
        private Color color4shader;
        private Color color5shader;
        private Color color6shader;
        private Color color7shader;
        private Color color8shader;
        private int tooltipWidth;
        private int tooltipHeight;

        #endregion

        #region Public

        public ImageSource CurrentImageRawData
        {
            // Unlike the colour and tooltip setters, this notifies even when the same source is
            // assigned again, so bindings refresh on every assignment.
            set { currentImageRawData = value; RaisePropertyChanged("CurrentImageRawData"); }
            get { return currentImageRawData; }
        }

        public ImageSource CurrentLabelRawData
        {
            set { currentLabelRawData = value; RaisePropertyChanged("CurrentLabelRawData"); }
            get { return currentLabelRawData; }
        }

        public Color Color1Shader
        {
            set
            {
                // An equal colour returns early, so SetColors can reassign all eight slots and
                // only the slots that really changed raise PropertyChanged.
                if (color1shader == value)
                    return;
                color1shader = value;
                RaisePropertyChanged("Color1Shader");
            }
            get { return color1shader; }
        }

        public Color Color2Shader
        {
            set
            {
                if (color2shader == value)
                    return;
                color2shader = value;
                RaisePropertyChanged("Color2Shader");
            }
            get { return color2shader; }
        }

        public Color Color3Shader
        {
            set
            {
                if (color3shader == value)
                    return;
                color3shader = value;
                RaisePropertyChanged("Color3Shader");
            }
            get { return color3shader; }
        }

        public Color Color4Shader
        {
            set
            {
                if (color4shader == value)
                    return;
                color4shader = value;
                RaisePropertyChanged("Color4Shader");
            }
            get { return color4shader; }
        }

        public Color Color5Shader
        {
            set
            {
                if (color5shader == value)
                    return;
                color5shader = value;
                RaisePropertyChanged("Color5Shader");
            }
            get { return color5shader; }
        }

        public Color Color6Shader
        {
            set
            {
                if (color6shader == value)
                    return;
                color6shader = value;
                RaisePropertyChanged("Color6Shader");
            }
            get { return color6shader; }
        }

        public Color Color7Shader
        {
            set
            {
                if (color7shader == value)
                    return;
                color7shader = value;
                RaisePropertyChanged("Color7Shader");
            }
            get { return color7shader; }
        }

        public Color Color8Shader
        {
            set
            {
                if (color8shader == value)
                    return;
                color8shader = value;
                RaisePropertyChanged("Color8Shader");
            }
            get { return color8shader; }
        }

        public int TooltipWidth
        {
            set
            {
                if (tooltipWidth == value)
                    return;
                tooltipWidth = value;
                RaisePropertyChanged("TooltipWidth");
            }
            get { return tooltipWidth; }
        }

        public int TooltipHeight
        {
            set
            {
                if (tooltipHeight == value)
                    return;
                tooltipHeight = value;
                RaisePropertyChanged("TooltipHeight");
            }
            get { return tooltipHeight; }
        }

        private LuminanceViewModel luminanceVm;

        public LuminanceViewModel LuminanceVm
        {
            get { return luminanceVm; }
            set
            {
                luminanceVm = value;
                // From here on, this object's changes reach OnPropertyChanged, which relays only
                // the two luminance bounds.
                luminanceVm.PropertyChanged += OnPropertyChanged;
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Notifications from any object other than the current luminanceVm are ignored, so
            // only the model now held here drives LowerValue and UpperValue.
            if (sender != luminanceVm)
                return;

            // The names are relayed unchanged because this class exposes getters of the same
            // names, which compute their values from the luminance model.
            if (args.PropertyName == "LowerValue")
                RaisePropertyChanged("LowerValue");
            if (args.PropertyName == "UpperValue")
                RaisePropertyChanged("UpperValue");
        }

        // MVVM: the 3DImageViewer did not need a luminance VM, 
        // instead the shade slider ModelView data was bound directly to the 3DImageViewer.
        // Here with using MVVM the 2DImageViewer needs to hold a luminance VM.
        // Hence, in MultiImageViewer.xaml: "LowerValue" and "UpperValue" need to be accessed from this class.
        public double LowerValue
        {
            get
            {
                // The lower bound is divided by the width of the range without subtracting
                // MinimumValue; for example, Min 0, Max 1000 and Lower 250 give 0.25. With no
                // luminance model the value is 0, and UpperValue falls back to 1, so the window
                // then spans 0 to 1.
                return LuminanceVm != null ?
                    LuminanceVm.LowerValue / (LuminanceVm.MaximumValue - LuminanceVm.MinimumValue) : 0;
            }
        }

        public double UpperValue
        {
            get
            {
                // This scales the upper bound the same way as LowerValue; for example, Min 0, Max
                // 1000 and Upper 800 give 0.8.
                return LuminanceVm != null ?
                    LuminanceVm.UpperValue / (LuminanceVm.MaximumValue - LuminanceVm.MinimumValue) : 1;
            }
        }

        /// <summary>
        /// Function that sets the colors of the ShaderNode (ImageViewerModel) to be like the colors of the segments
        /// </summary>
        public void SetColors(ObservableCollection<IDeviceSegment> segmentList)
        {
            // Slot n takes segment n's Color string, parsed by ColorConverter (for example
            // "#FF0000" or "Red") and unboxed to Color. Slots past the end of the list get
            // default(Color), whose channels are all zero. Segments after the eighth are not used.
            Color1Shader = (Color)(segmentList.Count > 0 ? ColorConverter.ConvertFromString(segmentList[0].Color) : default(Color));
            Color2Shader = (Color)(segmentList.Count > 1 ? ColorConverter.ConvertFromString(segmentList[1].Color) : default(Color));
            Color3Shader = (Color)(segmentList.Count > 2 ? ColorConverter.ConvertFromString(segmentList[2].Color) : default(Color));
            Color4Shader = (Color)(segmentList.Count > 3 ? ColorConverter.ConvertFromString(segmentList[3].Color) : default(Color));
            Color5Shader = (Color)(segmentList.Count > 4 ? ColorConverter.ConvertFromString(segmentList[4].Color) : default(Color));
            Color6Shader = (Color)(segmentList.Count > 5 ? ColorConverter.ConvertFromString(segmentList[5].Color) : default(Color));
            Color7Shader = (Color)(segmentList.Count > 6 ? ColorConverter.ConvertFromString(segmentList[6].Color) : default(Color));
            Color8Shader = (Color)(segmentList.Count > 7 ? ColorConverter.ConvertFromString(segmentList[7].Color) : default(Color));
        }

        #endregion
    }
}
