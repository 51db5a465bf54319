using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using InputFramework.MultiUserControls.Ink;
using Qualadex.Model;
using Qualadex.PageManagement;
using InkCanvas = InputFramework.MultiUserControls.Controls.InkCanvas;

namespace Qualadex.ViewModel
{
    /// <summary>
    /// View model of the open document: the activated pages, the current page, the page grid, the
    /// strokes and content of the whiteboard and the page background. Once connected to the ink
    /// canvas it keeps canvas and model in step: a stroke collected on the canvas becomes a
    /// SimpleStrokeModel in the whiteboard (which the history manager records), and strokes
    /// added, removed or changed in the model (undo, redo, paste) are shown on the canvas.
    /// </summary>
    public class DocumentVM : ViewModelBase
    {
        private readonly SessionModel _model;
        private readonly Dictionary<SimpleStrokeModel, StrokeVM> _strokeVMsByModel = new Dictionary<SimpleStrokeModel, StrokeVM>();
        private PageVM _currentPage;
        private ImageSource _pageBackground;
        private InkCanvas _inkCanvas;
        private PageManager _pageManager;
        private bool _syncingCanvas;

        public DocumentVM(SessionModel model)
        {
            _model = model;

            foreach (PageModel page in model.Pages)
            {
                Pages.Add(new PageVM(page));
            }
            if (Pages.Count == 0)
            {
                Pages.Add(new PageVM(0, 0));
                model.Pages.Add(Pages[0].Model);
            }
            Pages.CollectionChanged += OnPagesChanged;
            _currentPage = OrderedPages.First();

            foreach (ContentModel content in model.WhiteboardModel.Content)
            {
                Content.Add(ContentVM.Create(content));
            }
            foreach (ContentModel content in model.WhiteboardModel.BackgroundContent)
            {
                BackgroundContent.Add(ContentVM.Create(content));
            }
            model.WhiteboardModel.Strokes.CollectionChanged += OnModelStrokesChanged;
            model.WhiteboardModel.Content.CollectionChanged += OnModelContentChanged;
            model.WhiteboardModel.BackgroundContent.CollectionChanged += OnModelBackgroundContentChanged;
        }

        public SessionModel Model => _model;

        public ObservableCollection<PageVM> Pages { get; } = new ObservableCollection<PageVM>();

        /// <summary>
        /// The pages row by row, left to right.
        /// </summary>
        public IEnumerable<PageVM> OrderedPages => Pages.OrderBy(p => p.Row).ThenBy(p => p.Column);

