/*
 * Walks WPF trees in both directions. Upward, it moves parent by parent until an object of the
 * requested type appears. Downward, it searches visual children depth first and returns the first
 * one that passes a test. The typed overloads build that test from a type, or from a type plus an
 * exact Name.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace TelveLix.TreeControl
{
    public static class WPFUtil
    {
        public static T FindAncestor<T>(DependencyObject startNode) where T : DependencyObject
        {
            // The start object itself counts as a match. Reaching the top of the tree without a
            // match returns null.
            if (startNode == null)
            {
                return null;
            }

            if (startNode is T)
            {
                return (T)startNode;
            }

            return FindAncestor<T>(GetParent(startNode));
        }

        /// <summary>
        /// VisualTreeHelper.GetParent throws for objects that are not Visual or Visual3D. Content
        /// elements, such as a Run inside a TextBlock, therefore go through ContentOperations first
        /// and then their logical Parent.
        /// </summary>
        public static DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null)
                return null;

            ContentElement ce = obj as ContentElement;
            if (ce != null)
            {
                DependencyObject parent = ContentOperations.GetParent(ce);
                if (parent != null)
                    return parent;

                FrameworkContentElement fce = ce as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            return System.Windows.Media.VisualTreeHelper.GetParent(obj);
        }


        // ByType is, for instance, System.Windows.Controls.CheckBox.
        // We want to avoid relying on name text, as with a resource dictionary,
        // there would be no stable output.
        public static object FindDescendant(DependencyObject ancestor, Predicate<DependencyObject> testNode)
        {
            // The search is preorder: a matching child is returned before its own descendants and
            // before later siblings. A child that doesn't match is searched completely before the
            // next sibling is tried.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(ancestor); i++)
            {
                DependencyObject obj = VisualTreeHelper.GetChild(ancestor, i);
                if (obj != null && testNode(obj))
                {
                    return obj;
                }
                else
                {
                    object findResult = FindDescendant(obj, testNode);
                    if (findResult != null)
                    {
                        return findResult;
                    }
                }
            }
            return null;
        }

        public static OfType FindDescendant<OfType>(DependencyObject ancestor) where OfType : DependencyObject
        {
            Predicate<DependencyObject> findTest = (nodeToTest) => { return nodeToTest is OfType; };

            // A failed search returns null, and casting null to OfType also gives null.
            return (OfType)FindDescendant(ancestor, findTest);
        }

        public static OfType FindDescendant<OfType>(DependencyObject ancestor, string withName) where OfType : FrameworkElement
        {
            Predicate<DependencyObject> findTest = (nodeToTest) =>
            {
                OfType ofType = nodeToTest as OfType;
                // The Name must match exactly; an element with a different name, or one of another
                // type, is skipped.
                return (ofType != null && ofType.Name == withName);
            };

            return (OfType)FindDescendant(ancestor, findTest);
        }

    }
}
