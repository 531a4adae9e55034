using System.Windows;
using SegmenterZoom.Component;

namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// Opens the program's dialogs over the main window.
    /// </summary>
    public class DialogUtils
    {
        private Window dialog;

        /// <summary>
        /// Shows the choice of the labeling task of the opened data collection.
        /// </summary>
        public void ExecLoadProjectDialog()
        {
            ShowDialog(new LoadingProjectWindow());
        }

        /// <summary>
        /// Shows the progress of the data collection's creation, until <see cref="CloseDialog"/>.
        /// </summary>
        public void ExecInitProjectDialog()
        {
            ShowDialog(new InitializingProjectWindow());
        }

        public void ExecAboutDialog()
        {
            ShowDialog(new AboutWindow());
        }

        public void CloseDialog()
        {
            dialog?.Close();
            dialog = null;
        }

        private void ShowDialog(Window window)
        {
            dialog = window;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }
    }
}
