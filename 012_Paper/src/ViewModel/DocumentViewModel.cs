using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities;
using Paper.DataAccess;
using Paper.DataAccess.DataAcessSerialization;
using Paper.DataModel;
using Paper.ViewModel.Context;
using PaperInterop;
using StrokeServiceProxyLib;
using Stroke = InputFramework.MultiUserControls.Ink.Stroke;

namespace Paper.ViewModel
{
    /// <summary>
    /// A Paper document as the views show it: Items holds a view model for every page and group
    /// of the model and follows the model's page list (pages added by the pen or the network
    /// appear, removed ones go). A page always belongs to a group: the group listing its address
    /// and number, else the group of a page of the same note, else a new group.
    /// Live pen input arrives through ConnectStrokeService.
    /// </summary>
    public class DocumentViewModel : BindableObject
    {
        /// <summary>
        /// The size of a new page: a letter page (8.5 x 11 inches) at 96 dots per inch. The pen's
        /// letter area (Settings.PaperBounds_Letter) is mapped onto it.
        /// </summary>
        public const int PageWidth = 816;
        public const int PageHeight = 1056;

        private const string DefaultGroupColor = "#ffffff";

        private readonly IDocumentDao _dao = new DocumentSerializationDao();
        private readonly string _defaultFileName;
        private readonly Dictionary<PageDataModel, PageViewModel> _pageViewModels = new Dictionary<PageDataModel, PageViewModel>();
        private readonly Dictionary<string, PenStrokeContext> _pens = new Dictionary<string, PenStrokeContext>();
        private DocumentDataModel _model;
        private string _filterType;
        private bool _isReadOnly;
        private Dispatcher _dispatcher;

        /// <summary>
        /// A new document has the file name directory/name.extension (extension with or without
        /// its dot).
        /// </summary>
        public DocumentViewModel(string directory, string name, string extension)
        {
            _defaultFileName = Path.Combine(directory, name + (extension.StartsWith(".") ? extension : "." + extension));
            TempGroupViewModel = new GroupViewModel(new GroupDataModel { Label = "", Color = DefaultGroupColor });
            New();
        }

        public DocumentDataModel Model => _model;

        /// <summary>
        /// The pages and groups of the document.
        /// </summary>
        public ObservableCollection<ItemViewModel> Items { get; } = new ObservableCollection<ItemViewModel>();

        /// <summary>
        /// Pages taken out of the document; UndeleteFromWasteBin puts one back.
        /// </summary>
        public ObservableCollection<PageViewModel> WasteBin { get; } = new ObservableCollection<PageViewModel>();

        /// <summary>
        /// The pages the user gathered for the moment; not part of the document's groups.
        /// </summary>
        public GroupViewModel TempGroupViewModel { get; }

