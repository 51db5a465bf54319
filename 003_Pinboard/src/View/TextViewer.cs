using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Pinboard.DataModel;
using Pinboard.Utilities.ColorScheme;
using Pinboard.View.Viewer.Text;

namespace Pinboard.View
{
    /// <summary>
    /// Viewer of a text item: the text in the item's font on the note's background. In edit mode
    /// an ItemEditor with a text box bound to the text is shown instead.
    /// </summary>
    public class TextViewer : MetaViewer
    {
        private readonly Border _background;
        private readonly TextBlock _text;
        private ItemEditor _editor;

        public TextViewer(TextItem item, bool isPrintViewer = false, bool isBackgroundViewer = false)
            : base(item, isPrintViewer, isBackgroundViewer)
        {
            _text = TextNoteBlock.Create(item);
            _background = new Border { Child = _text };

            var root = new Grid();
            root.Children.Add(_background);
            Content = root;

            UpdateBackground();
            Item.PropertyChanged += OnTextItemPropertyChanged;
            EditModeChanged += OnEditModeChanged;
            if (EditMode)
            {
                Loaded += OpenEditorWhenLoaded;
            }
        }

        public new TextItem Item => (TextItem)base.Item;

        public override void Dispose()
        {
            if (Item != null)
            {
                Item.PropertyChanged -= OnTextItemPropertyChanged;
            }

            EditModeChanged -= OnEditModeChanged;
            base.Dispose();
        }

        private void OnTextItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TextItem.ColorID))
            {
                UpdateBackground();
            }
        }

        private void UpdateBackground()
        {
            var style = new VisualNoteStyle(Item);
            _background.Background = style.ViewerFill;
            _background.BorderBrush = style.ViewerBorder;
        }

        private void OpenEditorWhenLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OpenEditorWhenLoaded;
            OnEditModeChanged(this, EventArgs.Empty);
        }

        private async void OnEditModeChanged(object sender, EventArgs e)
        {
            if (EditMode && _editor == null)
            {
                _editor = new ItemEditor { DataContext = new InkAndTextViewModel { TextItem = Item } };
                _editor.uxTextBox.SetBinding(TextBox.TextProperty, new Binding(nameof(InkAndTextViewModel.Text)) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                _editor.uxTextBox.SetBinding(TextBox.FontSizeProperty, new Binding(nameof(InkAndTextViewModel.FontSize)) { Mode = BindingMode.OneWay });
                _editor.uxTextBox.SetBinding(TextBox.FontFamilyProperty, new Binding(nameof(InkAndTextViewModel.FontFamily)) { Mode = BindingMode.OneWay });
                // A text note has no ink: without strokes the editor would take it for an empty
                // note and remove it on closing.
                _editor.uxInkCanvas.Strokes = null;
                _editor.uxInkCanvas.Visibility = Visibility.Collapsed;
                _editor.uxBackgroundImagePresenter.Visibility = Visibility.Collapsed;
                _text.Visibility = Visibility.Hidden;
                ((Grid)Content).Children.Add(_editor);
                _editor.Open(true);
            }
            else if (!EditMode && _editor != null)
            {
                var editor = _editor;
                _editor = null;
                await editor.Close(true);
                ((Grid)Content).Children.Remove(editor);
                _text.Visibility = Visibility.Visible;
            }
        }
    }
}
