/*
 * Walks a WPF visual tree with VisualTreeHelper to find the nearest ancestor or the first
 * descendant of a given type. Some searches also require a matching FrameworkElement Name or a
 * specific instance. Ancestor searches follow parent links until they reach null. Child searches
 * go depth-first through children in index order. Every method returns null when nothing matches.
 */
using System.Windows;
using System.Windows.Media;

namespace NORVOTRO.Util
{
    public class VisualTreeHelpers
    {
        /// <summary>
        /// Starts from the parent, so current itself is never returned, even when it is a T.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            current = VisualTreeHelper.GetParent(current);

            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            };
            return null;
        }
        /// <summary>
        /// Unlike the overload above, current itself is tested first. A match also needs the static
        /// object Equals with lookupItem, so a found result is lookupItem itself, located among
        /// current and its ancestors.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current, T lookupItem) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T && Equals(current, lookupItem)) {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Also tests current itself. A null or empty parentName returns the nearest T. Otherwise
        /// the T must also be a FrameworkElement whose Name equals parentName exactly, so a T that
        /// is not a FrameworkElement is passed over.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current, string parentName) where T : DependencyObject
        {
            while (current != null)
            {
                if (!string.IsNullOrEmpty(parentName))
                {
                    var frameworkElement = current as FrameworkElement;
                    if (current is T && frameworkElement != null && frameworkElement.Name == parentName)
                    {
                        return (T)current;
                    }
                }
                else if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            };

            return null;
        }

        // To find a child named childName
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            // A null parent returns null at once, which also ends each recursive call made on a
            // leaf's children.
            if (parent == null) return null;

            T foundChild = null;

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var childType = child as T;
                // A child that is not a T is searched into before its later siblings are checked.
                // The search is therefore depth-first, and a deep match in an early branch wins
                // over a shallower one further along.
                if (childType == null)
                {
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // A T with a different name is searched into as well, because a matching T can
                    // sit inside it.
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                    else
                    {
                        // recursively keep looking
                        foundChild = FindChild<T>(child, childName);
                        if (foundChild != null) break;
                    }
                }
                else
                {
                    // Without a name, the first T reached in depth-first order is taken as it is.
                    foundChild = (T)child;
                    break;
                }
            }
            return foundChild;
        }

        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;

            T foundChild = null;

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var childType = child as T;
                // Same depth-first order as the named overload. A T child is returned without
                // looking inside it.
                if (childType == null)
                {
                    foundChild = FindChild<T>(child);
                    if (foundChild != null) break;
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }
            return foundChild;
        }
    }
}
