// Stand-in for UnifiedUI.Utils.Helpers.TreeHelper: finds a named element of a given type below an element in the visual tree.
using System.Windows;
using System.Windows.Media;

namespace UnifiedUI.Utils.Helpers
{
    public static class TreeHelper
    {
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found && (child as FrameworkElement)?.Name == childName)
                    return found;

                var below = FindChild<T>(child, childName);
                if (below != null)
                    return below;
            }
            return null;
        }
    }
}
