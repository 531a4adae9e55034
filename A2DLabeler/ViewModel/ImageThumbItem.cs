using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;

namespace SegmenterZoom.ViewModel
{
    /// <summary>
    /// A thumbnail of the image strip: an image of the folder or data collection, or a training image of the server.
    /// </summary>
    public class ImageThumbItem : ViewModelBase
    {
        private int index;
        private string fileName;
        private string dbFileName;
        private string hash;
        private string title;
        private string toolTip;
        private Brush brushColor;
        private bool isSelected;
        private bool isSelectedVersionVisible;
        /// <summary>
        /// A new item starts with IncludeVisibility Visible and ExcludeVisibility Hidden. The two
        /// are set independently; nothing here keeps them opposite.
        /// </summary>
        private Visibility includeVisibility = Visibility.Visible;
        private Visibility excludeVisibility = Visibility.Hidden;
        private ImageViewerViewModel imageViewerVM;

        /// <summary>
        /// Every setter of this class raises PropertyChanged, even when the value is unchanged, so
        /// bound views refresh on each assignment.
        /// </summary>
        public int Index
        {
            get { return index; }
            set { index = value; RaisePropertyChanged(nameof(Index)); }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; RaisePropertyChanged(nameof(FileName)); }
        }

        public string DbFileName
        {
            get { return dbFileName; }
            set { dbFileName = value; RaisePropertyChanged(nameof(DbFileName)); }
        }

        public string Hash
        {
            get { return hash; }
            set { hash = value; RaisePropertyChanged(nameof(Hash)); }
        }

        public string Title
        {
            get { return title; }
            set { title = value; RaisePropertyChanged(nameof(Title)); }
        }

        public string ToolTip
        {
            get { return toolTip; }
            set { toolTip = value; RaisePropertyChanged(nameof(ToolTip)); }
        }

        public Brush BrushColor
        {
            get { return brushColor; }
            set { brushColor = value; RaisePropertyChanged(nameof(BrushColor)); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; RaisePropertyChanged(nameof(IsSelected)); }
        }

        public bool IsSelectedVersionVisible
        {
            get { return isSelectedVersionVisible; }
            set { isSelectedVersionVisible = value; RaisePropertyChanged(nameof(IsSelectedVersionVisible)); }
        }

        public Visibility IncludeVisibility
        {
            get { return includeVisibility; }
            set { includeVisibility = value; RaisePropertyChanged(nameof(IncludeVisibility)); }
        }

        public Visibility ExcludeVisibility
        {
            get { return excludeVisibility; }
            set { excludeVisibility = value; RaisePropertyChanged(nameof(ExcludeVisibility)); }
        }

        /// <summary>
        /// The item holds a reference to the viewer model; setting it does not change the viewer.
        /// </summary>
        public ImageViewerViewModel ImageViewerVM
        {
            get { return imageViewerVM; }
            set { imageViewerVM = value; RaisePropertyChanged(nameof(ImageViewerVM)); }
        }
    }
}
