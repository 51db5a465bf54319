using System;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.Utilities;

namespace InputFramework.MultiUserControls.ViewModel
{
    /// <summary>
    /// The document an app has open: its file name (a local path or a document URL), the names
    /// shown for it, its modified and read-only state and its thumbnail. A new document has no
    /// file name and is shown under the default name.
    /// </summary>
    public abstract class SessionViewModelBase : BindableObject
    {
        private string _fileName;
        private bool _hasBeenModified;
        private bool _isReadOnly;
        private BitmapSource _thumbnail;

        protected SessionViewModelBase(string defaultDirectory, string defaultName, string defaultExtension)
        {
            DefaultDirectory = defaultDirectory;
            DefaultName = defaultName;
            DefaultExtension = defaultExtension;
        }

        /// <summary>
        /// Raised when IsReadOnly changes (RaiseIsReadOnlyChanged).
        /// </summary>
        public event EventHandler IsReadOnlyChanged;

        public string DefaultDirectory { get; protected set; }

        public string DefaultName { get; protected set; }

        public string DefaultExtension { get; protected set; }

        /// <summary>
        /// The local path or URL the document was loaded from or saved to; null for a new one.
        /// </summary>
        public virtual string FileName
        {
            get { return _fileName; }
            protected set
            {
                _fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        public virtual bool HasBeenModified
        {
            get { return _hasBeenModified; }
            set
            {
                if (_hasBeenModified != value)
                {
                    _hasBeenModified = value;
                    OnPropertyChanged(nameof(HasBeenModified));
                }
            }
        }

        public virtual bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    OnPropertyChanged(nameof(IsReadOnly));
                    RaiseIsReadOnlyChanged();
                }
            }
        }

        /// <summary>
        /// Whether the document lives on a server rather than in a local file.
        /// </summary>
        public virtual bool IsRemote => false;

        /// <summary>
        /// The title the document carries itself; by default the name it is shown under.
        /// </summary>
        public virtual string DocumentTitle => SessionDisplayName;

        /// <summary>
        /// True once the document has a file name.
        /// </summary>
        public bool HasName => !string.IsNullOrEmpty(FileName);

        /// <summary>
        /// The name the document is stored under: its file name without folder and extension, or
        /// the default name for a new document.
        /// </summary>
        public string SessionStorageName => HasName ? Path.GetFileNameWithoutExtension(FileName) : DefaultName;

        /// <summary>
        /// The name shown for the document: a remote document's title where it has one, else the
        /// storage name.
        /// </summary>
        public string SessionDisplayName
        {
            get
            {
                if (IsRemote)
                {
                    string title = DocumentTitle;
                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        return title;
                    }
                }
                return SessionStorageName;
            }
        }

        public BitmapSource Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                _thumbnail = value;
                OnPropertyChanged(nameof(Thumbnail));
            }
        }

        /// <summary>
        /// Tells bindings that every property may have changed.
        /// </summary>
        public virtual void RaiseAllPropertiesChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Tells bindings that the properties that follow from the file name have changed.
        /// </summary>
        protected void UpdateFileProperties()
        {
            OnPropertyChanged(nameof(FileName));
            OnPropertyChanged(nameof(HasName));
            OnPropertyChanged(nameof(SessionStorageName));
            OnPropertyChanged(nameof(SessionDisplayName));
            OnPropertyChanged(nameof(DocumentTitle));
        }

        protected void RaiseIsReadOnlyChanged()
        {
            IsReadOnlyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Loads the local file: its stream goes to the document's public Load(Stream), then the
        /// file becomes the document's file name, its folder the current folder and the file the
        /// first of the recent files.
        /// </summary>
        protected void DoLoad(string filename)
        {
            MethodInfo loadFromStream = GetType().GetMethod("Load", BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(Stream) }, null);
            if (loadFromStream == null)
            {
                throw new NotSupportedException(GetType().Name + " has no Load(Stream) to read " + filename);
            }

            using (FileStream stream = File.OpenRead(filename))
            {
                try
                {
                    loadFromStream.Invoke(this, new object[] { stream });
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }

            FileName = filename;
            UpdateFileProperties();

            FavoriteFolders.Instance.TrySetCurrentFolderFromPathToFile(filename);
            FavoriteFiles.Instance.AddRecentFile(filename);
        }
    }
}
