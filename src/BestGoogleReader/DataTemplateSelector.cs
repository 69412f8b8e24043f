/*
 * A content control that sets ContentTemplate to whatever SelectTemplate returns each time its
 * Content changes. The base SelectTemplate returns null, so subclasses supply the real choice.
 */
using System.Windows;
using System.Windows.Controls;

namespace BestGoogleReader
{
    /// <summary>
    /// 根据内容选择对应的DataTemplate
    /// </summary>
    public abstract class DataTemplateSelector : ContentControl
    {
        public virtual DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return null;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            ContentTemplate = SelectTemplate(newContent, this);
        }
    }
}
