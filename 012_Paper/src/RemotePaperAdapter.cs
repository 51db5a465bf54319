/*
 * Keeps the local page collection and a RemoteQueue in step in both directions. Local collection
 * changes send adds and deletes, and a per-page PropertyChanged handler sends a full page
 * definition as an update. Each remote event is handed to the dispatcher and applied inside
 * _networkChanges.Track under the page's schema id string. ProcessLocalChangeAsync checks that
 * same id, so the local events raised while applying it are not sent back. Wiring happens in the
 * constructor, and Dispose undoes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Utilities;
using Paper.DataModel;
using RemoteCollaboration;
using InputFramework.MultiUserControls.Ink;
using PaperInterop;
using RemoteCollaboration.CollaborationSchema;

namespace Paper
{
    public class RemotePaperAdapter : IDisposable
    {
        private RemoteImageProcessingQueue _remoteImageProcessingQueue;

        private readonly ChangeTracker _networkChanges = new ChangeTracker();
        private readonly Dispatcher _dispatcher;
        private readonly DocumentDataModel _documentDataModel;
        private readonly RemoteQueue _remoteQueue;
        private readonly Func<Exception, Task> _exceptionHandler;

        /// <summary>
        /// Subscribes to collection and queue events at once, but pages already in the collection
        /// get no PropertyChanged handler until OnShare sends them.
        /// </summary>
        public RemotePaperAdapter(DocumentDataModel documentDataModel, RemoteQueue remoteQueue, Dispatcher dispatcher, Func<Exception, Task> exceptionHandler)
        {
            _documentDataModel = documentDataModel;
            _remoteQueue = remoteQueue;
            _dispatcher = dispatcher;
            _exceptionHandler = exceptionHandler;
            Wire();
        }

        /// <summary>
        /// Sends each existing page as an add and subscribes to its property changes. Pages added
        /// later go through OnPagesCollectionChanged instead.
        /// </summary>
        public async Task OnShare()
        {

            await SendAddPages(_documentDataModel.Pages);
        }

        public void Dispose()
        {
            UnWire();
            _remoteImageProcessingQueue?.Dispose();
            _remoteQueue?.Dispose();
        }

        private void Wire()
        {
            _documentDataModel.Pages.CollectionChanged += OnPagesCollectionChanged;
            _remoteQueue.ItemAdded += OnRemoteItemAdded;
            _remoteQueue.ItemDeleted += OnRemoteItemDeleted;
            _remoteQueue.ItemUpdated += OnRemoteItemUpdated;
        }

        private void UnWire()
        {
            _documentDataModel.Pages.CollectionChanged -= OnPagesCollectionChanged;
            foreach (var pageDataModel in _documentDataModel.Pages)
                pageDataModel.PropertyChanged -= OnPageDataModelPropertyChanged;
            _remoteQueue.ItemAdded -= OnRemoteItemAdded;
            _remoteQueue.ItemDeleted -= OnRemoteItemDeleted;
            _remoteQueue.ItemUpdated -= OnRemoteItemUpdated;
        }

        /// <summary>
        /// Treats Add, Remove and Replace alike by handling OldItems first, then NewItems. When the
        /// event carries neither, as a reset can, nothing is sent.
        /// </summary>
        private async void OnPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // If any items were removed remove them remotely.
            var oldItemPageDataModels = e.OldItems?.Cast<PageDataModel>();
            if (oldItemPageDataModels != null)
            {
                foreach (var pageDataModel in oldItemPageDataModels)
                {
                    // The handler is detached before the delete is sent, so a removed page stops
                    // sending updates.
                    pageDataModel.PropertyChanged -= OnPageDataModelPropertyChanged;
                    await ProcessLocalChangeAsync(pageDataModel.Id, () => _remoteQueue.SendDelete(pageDataModel.Id));
                }
            }

            // If any items were added send them remotely.
            var newItemPageDataModels = e.NewItems?.Cast<PageDataModel>();
            if (newItemPageDataModels != null) await SendAddPages(newItemPageDataModels);
        }

        private async Task SendAddPages(IEnumerable<PageDataModel> pageDataModels)
        {
            foreach (var pageDataModel in pageDataModels)
            {
                // The page is subscribed before the add is sent. When the add came from the
                // network, the send is skipped but the subscription stays, so later local edits
                // still go out.
                pageDataModel.PropertyChanged += OnPageDataModelPropertyChanged;
                await ProcessLocalChangeAsync(pageDataModel.Id, () => _remoteQueue.SendAdd(pageDataModel.ToDefinition()));
            }
        }

        /// <summary>
        /// Runs a synchronous send unless the id is currently being applied from the network.
        /// Exceptions from the send are awaited through the injected handler rather than rethrown,
        /// which matters because the callers are async void event handlers.
        /// </summary>
        private async Task ProcessLocalChangeAsync(Guid itemId, Action action)
        {
            // return if the change came from us (callback of something received from network)
            if (_networkChanges.IsProcessing(itemId.ToSchemaIdString()))
                return;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                await _exceptionHandler(ex);
            }
        }

        private async void OnPageDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change sends the whole page, strokes included, as an update.
            await ProcessLocalChangeAsync(((PageDataModel)sender).Id, () => _remoteQueue.SendUpdate(((PageDataModel)sender).ToDefinition()));
        }

        private void OnRemoteItemUpdated(object sender, RemoteQueue.ItemChangedEventArgs e)
        {
            // Other definition types are ignored here, while deletes carry only an id and are
            // applied whatever the item type.
            if (!(e.Item is PaperPageDefinition)) return;

            _dispatcher.BeginRunOnUiThread(() =>
            {
                _networkChanges.Track(e.Item.Id, () =>
                {
                    // The schema id string is turned back into a Guid to find the page. A page
                    // that is not present is only logged.
                    var pageDataModel = _documentDataModel.Pages.FirstOrDefault(page => page.Id.Equals(e.Item.Id.ToGuidFromSchemaIdString()));
                    if (pageDataModel != null)
                    {
                        pageDataModel.Update(e.Item);
                    }
                    else
                    {
                        Trace.TraceWarning($"RemotePaperAdapter: Tried to update a page with Id: {e.Item.Id} that does not exist in the current data model");
                    }
                });
            });
        }

        private void OnRemoteItemDeleted(object sender, RemoteQueue.ItemDeletedEventArgs e)
        {
            _dispatcher.BeginRunOnUiThread(() =>
            {
                _networkChanges.Track(e.Id.ToSchemaIdString(), () =>
                {
                    var pageDataModel = _documentDataModel.Pages.FirstOrDefault(page => page.Id.Equals(e.Id));
                    if (pageDataModel != null)
                    {
                        // Removing the page raises CollectionChanged, and the tracked id makes
                        // ProcessLocalChangeAsync skip the delete that would otherwise echo back.
                        _documentDataModel.Pages.Remove(pageDataModel);
                    }
                });
            });
        }

        private void OnRemoteItemAdded(object sender, RemoteQueue.ItemChangedEventArgs e)
        {
            if (!(e.Item is PaperPageDefinition)) return;

            _dispatcher.BeginRunOnUiThread(() =>
            {
                _networkChanges.Track(e.Item.Id, () =>
                {
                    var newPageDataModel = e.Item.ToModel();
                    // Duplicate ids are rejected with a warning, so an add for a page already held
                    // locally leaves the collection unchanged.
                    if (_documentDataModel.Pages.All(page => !page.Id.Equals(newPageDataModel.Id)))
                    {
                        _documentDataModel.Pages.Add(newPageDataModel);
                    }
                    else
                    {
                        Trace.TraceWarning($"RemotePaperAdapter: Tried to add a page with Id: {e.Item.Id} that does already exist in the current data model");
                    }
                    
                });
            });
        }
    }
}
