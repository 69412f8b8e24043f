using System.Windows;
using System.Windows.Media;

namespace BestGoogleReader
{
    /// <summary>
    /// 在可视化树中查找控件的助手类
    /// </summary>
    public static class VTHelper
    {
        /// <summary>
        /// The first descendant of type T named name, depth first; any T when name is empty.
        /// Returns null when there is none.
        /// </summary>
        public static T GetChildObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                T result = child as T;
                if (result != null && (string.IsNullOrEmpty(name) || result.Name == name))
                    return result;
                result = GetChildObject<T>(child, name);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// The nearest ancestor of type T named name; any T when name is empty. Returns null when
        /// there is none.
        /// </summary>
        public static T GetParentObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                T result = parent as T;
                if (result != null && (string.IsNullOrEmpty(name) || result.Name == name))
                    return result;
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }
    }
}
