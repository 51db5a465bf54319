using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities;
using Qualadex.Model;
using Qualadex.Utilities;
using RemoteCollaboration;
using RemoteCollaboration.CollaborationSchema;

namespace Qualadex
{
    /// <summary>
    /// Joins a session's whiteboard to a remote (online) document on the collaboration server configured in
    /// RemoteConfiguration: every local change of a stroke or content element goes out as a message of the
    /// document's RemoteQueue, and the messages of the other clients are applied to the whiteboard (on the thread
    /// that opened the document). Images with a local file are uploaded before they are announced. A reload hands
    /// the unsent messages and the images still uploading to the new adapter so they are not lost.
    /// </summary>
    public class RemoteSketchAdapter : IDisposable
    {
        private readonly ChangeTracker _tracker = new ChangeTracker();
        private readonly RemoteImageProcessingQueue _images;
        private readonly Dictionary<string, ModelBase> _strokes = new Dictionary<string, ModelBase>();
        private readonly Dictionary<string, ModelBase> _content = new Dictionary<string, ModelBase>();
        private readonly HashSet<string> _uploading = new HashSet<string>();
        private SimpleWhiteboardModel _whiteboard;
        private SynchronizationContext _context;
        private bool _isDisposed;

        /// <exception cref="InvalidOperationException">No collaboration server is configured.</exception>
        public RemoteSketchAdapter(string documentId, IEnumerable<Uri> inFlightImages = null, IEnumerable<object> unsentMessages = null)
        {
            this.RemoteQueue = new RemoteQueue(documentId, unsentMessages);
            _images = new RemoteImageProcessingQueue(documentId);
            this.InFlightImages = new List<Uri>(inFlightImages ?? Enumerable.Empty<Uri>());
        }

        /// <summary>
        /// Raised (once) when a received change cannot be applied because this client missed the item it changes;
        /// the document must be loaded again.
        /// </summary>
        public event EventHandler ReloadRequired;

        public RemoteQueue RemoteQueue { get; private set; }

        /// <summary>
        /// True while the document is being opened from the server.
        /// </summary>
        public bool IsOpeningDocument { get; private set; }

        /// <summary>
        /// True when the server sent changes this client cannot merge, so the document must be loaded again.
        /// </summary>
        public bool IsReloadRequired { get; private set; }

        /// <summary>
        /// Local image files whose upload has started and not yet finished.
        /// </summary>
        public List<Uri> InFlightImages { get; }

        /// <summary>
        /// Applies the document's messages so far to whiteboard, then sends its local changes and applies the other
        /// clients' ones. Images of whiteboard that were still uploading for an earlier adapter are uploaded and
        /// announced again.
        /// </summary>
        public async Task OpenAsync(SimpleWhiteboardModel whiteboard)
        {
            _whiteboard = whiteboard;
            _context = SynchronizationContext.Current;
            foreach (SimpleStrokeModel stroke in whiteboard.Strokes)
            {
                this.Watch(_strokes, stroke.Id, stroke);
            }
            foreach (ContentModel content in whiteboard.Content)
            {
                this.Watch(_content, content.Id, content);
            }

            this.RemoteQueue.ItemAdded += this.OnItemAdded;
            this.RemoteQueue.ItemUpdated += this.OnItemUpdated;
            this.RemoteQueue.ItemDeleted += this.OnItemDeleted;
            this.IsOpeningDocument = true;
            try
            {
                await this.RemoteQueue.StartAsync();
            }
            finally
            {
                this.IsOpeningDocument = false;
            }

            whiteboard.Strokes.CollectionChanged += this.OnStrokesChanged;
            whiteboard.Content.CollectionChanged += this.OnContentChanged;

            List<string> inFlight = this.InFlightImages.Select(u => u.LocalPath).ToList();
            foreach (ImageModel image in whiteboard.Content.OfType<ImageModel>().Where(i => inFlight.Contains(ToLocalPath(i.Url))).ToList())
            {
                this.SendImageAddAsync(image).Forget();
            }
        }

        public void Dispose()
        {
            _isDisposed = true;
            if (_whiteboard != null)
            {
                _whiteboard.Strokes.CollectionChanged -= this.OnStrokesChanged;
                _whiteboard.Content.CollectionChanged -= this.OnContentChanged;
            }
            foreach (ModelBase item in _strokes.Values.Concat(_content.Values))
            {
                item.PropertyChanged -= this.OnItemPropertyChanged;
            }
            _strokes.Clear();
            _content.Clear();
            this.RemoteQueue?.Dispose();
            this.RemoteQueue = null;
            _images.Dispose();
            this.InFlightImages.Clear();
        }

        #region Local changes

