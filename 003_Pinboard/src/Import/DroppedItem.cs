/*
 * Collects the content produced by one drop or paste, then places it on the board inside one
 * history batch. Dropped records the position, device and user, and DoDrop hands the data object
 * to PasteFactory together with this instance and ConfirmPaste, so paste handlers can queue notes,
 * strokes, images, text and connections through the Add overloads. Images are copied into the
 * resource directory under a fresh GUID file name before their items are created. Once no
 * downloads are pending, CheckApply centers the queued items on the paste position, adds them and
 * their connections to the view model, and nulls the queues, so an instance serves a single drop.
 */
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using InterchangeFormat.Common;
using InterchangeFormat.Common.Utilities;
using InterchangeFormat.Pinboard;
using Paper.DataModel;
using PersistenceBase;
using PersistenceBase.Cache;
using Pinboard.DataModel;
using Pinboard.Interop.Importer;
using Pinboard.Undo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Stroke = System.Windows.Ink.Stroke;

namespace Pinboard.Import
{
    public class DroppedItem : IDroppedItem
    {
        /// <summary>
        /// Receives the placed items and connections, and supplies the page size that ArrangeInGrid
        /// uses.
        /// </summary>
        private readonly ViewModel _viewModel;
        /// <summary>
        /// Captured in Dropped before any await, so the history batch and CheckApply run for the
        /// device and user that started the drop.
        /// </summary>
        private InputFramework.WPFDevices.WPFTouchPointDevice _executingDevice;

        private InteractingUser _executingUser;
        /// <summary>
        /// CheckApply places the queued items only while this is zero or below.
        /// </summary>
        private int _pendingDownloads;

        /// <summary>
        /// Items queued for placement, in insertion order; ArrangeInGrid fills the grid in this
        /// order and Place adds them to the view model in the same order.
        /// </summary>
        private ContentItemCollection _contentItems = new ContentItemCollection();
        /// <summary>
        /// Connections are queued the same way and added to the view model only after all items.
        /// </summary>
        private List<ItemConnection> _connections = new List<ItemConnection>();

        public DroppedItem(ViewModel target, GeneralTransform screenToDataSpaceTransform)
        {
            // Writes the configured default page width into the shared DataModelFactory instance
            // before any item of this drop is created.
            DataModelFactory.Instance.DefaultPageWidth = Properties.Settings.Default.DefaultPageWidth;
            ScreenToDataSpace = screenToDataSpaceTransform;
            _viewModel = target;
            // Empty rather than null; Add copies this into items that lack a source application,
            // so those items get an empty string unless a handler sets this first.
            PasteSourceApplication = "";
        }

        public GeneralTransform ScreenToDataSpace { get; private set; }
        public Point PastePosition { get; private set; }

        public string PasteSourceApplication { get; set; }

        public bool AutoFitSize { get; set; }

        /// <summary>
        /// Read from the view model on every access, so ArrangeInGrid sees the current page
        /// dimensions.
        /// </summary>
        private Size PageSize => new Size(_viewModel.PageManagerVM.PageWidth, _viewModel.PageManagerVM.PageHeight);

        public async Task Dropped(IDataObject data, Point position)
        {
            // PastePosition is read later by ConfirmPaste, ArrangeInGrid and Place, so it is set
            // before the drop starts.
            PastePosition = position;
            _executingDevice = UserContext.CurrentDevice;
            _executingUser = UserContext.CurrentUser;
            await DoDrop(data);
        }

        public static bool CanDropViaClipboard()
        {
            try
            {
                // Reading the clipboard can throw, for example while another process holds it
                // open; any exception is logged and treated as nothing to paste.
                var data = Clipboard.GetDataObject();
                return PasteFactory.Instance.CanPaste(data);
            }
            catch (Exception e)
            {
                Trace.TraceInformation("DroppedItem.CanDropViaClipboard: Exception while accessing the clipbard: {0}", e);
                return false;
            }
        }

        public void Add(ContentItem item)
        {
            // The source application is filled only when the item has none, so a value set by the
            // handler is kept.
            if (string.IsNullOrEmpty(item.SourceApplication))
                item.SourceApplication = PasteSourceApplication;
            // An item whose GUID is already queued is dropped with an error trace, so the first
            // item with a given GUID wins.
            if (_contentItems.GetByGUID(item.GUID) != null)
            {
                Trace.TraceError($"Ignoring element with already existing GUID: {item.GUID}");
                return;
            }

            _contentItems.Add(item);
        }

