using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Helpers
{
    /// <summary>
    /// Tree walks the pages use to reach their controls by type and position.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Every descendant of type T in logical-tree order, depth first; the parent itself is not
        /// included.
        /// </summary>
        public static List<T> GetLogicalChildCollection<T>(this DependencyObject parent) where T : DependencyObject
        {
            List<T> children = new List<T>();
            AddLogicalChildren(parent, children);
            return children;
        }

        private static void AddLogicalChildren<T>(DependencyObject parent, List<T> children) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject element = child as DependencyObject;
                if (element != null)
                {
                    if (element is T)
                    {
                        children.Add((T)element);
                    }
                    AddLogicalChildren(element, children);
                }
            }
        }

        /// <summary>
        /// The nearest ancestor of type T, or null. The logical tree is followed first, so it also
        /// works before the page is shown.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child;
            while (parent != null)
            {
                parent = LogicalTreeHelper.GetParent(parent) ?? (parent is Visual ? VisualTreeHelper.GetParent(parent) : null);
                if (parent is T)
                {
                    return (T)parent;
                }
            }
            return null;
        }
    }
}
