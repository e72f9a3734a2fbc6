using System.Windows;
using System.Windows.Media;

namespace Calrerel.MepSystems.UI.Extensions {
	/// <summary>
	/// Walks up the logical tree first and falls back to the visual tree, so elements inside
	/// templates and text content elements can still reach their enclosing parent.
	/// </summary>
	public static class XamlExtensions {

        // https://stackoverflow.com/a/5335114
        public static T? TryFindAncestor<T>(this DependencyObject child)
           where T : DependencyObject {
            // get the parent DependencyObject
            var parentObject = child.GetParentObject();
            // we’ve reached the end of the tree
            if (parentObject == null) return null;

            // check if the parent matches the type we’re looking for
            if (parentObject is T parent) {
                return parent;
            } else {
                // Recurses one level per ancestor; returns null once a node has no parent of
                // either kind.
                return parentObject.TryFindAncestor<T>();
            }
        }

        // https://stackoverflow.com/a/24635185
        public static DependencyObject? GetParentObject(this DependencyObject child) {
            if (child == null) return null;

            //handle content elements separately
            if (child is ContentElement contentElement) {
                // Content elements such as runs are not visuals, so VisualTreeHelper.GetParent
                // cannot be used on them and the walk ends here.
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                var fce = contentElement as FrameworkContentElement;
                return fce?.Parent;
            }

            // A null logical parent is common for template parts, so the visual parent is tried
            // next.
            var frameworkElement = child as FrameworkElement;
            if (frameworkElement != null) {
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            //also try searching for parent in framework elements (such as DockPanel, etc)
            return VisualTreeHelper.GetParent(child);
        }
   
    }
}