        public async void Add(PageDataModel pageDataModel)
        {
            InkItem item = DataModelFactory.Instance.CreateInkItem(pageDataModel);
            // Added before the background is fetched, so the handler's Arrange and the placement see the note.
            _contentItems.Add(item);
            // The background URI has to be absolute, because the Uri constructor throws on
            // relative input; its LocalPath is what gets cached.
            if (!string.IsNullOrEmpty(pageDataModel.BackgroundImageUri))
            {
                CachedFile file = await CachedFile.CreateAsync(new Uri(pageDataModel.BackgroundImageUri).LocalPath);
                var cachedFilePath = file.CachedFilePath;
                Guid guid = Guid.NewGuid();
                var fileExtension = Path.GetExtension(cachedFilePath)?.ToLowerInvariant();
                // The background file gets its own new GUID as file name in the resource
                // directory, independent of the note's GUID.
                var storagePath = GetStoragePath(guid, fileExtension);

                // Copy file if paths aren't identical
                if (Path.GetFullPath(cachedFilePath) != Path.GetFullPath(storagePath))
                    File.Copy(cachedFilePath, storagePath, true);

                // Assigned only after the await, so the caller may continue while the queued note
                // still has no background.
                item.ImageSource = storagePath;
            }
        }

        public ItemConnection Add(Connection connection)
        {
            // Ends are looked up only among items already queued in this drop, so both items have
            // to be added before their connection.
            var from = _contentItems.GetByGUID(connection.From);
            var to = _contentItems.GetByGUID(connection.To);
            var item = new ItemConnection(from, to);
            _connections.Add(item);
            return item;
        }


        public void Add(IEnumerable<AbstractElement> elements)
        {
            // Materialized once so the input sequence is not enumerated twice.
            var abstractElements = elements as AbstractElement[] ?? elements.ToArray();
            // All items are created before any parent is resolved, so a child can find a parent
            // that appears later in the input.
            var contentItems =
                abstractElements.Select(
                    (element) => DataModelFactory.Instance.CreateItem(element, "paper")).ToList();

            foreach (var abstractElement in abstractElements)
            {
                var contentItem =
                    contentItems.FirstOrDefault(cont => cont.GUID.Equals(abstractElement.Guid));
                // An element whose created item does not carry the element's GUID finds no match
                // and is skipped.
                if (contentItem != null)
                {
                    // Elements with an empty ParentId stay top-level; a ParentId that matches no
                    // item created here sets Parent to null.
                    if (!abstractElement.ParentId.Equals(Guid.Empty))
                    {
                        contentItem.Parent =
                            contentItems.FirstOrDefault(cont => cont.GUID.Equals(abstractElement.ParentId));
                    }

                    Add(contentItem);
                }
            }
        }

        public void Add(IEnumerable<Connection> connections)
        {
            foreach (Connection connection in connections) Add(connection);
        }

        public InkItem Add(IEnumerable<Stroke> strokes, int colorId, Point offset, bool importanceInvariant = false)
        {
            var collection = new ObservableStrokeCollection(strokes);
            // Scales the strokes to the current page width and moves them to the padding origin
            // before the ink item is built from them.
            PrepareStrokeCollection(collection);
            InkItem item = DataModelFactory.Instance.CreateInkItem(collection, PasteSourceApplication, colorId, offset,
                importanceInvariant);
            Add(item);
            return item;
        }

        public async Task<InkItem> AddImage(string url, string source)
        {
            // Returns null instead of throwing when the URL is null or fetching and storing the
            // image fails.
            return await DownloadAndAddImage(url, source);
        }

        public InkItem Add(BitmapSource bitmap, string source)
        {
            // The bitmap is encoded as a PNG and then stored the same way as a downloaded image.
            return StoreAndAddPng(bitmap, source);
        }

        public TextItem Add(string text, string fontFamily, double fontSize, double width, double height)
        {
            var item = new TextItem(text, fontFamily, fontSize, width, height, "", 0);
            Add(item);
            return item;
        }

        public TextItem Add(string text)
        {
            var item = new TextItem(text, 300);
            Add(item);
            return item;
        }

        public void Arrange()
        {
            // left to right, top to bottom
            ArrangeInGrid();
        }

