// Stand-in for UnifiedUI.Controls.UUIModal: the base of the program's dialog windows, centred on the main window and kept out of the taskbar.
using System.Windows;

namespace UnifiedUI.Controls
{
    public class UUIModal : Window
    {
        public UUIModal()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            var main = Application.Current?.MainWindow;
            if (main != null && main != this && main.IsVisible)
                Owner = main;
        }
    }
}
