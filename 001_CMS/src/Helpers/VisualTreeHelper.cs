using System.Collections.ObjectModel;
using System.Windows;

namespace VMS.Helpers
{
    /// <summary>
    /// The visual tree walk that the framework's VisualTreeHelper lacks.
    /// </summary>
    public static class VisualTreeHelper
    {
        /// <summary>
        /// Every element of type T below parent, at any depth.
        /// </summary>
        public static Collection<T> GetVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            // Depth first, each parent before its own children.
            Collection<T> children = new Collection<T>();
            AddVisualChildren(parent, children);
            return children;
        }

        private static void AddVisualChildren<T>(DependencyObject parent, Collection<T> children) where T : DependencyObject
        {
            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                    children.Add((T)child);
                // The walk goes on below a match, so a T nested inside another T is found too.
                AddVisualChildren(child, children);
            }
        }
    }
}