        private void ArrangeInGrid()
        {
            // Both page dimensions must be finite and nonzero, because the aspect ratio divides
            // width by height.
            if (!DoubleUtil.IsValidNumberAndNotZero(PageSize.Height))
                throw new InvalidOperationException("The page height is 0, NAN or infinity");
            if (!DoubleUtil.IsValidNumberAndNotZero(PageSize.Width))
                throw new InvalidOperationException("The page width is 0, NAN or infinity");
            var pageAspectRatio = PageSize.Width / PageSize.Height;
            // calculate the maximum size we have to use (including spacing)
            var maxWidth = _contentItems.Max(item => item.Bounds.Width) + ItemSpacingForArrange.Width;
            var maxHeight = _contentItems.Max(item => item.Bounds.Height) + ItemSpacingForArrange.Height;
            var count = _contentItems.Count;
            // The row and column counts come from ArrangementUtility, based on the page aspect
            // ratio and the cell size.
            var rowsColumns = ArrangementUtility.ArrangeByAspectRatio(pageAspectRatio, maxWidth, maxHeight, count);
            var pasteXHalf = rowsColumns.Columns * maxWidth;
            var pasteYHalf = rowsColumns.Rows * maxHeight;
            // The grid is centered on PastePosition: with 2 rows, 3 columns and cells of 105 by
            // 61, the grid is 315 by 122, so the first cell starts at PastePosition minus (157.5,
            // 61).
            var rootOffset = PastePosition - new Vector(pasteXHalf / 2, pasteYHalf / 2);
            for (var row = 0; row < rowsColumns.Rows; row++)
            {
                for (var column = 0; column < rowsColumns.Columns; column++)
                {
                    // Row-major index: with 3 columns, row 1 column 1 is item 4; cells after the
                    // last item stay empty.
                    var currentItemIndex = row * rowsColumns.Columns + column;
                    if (currentItemIndex >= count) break;
                    _contentItems[currentItemIndex].Position = new Point(column * maxWidth, row * maxHeight) +
                                                               (Vector)rootOffset;
                }
            }
        }

        private async Task DoDrop(IDataObject dataObject)
        {
            // All changes of the drop go into one history batch for the executing user, and the
            // finally block ends it even when pasting throws.
            HistoryManager.Instance.BeginBatch(_executingUser);

            // PasteFactory picks a handler and gives it this instance and ConfirmPaste; afterwards
            // CheckApply runs as the captured device, so placement also happens inside the batch.
            try
            {
                // Start paste
                await PasteFactory.Instance.PasteObject(dataObject, this, ConfirmPaste);

                // check if any downloads are pending
                UserContext.RunAs(CheckApply, _executingDevice);
            }
            finally
            {
                HistoryManager.Instance.EndBatch(_executingUser);
            }
        }

        private void CheckApply()
        {
            if (_pendingDownloads <= 0)
            {
                // Because the queues are nulled after placing, any later Add or placement on this
                // instance dereferences null.
                Place();

                // Set to null to prevent further changes
                _contentItems = null;
                _connections = null;
            }
        }

        private void Place()
        {
            // Only visible items define the bounding box, but every item is moved by the resulting
            // offset.
            var bounds = Rect.Empty;
            foreach (var item in _contentItems.Where(item => item.IsVisible))
                bounds.Union(item.Bounds);

            var center = bounds.GetCenter();
            // Example: visible bounds from (0,0) to (200,100) have center (100,50); with a paste
            // position of (500,400), everything moves by (400,350).
            var offset = PastePosition - center;

            // Move content items (also in stacks)
            foreach (var item in _contentItems)
            {
                item.Position = item.Position + offset;
                // Items inside a stack keep their own positions, so they are shifted separately to
                // stay with their stack.
                if (item is ItemStack stack)
                    foreach (var stackItem in stack.Stack)
                        stackItem.Position += offset;
            }

            foreach (var contentItem in _contentItems) _viewModel.AddItem(contentItem);

            // Connections are added after all items, so both of their ends are already in the view
            // model.
            foreach (var itemConnection in _connections) _viewModel.AddConnection(itemConnection);
        }

        private async Task<bool> ConfirmPaste([Localizable(true)] string message)
        {
            // PastePosition is in data space; the inverse transform maps it back to screen space
            // to center the dialog there, and without a transform the center is null.
            var center = ScreenToDataSpace?.Inverse.Transform(PastePosition);
            var result = await AwaitableMessageBox.Show(message, CommonTx.Paste_Title_Paste_warning,
                MessageBoxButton.YesNo, MessageBoxImage.Warning, center);

            // Any result other than Yes is returned as a refusal.
            return result == MessageBoxResult.Yes;
        }

