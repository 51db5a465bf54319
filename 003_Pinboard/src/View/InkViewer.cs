using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Controls;
using Pinboard.DataModel;
using Pinboard.Utilities.ColorScheme;
using Pinboard.View.Viewer;
using Pinboard.View.Viewer.Image;
using Pinboard.View.Viewer.Ink;
using InkCanvas = InputFramework.MultiUserControls.Controls.InkCanvas;

namespace Pinboard.View
{
    /// <summary>
    /// Viewer of an ink item: the note's background in its colour, its image (if any) and its
    /// strokes, drawn through the item's stroke transformation. In edit mode an ItemEditor on top
    /// takes the pen. While the wall shows the overview the strokes are shown as one texture.
    /// </summary>
    public class InkViewer : MetaViewer
    {
        private readonly Border _background;
        private ItemEditor _editor;

        public readonly ImagePresenter uxImagePresenter;

        public InkViewer(InkItem item, bool isPrintViewer = false, bool isBackgroundViewer = false)
            : base(item, isPrintViewer, isBackgroundViewer)
        {
            _background = new Border();
            uxImagePresenter = new ImagePresenter();
            InnerInkCanvas = new InkCanvas
            {
                Strokes = item.StrokeCollection,
                InnerRenderTransform = new MatrixTransform(item.StrokesTransformation),
                IsHitTestVisible = false,
            };

            var root = new Grid();
            root.Children.Add(_background);
            root.Children.Add(uxImagePresenter);
            root.Children.Add(InnerInkCanvas);
            Content = root;

            UpdateBackground();
            UpdateImage();
            Item.PropertyChanged += OnInkItemPropertyChanged;
            EditModeChanged += OnEditModeChanged;
            if (EditMode)
            {
                Loaded += OpenEditorWhenLoaded;
            }
        }

        public new InkItem Item => (InkItem)base.Item;

        /// <summary>
        /// The canvas that shows (and, in edit mode, takes) the item's strokes.
        /// </summary>
        public InkCanvas InnerInkCanvas { get; }

        /// <summary>
        /// Shows the strokes as a texture while the wall is in overview mode, rendered at the
        /// current scale of the wall; print viewers always draw the strokes.
        /// </summary>
        public void UpdateRenderAsTexture()
        {
            var wall = MainView.Instance?.uxWallView;
            bool asTexture = !IsPrintViewer && wall?.PageManager?.OverviewModeEnabled == true;
            StrokeTexture.Refresh(InnerInkCanvas, asTexture, asTexture ? Math.Max(0.05, 1 / wall.GetCurrentSpaceScale()) : 1);
        }

        /// <summary>
        /// Updates the texture once the current input and layout work is done.
        /// </summary>
        public void PostUpdateRenderAsTexture()
        {
            Dispatcher.BeginInvoke(new Action(UpdateRenderAsTexture), DispatcherPriority.Background);
        }

        /// <summary>
        /// The item no longer follows its live source (a streamed Paper page): it keeps the strokes
        /// it has.
        /// </summary>
        public void StopLiveUpdates()
        {
            Item.LivePageId = Guid.Empty;
        }

        public override void Dispose()
        {
            if (Item != null)
            {
                Item.PropertyChanged -= OnInkItemPropertyChanged;
            }

            EditModeChanged -= OnEditModeChanged;
            base.Dispose();
        }

        private void OnInkItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(InkItem.ColorID):
                case nameof(InkItem.IsShape):
                case nameof(InkItem.IsImage):
                    UpdateBackground();
                    break;
                case nameof(InkItem.ImageSource):
                    UpdateImage();
                    UpdateBackground();
                    break;
                case nameof(InkItem.StrokeCollection):
                    InnerInkCanvas.Strokes = Item.StrokeCollection;
                    break;
                case nameof(InkItem.StrokesTransformation):
                    InnerInkCanvas.InnerRenderTransform = new MatrixTransform(Item.StrokesTransformation);
                    break;
            }
        }

        /// <summary>
        /// Notes have a filled background; images and shapes show only themselves.
        /// </summary>
        private void UpdateBackground()
        {
            var style = new VisualNoteStyle(Item);
            _background.Background = Item.IsImage ? Brushes.Transparent : Item.IsShape ? style.ShapeFill : style.ViewerFill;
            _background.BorderBrush = style.ViewerBorder;
        }

        private void UpdateImage()
        {
            uxImagePresenter.Source = ImageSourceLoader.Load(Item.ImageSource);
            uxImagePresenter.Visibility = uxImagePresenter.Source != null ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OpenEditorWhenLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OpenEditorWhenLoaded;
            OnEditModeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Edit mode shows an ItemEditor over the note whose ink canvas holds the item's strokes;
        /// leaving it closes the editor and shows the strokes again.
        /// </summary>
        private async void OnEditModeChanged(object sender, EventArgs e)
        {
            if (EditMode && _editor == null)
            {
                _editor = new ItemEditor { DataContext = new InkAndTextViewModel { InkItem = Item } };
                _editor.uxInkCanvas.SetBinding(InkCanvas.StrokesProperty, new Binding(nameof(InkAndTextViewModel.StrokeCollection)));
                _editor.uxInkCanvas.InnerRenderTransform = InnerInkCanvas.InnerRenderTransform;
                _editor.uxTextBox.Visibility = Visibility.Collapsed;
                _editor.uxBackgroundImagePresenter.Source = uxImagePresenter.Source;
                _editor.uxBackgroundImagePresenter.Visibility = uxImagePresenter.Visibility;
                InnerInkCanvas.Visibility = Visibility.Hidden;
                ((Grid)Content).Children.Add(_editor);
                _editor.Open(true);
            }
            else if (!EditMode && _editor != null)
            {
                var editor = _editor;
                _editor = null;
                await editor.Close(true);
                ((Grid)Content).Children.Remove(editor);
                InnerInkCanvas.Visibility = Visibility.Visible;
                PostUpdateRenderAsTexture();
            }
        }
    }
}