        public PageVM CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged();
            }
        }

        public double PageWidth => _model.PageWidth;

        public double PageHeight => _model.PageHeight;

        public int HorizontalPages => _model.HorizontalPages;

        public int VerticalPages => _model.VerticalPages;

        /// <summary>
        /// The strokes shown on the canvas with their models.
        /// </summary>
        public ObservableCollection<StrokeVM> StrokeVMs { get; } = new ObservableCollection<StrokeVM>();

        public ObservableCollection<ContentVM> Content { get; } = new ObservableCollection<ContentVM>();

        public ObservableCollection<ContentVM> BackgroundContent { get; } = new ObservableCollection<ContentVM>();

        /// <summary>
        /// The page background image; null for the standard background.
        /// </summary>
        public ImageSource PageBackground
        {
            get { return _pageBackground; }
            private set
            {
                _pageBackground = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 1-based position of the page in OrderedPages; 0 if it is not activated.
        /// </summary>
        public int GetPageNumber(PageVM page)
        {
            int index = OrderedPages.ToList().IndexOf(page);
            return index + 1;
        }

        /// <summary>
        /// Joins the document to the window's ink canvas and page manager: shows the model's
        /// strokes on the canvas and turns strokes collected there into model strokes.
        /// </summary>
        public void Connect(InkCanvas inkCanvas, PageManager pageManager)
        {
            Disconnect();
            _inkCanvas = inkCanvas;
            _pageManager = pageManager;

            foreach (SimpleStrokeModel stroke in _model.WhiteboardModel.Strokes)
            {
                ShowStroke(stroke);
            }
            _inkCanvas.StrokeCollected += OnStrokeCollected;
            _inkCanvas.Strokes.CollectionChanged += OnCanvasStrokesChanged;
        }

        /// <summary>
        /// Removes the document's strokes from the canvas and stops following it.
        /// </summary>
        public void Disconnect()
        {
            if (_inkCanvas == null)
            {
                return;
            }

            _inkCanvas.StrokeCollected -= OnStrokeCollected;
            _inkCanvas.Strokes.CollectionChanged -= OnCanvasStrokesChanged;
            foreach (SimpleStrokeModel stroke in _strokeVMsByModel.Keys.ToList())
            {
                HideStroke(stroke);
            }
            _inkCanvas = null;
            _pageManager = null;
        }

        /// <summary>
        /// Size of the background image fitted into one page with its aspect ratio kept;
        /// Size.Empty without a background image.
        /// </summary>
        public Size FitBackgroundImageIntoPages()
        {
            if (PageBackground == null || PageBackground.Width <= 0 || PageBackground.Height <= 0)
            {
                return Size.Empty;
            }

            double scale = Math.Min(PageWidth / PageBackground.Width, PageHeight / PageBackground.Height);
            return new Size(PageBackground.Width * scale, PageBackground.Height * scale);
        }

        /// <summary>
        /// Loads the image at uri as page background and stores its address in the model. A file
        /// is read off the UI thread.
        /// </summary>
        public async Task SetPageBackgroundAsync(Uri uri)
        {
            BitmapImage image = new BitmapImage();
            if (uri.IsFile)
            {
                byte[] data = await Task.Run(() => File.ReadAllBytes(uri.LocalPath));
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(data);
                image.EndInit();
            }
            else
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = uri;
                image.EndInit();
            }

            if (image.CanFreeze)
            {
                image.Freeze();
            }
            _model.PageBackgroundUrl = uri.OriginalString;
            PageBackground = image;
        }

        #region Canvas → model

        private void OnStrokeCollected(object sender, StrokeCollectedEventArgs e)
        {
            if (_syncingCanvas || e.Stroke == null)
            {
                return;
            }

            AdoptCanvasStroke(e.Stroke);
        }

        /// <summary>
        /// Strokes that tools remove from the canvas (erasers) are removed from the model; strokes
        /// they add there (eraser pieces) are added to it. A pen's stroke is taken over when it is
        /// collected.
        /// </summary>
        private void OnCanvasStrokesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_syncingCanvas)
            {
                return;
            }

            if (e.OldItems != null)
            {
                foreach (System.Windows.Ink.Stroke inkStroke in e.OldItems)
                {
                    StrokeVM vm = StrokeVMs.FirstOrDefault(s => s.Stroke == inkStroke);
                    if (vm != null)
                    {
                        _model.WhiteboardModel.Strokes.Remove(vm.Model);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (System.Windows.Ink.Stroke inkStroke in e.NewItems)
                {
                    InputFramework.MultiUserControls.Ink.Stroke stroke = inkStroke as InputFramework.MultiUserControls.Ink.Stroke;
                    if (stroke == null || !stroke.IsCollecting)
                    {
                        AdoptCanvasStroke(inkStroke);
                    }
                }
            }
        }

        /// <summary>
        /// A finished move or scale of canvas strokes (a selection): their models take the
        /// transformation on, which the history manager records.
        /// </summary>
        public void TransformStrokes(IEnumerable<System.Windows.Ink.Stroke> strokes, Matrix transformation)
        {
            foreach (StrokeVM vm in StrokeVMs.Where(s => strokes.Contains(s.Stroke)).ToList())
            {
                vm.Model.Transformation *= transformation;
            }
        }

        /// <summary>
        /// Makes a stroke drawn on the canvas a stroke of the whiteboard model and activates the
        /// pages it touches.
        /// </summary>
        private void AdoptCanvasStroke(System.Windows.Ink.Stroke inkStroke)
        {
            if (StrokeVMs.Any(s => s.Stroke == inkStroke))
            {
                return;
            }

            SimpleStrokeModel model = new SimpleStrokeModel
            {
                Points = new ObservableCollection<SerializableStylusPoint>(inkStroke.StylusPoints.Select(p => new SerializableStylusPoint(p))),
                StrokeWidth = inkStroke.DrawingAttributes.Width,
                Color = inkStroke.DrawingAttributes.Color.ToString()
            };

            // The mapping exists before the model collection changes, so the stroke is not drawn
            // a second time.
            AddStrokeVM(model, inkStroke);
            _model.WhiteboardModel.Strokes.Add(model);

            ActivatePagesOf(model.TransformedBounds);
        }

        /// <summary>
        /// Activates the pages under the corners and the centre of bounds that hold content.
        /// </summary>
        private void ActivatePagesOf(Rect bounds)
        {
            if (_pageManager == null || bounds.IsEmpty)
            {
                return;
            }

            Point center = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            foreach (Point p in new[] { center, bounds.TopLeft, bounds.TopRight, bounds.BottomRight, bounds.BottomLeft })
            {
                _pageManager.BeginActivatePage(p);
            }
        }

        #endregion

        #region Model → canvas

        private void OnModelStrokesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (SimpleStrokeModel stroke in _strokeVMsByModel.Keys.ToList())
                {
                    HideStroke(stroke);
                }
                foreach (SimpleStrokeModel stroke in _model.WhiteboardModel.Strokes)
                {
                    ShowStroke(stroke);
                }
                return;
            }

            if (e.OldItems != null)
            {
                foreach (SimpleStrokeModel stroke in e.OldItems)
                {
                    HideStroke(stroke);
                }
            }
            if (e.NewItems != null)
            {
                foreach (SimpleStrokeModel stroke in e.NewItems)
                {
                    ShowStroke(stroke);
                }
            }
        }

        private void ShowStroke(SimpleStrokeModel model)
        {
            if (_strokeVMsByModel.ContainsKey(model))
            {
                return;
            }

            InputFramework.MultiUserControls.Ink.Stroke inkStroke = CreateInkStroke(model);
            AddStrokeVM(model, inkStroke);
            if (AddToCanvas(inkStroke))
            {
                ActivatePagesOf(model.TransformedBounds);
            }
        }

        private void HideStroke(SimpleStrokeModel model)
        {
            StrokeVM vm;
            if (!_strokeVMsByModel.TryGetValue(model, out vm))
            {
                return;
            }

            model.PropertyChanged -= OnStrokeModelPropertyChanged;
            _strokeVMsByModel.Remove(model);
            StrokeVMs.Remove(vm);
            RemoveFromCanvas(vm.Stroke);
        }

        private void AddStrokeVM(SimpleStrokeModel model, System.Windows.Ink.Stroke inkStroke)
        {
            StrokeVM vm = new StrokeVM(model, inkStroke);
            _strokeVMsByModel[model] = vm;
            StrokeVMs.Add(vm);
            model.PropertyChanged += OnStrokeModelPropertyChanged;
        }

        /// <summary>
        /// A changed stroke (points, transformation, width, colour) is drawn anew.
        /// </summary>
        private void OnStrokeModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SimpleStrokeModel model = (SimpleStrokeModel)sender;
            StrokeVM vm;
            if (!_strokeVMsByModel.TryGetValue(model, out vm))
            {
                return;
            }

            InputFramework.MultiUserControls.Ink.Stroke inkStroke = CreateInkStroke(model);
            if (inkStroke != null && vm.Stroke != null)
            {
                // Changed in place, so a selection holding the shown stroke keeps it.
                vm.Stroke.StylusPoints = inkStroke.StylusPoints;
                vm.Stroke.DrawingAttributes = inkStroke.DrawingAttributes;
                return;
            }
            RemoveFromCanvas(vm.Stroke);
            vm.Stroke = inkStroke;
            AddToCanvas(inkStroke);
        }

        private bool AddToCanvas(InputFramework.MultiUserControls.Ink.Stroke inkStroke)
        {
            if (_inkCanvas == null || inkStroke == null)
            {
                return false;
            }

            _syncingCanvas = true;
            try
            {
                _inkCanvas.Strokes.Add(inkStroke);
            }
            finally
            {
                _syncingCanvas = false;
            }
            return true;
        }

        private void RemoveFromCanvas(System.Windows.Ink.Stroke inkStroke)
        {
            InputFramework.MultiUserControls.Ink.Stroke stroke = inkStroke as InputFramework.MultiUserControls.Ink.Stroke;
            if (_inkCanvas != null && stroke != null)
            {
                _syncingCanvas = true;
                try
                {
                    _inkCanvas.Strokes.Remove(stroke);
                }
                finally
                {
                    _syncingCanvas = false;
                }
            }
        }

        /// <summary>
        /// An ink stroke with the model's points mapped through its transformation; null for a
        /// stroke without points.
        /// </summary>
        private static InputFramework.MultiUserControls.Ink.Stroke CreateInkStroke(SimpleStrokeModel model)
        {
            if (model.Points.Count == 0)
            {
                return null;
            }

            Matrix m = model.Transformation;
            StylusPointCollection points = new StylusPointCollection(model.Points.Select(p =>
            {
                StylusPoint sp = p.ToStylusPoint();
                Point tp = m.Transform(new Point(sp.X, sp.Y));
                return new StylusPoint(tp.X, tp.Y, sp.PressureFactor);
            }));

            Color color = Colors.Black;
            try
            {
                color = (Color)ColorConverter.ConvertFromString(model.Color);
            }
            catch (FormatException)
            {
            }

            DrawingAttributes attributes = new DrawingAttributes
            {
                Color = color,
                Width = model.StrokeWidth,
                Height = model.StrokeWidth,
                FitToCurve = true
            };
            return new InputFramework.MultiUserControls.Ink.Stroke(points, attributes);
        }

        #endregion

        #region Content

        private void OnModelContentChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncContent(Content, _model.WhiteboardModel.Content, e);
        }

        private void OnModelBackgroundContentChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncContent(BackgroundContent, _model.WhiteboardModel.BackgroundContent, e);
        }

        private void SyncContent(ObservableCollection<ContentVM> vms, IList<ContentModel> models, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (ContentVM vm in vms)
                {
                    vm.Detach();
                }
                vms.Clear();
                foreach (ContentModel model in models)
                {
                    vms.Add(ContentVM.Create(model));
                }
                return;
            }

            if (e.OldItems != null)
            {
                foreach (ContentModel model in e.OldItems)
                {
                    ContentVM vm = vms.FirstOrDefault(v => v.Model == model);
                    if (vm != null)
                    {
                        vm.Detach();
                        vms.Remove(vm);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (ContentModel model in e.NewItems)
                {
                    vms.Add(ContentVM.Create(model));
                    ActivatePagesOf(model.GetTransformedBounds());
                }
            }
        }

        #endregion

        private void OnPagesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (PageVM page in e.OldItems)
                {
                    _model.Pages.Remove(page.Model);
                }
            }
            if (e.NewItems != null)
            {
                foreach (PageVM page in e.NewItems)
                {
                    _model.Pages.Add(page.Model);
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _model.Pages.Clear();
                foreach (PageVM page in Pages)
                {
                    _model.Pages.Add(page.Model);
                }
            }
        }
    }
}