        private void PrepareStrokeCollection(ObservableStrokeCollection strokes, double scale = 1.0)
        {
            var currentPageManagerVM = ViewModelManager.Instance.PageManagerViewModel;

            // Falls back to the configured default width when no page manager view model exists.
            double originalPageWidth = (currentPageManagerVM != null)
                ? currentPageManagerVM.PageWidth
                : Properties.Settings.Default.DefaultPageWidth;

            var m = new Matrix();

            // Strokes arrive in reference-page units: a page twice the reference width with scale
            // 1 gives factor 2, which doubles coordinates uniformly.
            var factor = originalPageWidth / SerializableStrokeCollection.REFERENCE_PAGE_WIDTH * scale;
            m.Scale(factor, factor);

            strokes.Transform(m, true);

            var bounds = strokes.GetBounds();
            // After scaling, the top-left of the stroke bounds is moved to the padding's left and
            // top, so the strokes start at the same inset in every ink item.
            var translate = bounds.TopLeft;

            // Now shift down and to the right with a specified padding (in absolute document terms).
            strokes.Transform(
                new TranslateTransform(-translate.X + InkItem.PADDING.Left, -translate.Y + InkItem.PADDING.Top)
                    .Value, false);
        }

        private async Task<InkItem> DownloadAndAddImage(string urlString, string source)
        {
            if (urlString == null) return null;
            try
            {
                // CachedFile supplies a local copy of the URL; any exception from fetching,
                // copying or creating the item is logged and yields null.
                var file = await CachedFile.CreateAsync(urlString);
                var localFile = file.CachedFilePath;
                return StoreAndAddInkItemWithBackground(localFile, source);
            }
            catch (Exception)
            {
                Trace.TraceInformation("Cannot insert image file '" + urlString + "'. The image format is not supported.");
                return null;
            }
        }


        private string GetStoragePath(Guid guid, string fileExtension)
        {
            // The directory is created on demand, and its path is joined directly to the GUID, so
            // it must end with a separator.
            if (!Directory.Exists(MainWindow.Instance.GlobalSettings.ResourceDirectory))
                Directory.CreateDirectory(MainWindow.Instance.GlobalSettings.ResourceDirectory);

            return $"{MainWindow.Instance.GlobalSettings.ResourceDirectory}{guid}{fileExtension}";
        }

        private InkItem StoreAndAddInkItemWithBackground(string localFile, string backgroundSource)
        {
            // The stored file and the new item share this GUID, and the file keeps the source
            // extension in lower case.
            var guid = Guid.NewGuid();
            var fileExtension = Path.GetExtension(localFile)?.ToLowerInvariant();
            // The copy overwrites an existing file and is skipped when source and target resolve
            // to the same full path.
            var storagePath = GetStoragePath(guid, fileExtension);

            // Copy file if paths aren't identical
            if (Path.GetFullPath(localFile) != Path.GetFullPath(storagePath))
                File.Copy(localFile, storagePath, true);

            // Create item and implicitly send to paste queue
            var item = DataModelFactory.Instance.CreateInkItem(storagePath, backgroundSource, new Point(0, 0), guid,
                Properties.Settings.Default.MaxImageItemWidth, Properties.Settings.Default.MaxImageItemHeight);
            // The item is created at (0,0) with the configured maximum image width and height, and
            // Place moves it later; setting the source application here keeps Add from replacing
            // it.
            item.SourceApplication = PasteSourceApplication;
            Add(item);
            return item;
        }

        private InkItem StoreAndAddPng(BitmapSource imageObject, string backgroundSource)
        {
            // The bitmap is first written to a temporary PNG file, because the storing step works
            // on files.
            var localFile = TemporaryFileHelper.GetTempFileName(extension: ".png");

            using (var tmp = new FileStream(localFile, FileMode.Create))
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(imageObject));
                encoder.Save(tmp);
            }

            var item = StoreAndAddInkItemWithBackground(localFile, backgroundSource);
            // Delete temp file
            try
            {
                // The stored copy already sits in the resource directory, so a failed delete of
                // the temporary file is ignored.
                File.Delete(localFile);
            }
            catch
            {
                // ignored
            }

            return item;
        }

        /// <summary>
        /// Spacing added to each grid cell by ArrangeInGrid: 5 horizontally and 11 vertically;
        /// being public, static and writable, a change affects every instance.
        /// </summary>
        public static Size ItemSpacingForArrange = new Size(5, 11);
    }
}