        /// <summary>
        /// How the filter view groups the pages: "pen", "time", "type" (or "user": not filtered).
        /// </summary>
        public string FilterType
        {
            get { return _filterType; }
            set
            {
                _filterType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A read-only document takes no pen input.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts an empty document with the default file name.
        /// </summary>
        public void New()
        {
            WasteBin.Clear();
            TempGroupViewModel.Pages.Clear();
            ChangeModel(new DocumentDataModel { Filename = _defaultFileName });
        }

        /// <summary>
        /// Shows the given document: the items are built anew from its pages and groups.
        /// </summary>
        public void ChangeModel(DocumentDataModel model)
        {
            if (_model != null)
            {
                _model.Pages.CollectionChanged -= OnModelPagesCollectionChanged;
            }

            _model = model;
            RebuildItems();
            _model.Pages.CollectionChanged += OnModelPagesCollectionChanged;
            OnPropertyChanged(nameof(Model));
        }

        /// <summary>
        /// Writes the document (zip with protobuf content) to the stream.
        /// </summary>
        public void Save(Stream stream)
        {
            _dao.SaveDocument(_model, stream);
        }

        /// <summary>
        /// Writes the document to the file, which becomes its file name.
        /// </summary>
        public void SaveAs(string fileName)
        {
            _model.Filename = fileName;
            _dao.SaveDocument(_model);
        }

        /// <summary>
        /// Opens the Paper document of the file (also one of version 1.4.2) in place of the open
        /// one; the waste bin and the temporary group start empty. A file that is not a Paper
        /// document is refused by the DAO's exception and the open document stays.
        /// </summary>
        public void Load(string fileName)
        {
            var model = _dao.LoadDocumentFromFile(fileName);
            WasteBin.Clear();
            TempGroupViewModel.Pages.Clear();
            ChangeModel(model);
        }

        public List<PageViewModel> GetAllPageViewModels()
        {
            return GetItems<PageViewModel>();
        }

        public List<T> GetItems<T>() where T : ItemViewModel
        {
            return Items.OfType<T>().ToList();
        }

        /// <summary>
        /// The document group the page belongs to, or null.
        /// </summary>
        public GroupViewModel GetGroup(PageViewModel page)
        {
            return Items.OfType<GroupViewModel>().FirstOrDefault(group => group.Pages.Contains(page));
        }

        /// <summary>
        /// The page of the document with this address and number, or null.
        /// </summary>
        public PageViewModel GetPage(PageAddressNumberPair pageIdentifier)
        {
            return Items.OfType<PageViewModel>().FirstOrDefault(page => page.PageIdentifier.Equals(pageIdentifier));
        }

        /// <summary>
        /// A new list of the group's pages in group order.
        /// </summary>
        public List<PageViewModel> GetGroupMembers(GroupViewModel group)
        {
            return group.Pages.ToList();
        }

        /// <summary>
        /// Takes the page out of the document into the waste bin.
        /// </summary>
        public void MoveToWasteBin(PageViewModel page)
        {
            WasteBin.Add(page);
            _model.Pages.Remove(page.Model);
        }

        /// <summary>
        /// Puts a page from the waste bin back into the document (into its group as for any added
        /// page). A page that is not in the waste bin is left alone.
        /// </summary>
        public void UndeleteFromWasteBin(PageViewModel page)
        {
            if (page == null || !WasteBin.Contains(page))
            {
                return;
            }

            // Added while still in the bin, so the page keeps its view model.
            _model.Pages.Add(page.Model);
            WasteBin.Remove(page);
        }

        /// <summary>
        /// Takes the live pen input of the stroke service: a pen's coordinates between its pen
        /// down and pen up become one stroke on the page of their page address (a page is created
        /// on its first coordinate), and the page's LastInputPoint follows the pen. The events are
        /// handled on the thread that calls this (the interface thread), in their order.
        /// </summary>
        public void ConnectStrokeService(StrokeServiceProxy proxy)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            proxy.OnPenDownEvent += OnPenDownEvent;
            proxy.OnNewCoordinateEvent += OnNewCoordinateEvent;
            proxy.OnPenUpEvent += OnPenUpEvent;
        }

        public void DisconnectStrokeService(StrokeServiceProxy proxy)
        {
            proxy.OnPenDownEvent -= OnPenDownEvent;
            proxy.OnNewCoordinateEvent -= OnNewCoordinateEvent;
            proxy.OnPenUpEvent -= OnPenUpEvent;
        }

        private void OnPenDownEvent(string penSerial, string penType, ulong time, byte penDownSeqNbr, string penTipType, bool isValidColor, byte r, byte g, byte b, bool isSpcdGenerated)
        {
            _dispatcher.BeginRunOnUiThread(() =>
            {
                var pen = GetPenContext(penSerial);
                FinishStroke(pen);
                if (isValidColor)
                {
                    pen.InkColor = Color.FromRgb(r, g, b);
                }
            });
        }

        private void OnNewCoordinateEvent(string penSerial, string penType, ulong time, string page, int x, int y, byte imgSeqNbr, byte force)
        {
            _dispatcher.BeginRunOnUiThread(() => AddCoordinate(GetPenContext(penSerial), page, x, y, force));
        }

        private void OnPenUpEvent(string penSerial, string penType, ulong time, byte penDownSeqNbr, bool isSpcdGenerated)
        {
            _dispatcher.BeginRunOnUiThread(() => FinishStroke(GetPenContext(penSerial)));
        }

        private PenStrokeContext GetPenContext(string penSerial)
        {
            if (!_pens.TryGetValue(penSerial, out var pen))
            {
                pen = new PenStrokeContext(penSerial);
                _pens[penSerial] = pen;
            }

            return pen;
        }

        private void AddCoordinate(PenStrokeContext pen, string pageAddress, int x, int y, byte force)
        {
            if (IsReadOnly)
            {
                return;
            }

            var page = GetOrCreateLivePage(pageAddress);
            if (page == null)
            {
                return;
            }

            // Pen units of the letter area to page units.
            var bounds = Settings.Default.PaperBounds_Letter;
            var point = new Point((x - bounds.X) * PageWidth / bounds.Width, (y - bounds.Y) * PageHeight / bounds.Height);
            // The stroke service sends the force as 0..128.
            var stylusPoint = new StylusPoint(point.X, point.Y, force / 128f);

            if (pen.Stroke != null && pen.Page == page)
            {
                pen.Stroke.StylusPoints.Add(stylusPoint);
            }
            else
            {
                // A stroke that runs onto another page ends there; the rest is a new stroke.
                FinishStroke(pen);
                pen.Page = page;
                pen.Stroke = new Stroke(new ObservableStylusPointCollection(new[] { stylusPoint }), new DrawingAttributes
                {
                    Color = pen.InkColor,
                    Width = Settings.Default.PenThickness,
                    Height = Settings.Default.PenThickness,
                    FitToCurve = Settings.Default.StrokeFitToCurve
                })
                {
                    Id = Guid.NewGuid(),
                    IsCollecting = true
                };
                page.Strokes.Add(pen.Stroke);
            }

            page.LastInputPoint = point;
        }

        private void FinishStroke(PenStrokeContext pen)
        {
            if (pen.Stroke == null)
            {
                return;
            }

            pen.Stroke.IsCollecting = false;
            var model = pen.Page.Model;
            model.PenSerial = pen.PenSerial;
            model.PenColor = pen.InkColor;
            model.LastModified = DateTime.Now;
            pen.Stroke = null;
            pen.Page = null;
        }

        /// <summary>
        /// The page of the address, created when the document has none; null when the page is
        /// frozen or in the waste bin.
        /// </summary>
        private PageViewModel GetOrCreateLivePage(string pageAddress)
        {
            var model = _model.Pages.FirstOrDefault(page => page.PageAddress == pageAddress);
            if (model == null)
            {
                if (WasteBin.Any(page => page.PageAddress == pageAddress))
                {
                    return null;
                }

                model = new PageDataModel
                {
                    PageAddress = pageAddress,
                    PageNumber = PageAddressNumberPair.FromPageAddress(pageAddress).PageNumber,
                    Width = PageWidth,
                    Height = PageHeight,
                    Owner = Environment.MachineName,
                    LastModified = DateTime.Now
                };
                _model.Pages.Add(model);
            }

            return model.IsFrozen ? null : _pageViewModels[model];
        }

        private void OnModelPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RebuildItems();
                return;
            }