        private void OnStrokesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnCollectionChanged(_whiteboard.Strokes.ToDictionary(s => s.Id, s => (ModelBase)s), _strokes);
        }

        private void OnContentChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnCollectionChanged(_whiteboard.Content.ToDictionary(c => c.Id, c => (ModelBase)c), _content);
        }

        /// <summary>
        /// Sends the items that left the collection as deleted and the new ones as added (also after a reset);
        /// items added or removed while a received change is applied are only (un)watched.
        /// </summary>
        private void OnCollectionChanged(Dictionary<string, ModelBase> now, Dictionary<string, ModelBase> watched)
        {
            foreach (var gone in watched.Where(i => !now.ContainsKey(i.Key)).ToList())
            {
                gone.Value.PropertyChanged -= this.OnItemPropertyChanged;
                watched.Remove(gone.Key);
                if (!_tracker.IsProcessing(gone.Key))
                {
                    this.RemoteQueue.SendDelete(gone.Key.ToGuidFromSchemaIdString());
                }
            }

            foreach (var added in now.Where(i => !watched.ContainsKey(i.Key)).ToList())
            {
                this.Watch(watched, added.Key, added.Value);
                if (_tracker.IsProcessing(added.Key))
                {
                    continue;
                }
                if (added.Value is ImageModel image)
                {
                    this.SendImageAddAsync(image).Forget();
                }
                else
                {
                    this.RemoteQueue.SendAdd(ToDefinition(added.Value));
                }
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string id = (sender as SimpleStrokeModel)?.Id ?? ((ContentModel)sender).Id;
            lock (_uploading)
            {
                // An image being uploaded is announced with its final state once the upload is done.
                if (_uploading.Contains(id))
                {
                    return;
                }
            }
            if (!_tracker.IsProcessing(id) && (_strokes.ContainsKey(id) || _content.ContainsKey(id)))
            {
                this.RemoteQueue.SendUpdate(ToDefinition((ModelBase)sender));
            }
        }

        /// <summary>
        /// Uploads a local image file (RemoteImageQueueExtensions) and announces the image with its remote address.
        /// </summary>
        private async Task SendImageAddAsync(ImageModel image)
        {
            Uri file = IsRemoteUrl(image.Url) ? null : new Uri(ToLocalPath(image.Url));
            if (file != null)
            {
                lock (_uploading)
                {
                    _uploading.Add(image.Id);
                }
                if (!this.InFlightImages.Contains(file))
                {
                    this.InFlightImages.Add(file);
                }
                try
                {
                    await _images.RemoteImageUploadAsync(image);
                }
                finally
                {
                    lock (_uploading)
                    {
                        _uploading.Remove(image.Id);
                    }
                    this.InFlightImages.Remove(file);
                }
            }

            if (!_isDisposed)
            {
                this.RemoteQueue.SendAdd(ToDefinition(image));
            }
        }

        private void Watch(Dictionary<string, ModelBase> watched, string id, ModelBase item)
        {
            if (!watched.ContainsKey(id))
            {
                watched[id] = item;
                item.PropertyChanged += this.OnItemPropertyChanged;
            }
        }

        #endregion Local changes

        #region Received changes

        private void OnItemAdded(object sender, RemoteQueue.ItemChangedEventArgs e)
        {
            this.OnUiThread(() => this.Apply(e.Item, false));
        }

        private void OnItemUpdated(object sender, RemoteQueue.ItemChangedEventArgs e)
        {
            this.OnUiThread(() => this.Apply(e.Item, true));
        }

        private void OnItemDeleted(object sender, RemoteQueue.ItemDeletedEventArgs e)
        {
            this.OnUiThread(() =>
            {
                string id = e.Id.ToSchemaIdString();
                _tracker.Track(id, () =>
                {
                    SimpleStrokeModel stroke = _whiteboard.Strokes.FirstOrDefault(s => s.Id == id);
                    if (stroke != null)
                    {
                        _whiteboard.Strokes.Remove(stroke);
                    }
                    ContentModel content = _whiteboard.Content.FirstOrDefault(c => c.Id == id);
                    if (content != null)
                    {
                        _whiteboard.Content.Remove(content);
                    }
                });
            });
        }

        /// <summary>
        /// Adds the item of a received definition or brings the existing one up to it. A change of an item this
        /// client does not have (it missed its addition) requires a reload; definitions of other kinds (other
        /// apps' items) are left alone.
        /// </summary>
        private void Apply(ModelDefinition definition, bool isUpdate)
        {
            if (_isDisposed || definition.Id == null)
            {
                return;
            }

            _tracker.Track(definition.Id, () =>
            {
                if (definition is StrokeDefinition strokeDefinition)
                {
                    SimpleStrokeModel stroke = _whiteboard.Strokes.FirstOrDefault(s => s.Id == definition.Id);
                    if (stroke == null && isUpdate)
                    {
                        this.OnUpdateOfUnknownItem();
                    }
                    else if (stroke == null)
                    {
                        stroke = new SimpleStrokeModel { Id = definition.Id };
                        FromDefinition(stroke, strokeDefinition);
                        _whiteboard.Strokes.Add(stroke);
                    }
                    else
                    {
                        FromDefinition(stroke, strokeDefinition);
                    }
                }
                else if (definition is ImageDefinition || definition is TextDefinition)
                {
                    ContentModel content = _whiteboard.Content.FirstOrDefault(c => c.Id == definition.Id);
                    if (content == null && isUpdate)
                    {
                        this.OnUpdateOfUnknownItem();
                    }
                    else if (content == null)
                    {
                        content = definition is ImageDefinition ? new ImageModel() : new TextModel();
                        content.Id = definition.Id;
                        FromDefinition(content, definition);
                        _whiteboard.Content.Add(content);
                    }
                    else
                    {
                        FromDefinition(content, definition);
                    }
                }
            });
        }

        /// <summary>
        /// Marks the document for reload when an update arrives for an item this client never received.
        /// </summary>
        private void OnUpdateOfUnknownItem()
        {
            if (this.IsReloadRequired)
            {
                return;
            }
            this.IsReloadRequired = true;
            // Raised after the message is handled: the reload disposes this adapter.
            if (_context != null)
            {
                _context.Post(s => this.ReloadRequired?.Invoke(this, EventArgs.Empty), null);
            }
            else
            {
                Task.Run(() => this.ReloadRequired?.Invoke(this, EventArgs.Empty));
            }
        }

        private void OnUiThread(Action action)
        {
            if (_context != null && SynchronizationContext.Current != _context)
            {
                _context.Send(s => action(), null);
            }
            else
            {
                action();
            }
        }

        #endregion Received changes

        #region Definitions

        internal static ModelDefinition ToDefinition(ModelBase item)
        {
            switch (item)
            {
                case SimpleStrokeModel stroke:
                    return new StrokeDefinition
                    {
                        Id = stroke.Id,
                        Points = stroke.Points.Select(p => new PointDefinition(p.X, p.Y, p.PressureFactor)).ToArray(),
                        Color = stroke.Color,
                        Width = stroke.StrokeWidth,
                        Transformation = ToValues(stroke.Transformation)
                    };
                case ImageModel image:
                    var imageDefinition = (ImageDefinition)image.ToDefinition();
                    imageDefinition.Width = image.Width;
                    imageDefinition.Height = image.Height;
                    imageDefinition.Transformation = ToValues(image.Transformation);
                    return imageDefinition;
                case TextModel text:
                    return new TextDefinition
                    {
                        Id = text.Id,
                        Text = text.Text,
                        FontSize = text.FontSize,
                        Width = text.Width,
                        Height = text.Height,
                        Transformation = ToValues(text.Transformation)
                    };
                default:
                    return new ModelDefinition { Id = (item as ContentModel)?.Id };
            }
        }

        private static void FromDefinition(SimpleStrokeModel stroke, StrokeDefinition definition)
        {
            stroke.Points = new ObservableCollection<SerializableStylusPoint>((definition.Points ?? new PointDefinition[0])
                .Select(p => new SerializableStylusPoint(p.X, p.Y, p.F)));
            stroke.Color = definition.Color;
            stroke.StrokeWidth = definition.Width;
            stroke.Transformation = FromValues(definition.Transformation);
        }

        private static void FromDefinition(ContentModel content, ModelDefinition definition)
        {
            if (definition is ImageDefinition image)
            {
                ((ImageModel)content).Url = image.Url;
                content.Width = image.Width;
                content.Height = image.Height;
                content.Transformation = FromValues(image.Transformation);
            }
            else if (definition is TextDefinition text && content is TextModel textModel)
            {
                textModel.Text = text.Text;
                textModel.FontSize = text.FontSize;
                content.Width = text.Width;
                content.Height = text.Height;
                content.Transformation = FromValues(text.Transformation);
            }
        }

        private static double[] ToValues(Matrix m)
        {
            return new[] { m.M11, m.M12, m.M21, m.M22, m.OffsetX, m.OffsetY };
        }

        private static Matrix FromValues(double[] v)
        {
            // Set explicitly: Mono's default(Matrix) is not identity.
            return v != null && v.Length == 6 ? new Matrix(v[0], v[1], v[2], v[3], v[4], v[5]) : Matrix.Identity;
        }

        private static bool IsRemoteUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && !uri.IsFile;
        }

        private static string ToLocalPath(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsFile ? uri.LocalPath : Path.GetFullPath(url);
        }

        #endregion Definitions
    }
}
