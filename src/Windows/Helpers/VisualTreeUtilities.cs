using System.Windows;
using System.Windows.Media;

namespace Infragistics.Windows.Helpers
{
    /// <summary>
    /// Walks of the element tree.
    /// </summary>
    public static class VisualTreeUtilities
    {
        /// <summary>
        /// Returns the element itself or its nearest ancestor of type T, or null. A visual goes to
        /// its visual parent, any other element (such as a Run) to its logical parent.
        /// </summary>
        /// <param name="element">The element to start from.</param>
        public static T GetAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return (T)element;
        }
    }
}