            if (e.OldItems != null)
            {
                foreach (PageDataModel model in e.OldItems)
                {
                    RemovePageViewModel(model);
                }
            }

            if (e.NewItems != null)
            {
                foreach (PageDataModel model in e.NewItems)
                {
                    AddPageViewModel(model);
                }
            }
        }

        private void RebuildItems()
        {
            Items.Clear();
            _pageViewModels.Clear();
            _pens.Clear();
            foreach (var group in _model.Groups)
            {
                Items.Add(new GroupViewModel(group));
            }

            foreach (var page in _model.Pages)
            {
                AddPageViewModel(page);
            }
        }

        private void AddPageViewModel(PageDataModel model)
        {
            var page = WasteBin.FirstOrDefault(binned => binned.Model == model) ?? new PageViewModel(model);
            _pageViewModels[model] = page;

            var identifier = page.PageIdentifier;
            var groups = Items.OfType<GroupViewModel>().ToList();
            var group = groups.FirstOrDefault(candidate => candidate.PageIdentifiers.Contains(identifier))
                ?? groups.FirstOrDefault(candidate => candidate.Pages.Any(member => member.PaperType == page.PaperType));
            if (group == null)
            {
                var groupModel = new GroupDataModel { Label = "", Color = DefaultGroupColor };
                _model.Groups.Add(groupModel);
                group = new GroupViewModel(groupModel);
                Items.Add(group);
            }

            // Group order follows the group model's list; a page new to the group goes last. A page
            // new to its group is in the group before it is in Items, so the page overview places it
            // next to the group's previous page; a page its group lists already (a document being
            // opened) goes into Items first, as the group's later pages are not there yet.
            int index = group.PageIdentifiers.IndexOf(identifier);
            int position = index < 0 ? group.Pages.Count : group.Pages.Count(member => group.PageIdentifiers.IndexOf(member.PageIdentifier) < index);
            if (index >= 0)
            {
                Items.Add(page);
            }

            group.Pages.Insert(position, page);
            if (index < 0)
            {
                Items.Add(page);
            }
        }

        private void RemovePageViewModel(PageDataModel model)
        {
            if (!_pageViewModels.TryGetValue(model, out var page))
            {
                return;
            }

            _pageViewModels.Remove(model);
            Items.Remove(page);
            TempGroupViewModel.Pages.Remove(page);
            GetGroup(page)?.Pages.Remove(page);
            foreach (var pen in _pens.Values.Where(pen => pen.Page == page))
            {
                pen.Stroke = null;
                pen.Page = null;
            }
        }
    }
}
