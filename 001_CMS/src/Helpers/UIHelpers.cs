using System.Windows;
using System.Windows.Media;

namespace VMS.Helpers
{
    /// <summary>
    /// Finds the element of a given type under a point, or among the parents of an element.
    /// </summary>
    public static class UIHelpers
    {
        public static T TryFindFromPoint<T>(UIElement reference, Point point) where T : DependencyObject
        {
            // The point is in the reference's coordinates. InputHitTest returns the topmost
            // hit-testable element, or null.
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            if (element == null)
                return null;
            else if (element is T)
                return (T)element;
            else
                return TryFindParent<T>(element);
        }

        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            // The search starts at the parent, so child itself is never returned. The result is
            // null when no ancestor is a T.
            DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
    }
}
