/*
 * Keeps a show flag for the image thumbnails and flips it each time the button command runs. Each
 * flip swaps the button's chevron image to match and broadcasts a ShowImageThumbsEvent with the
 * new state on the default messenger. A failed image lookup in the constructor is sent as a
 * warning notification.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.CommandWpf;
using SegmentationData.Events;
using System;
using System.Windows.Input;
using System.Windows.Media;
using SegmenterZoom.Events;


namespace SegmenterZoom.ViewModel
{
    public class ImageThumbsButtonViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts false, so the first press sends Show = true and switches the icon to
        /// chevron.down.img.
        /// </summary>
        private bool show;

        public ImageThumbsButtonViewModel()
        {
            try
            {
                // The up chevron matches the initial hidden state; if the resource key is missing,
                // FindResource throws and the image stays null.
                ShowHideImageThumbsImage = (ImageSource)System.Windows.Application.Current.FindResource("chevron.up.img");
            }
            catch (Exception e)
            {
                NotifyWarning(e.Message);
            }
        }

        public ICommand ShowHideImageThumbsCommand => new RelayCommand(ShowHideImageThumbs);

        private void ShowHideImageThumbs()
        {
            show = !show;
            ShowHideImageThumbsImage = (ImageSource)System.Windows.Application.Current.FindResource(show ? "chevron.down.img" : "chevron.up.img");
            Messenger.Default.Send(new ShowImageThumbsEvent { Show = show });
        }

        private ImageSource showHideImageThumbsImage;
        /// <summary>
        /// The setter raises PropertyChanged so bound views pick up each icon swap.
        /// </summary>
        public ImageSource ShowHideImageThumbsImage { get => showHideImageThumbsImage; set { showHideImageThumbsImage = value; RaisePropertyChanged(() => ShowHideImageThumbsImage); } }
        private void NotifyWarning(string statusMsg)
        {
            Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, statusMsg));
        }
    }
}
