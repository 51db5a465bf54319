using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Pinboard.DataModel;

namespace Pinboard.View.Viewer.Text
{
    /// <summary>
    /// Makes the text block that shows a text item: its text, font and size, wrapped inside the
    /// item's padding, following the item's changes.
    /// </summary>
    public static class TextNoteBlock
    {
        public static TextBlock Create(TextItem item)
        {
            var text = new TextBlock { TextWrapping = TextWrapping.Wrap, Padding = TextItem.Padding };
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(TextItem.Text)) { Source = item, Mode = BindingMode.OneWay });
            text.SetBinding(TextBlock.FontSizeProperty, new Binding(nameof(TextItem.FontSize)) { Source = item, Mode = BindingMode.OneWay });
            text.SetBinding(TextBlock.FontFamilyProperty, new Binding(nameof(TextItem.FontFamily)) { Source = item, Mode = BindingMode.OneWay });
            return text;
        }
    }
}
