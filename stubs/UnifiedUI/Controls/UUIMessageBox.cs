// Stand-in for UnifiedUI.Controls.UUIMessageBox: a message box over the given window.
using System.Windows;

namespace UnifiedUI.Controls
{
    public static class UUIMessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return owner != null
                ? MessageBox.Show(owner, messageBoxText, caption, button, icon)
                : MessageBox.Show(messageBoxText, caption, button, icon);
        }
    }
}
