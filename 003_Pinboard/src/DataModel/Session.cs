/*
 * Keeps one open document, writes it to and reads it from a stream, and runs two background
 * timers. Save turns the content into document.xml with DataContractSerializer, adds paper.bin
 * from DocumentSerializationDao and the thumbnail if one is set, and hands these entries to
 * SessionArchive.Write. Load reverses this, replaces DataModelCollection and PaperDataModel, and
 * then checks the image paths of the new content. The autosave timer passes each tick to the
 * dispatcher that StartAutosave ran on, while cleanup runs on timer threads and touches only
 * files. Property setters go through Set, which raises PropertyChanged only when a value changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Timers;
using System.Windows.Threading;
using System.Xml;
using InputFramework.MultiUserControls.Utilities;
using Paper.DataAccess.DataAcessSerialization;
using Paper.DataModel;

namespace Pinboard.DataModel
{
    /// <summary>
    /// An open Pinboard document: its content (DataModelCollection), the Paper pages that came with it
    /// (PaperDataModel), its name, title, password (online documents) and read-only state. A document
    /// file is a zip (SessionArchive) with document.xml (the content), paper.bin (the Paper pages) and
    /// thumbnail.png.
    /// While autosave runs the document is written to the autosave folder every few minutes; cleanup
    /// removes autosaved documents older than a week.
    /// </summary>
    public class Session : INotifyPropertyChanged
    {
        /// <summary>
        /// Load passes DocumentEntryName to SessionArchive.Read as the entry that must exist, so
        /// changing a name makes existing files unreadable.
        /// </summary>
        public const string DocumentEntryName = "document.xml";
        public const string PaperEntryName = "paper.bin";
        public const string ThumbnailEntryName = "thumbnail.png";

        /// <summary>
        /// Timer takes milliseconds, so 3 minutes becomes an interval of 180000.
        /// </summary>
        private static readonly TimeSpan AutosaveInterval = TimeSpan.FromMinutes(3);
        private static readonly TimeSpan CleanupInterval = TimeSpan.FromHours(1);
        /// <summary>
        /// Compared with a file's last write time, so an autosave written 8 days ago is deleted on
        /// the next cleanup pass.
        /// </summary>
        private static readonly TimeSpan AutosaveMaxAge = TimeSpan.FromDays(7);

        private readonly string _autosaveDirectory;
        private readonly string _extension;
        private Timer _autosaveTimer;
        private Timer _cleanupTimer;
        /// <summary>
        /// Captured in StartAutosave so that Elapsed, which is raised on a pool thread, can run
        /// Autosave on the starting thread.
        /// </summary>
        private Dispatcher _dispatcher;

        private string _fileName;
        private string _name;
        private string _title;
        private string _password;
        private bool _isReadOnly;
        private bool _isRemote;
        private bool? _isGuestAccessAllowed;

        public Session(string autosaveDirectory, string extension, string name)
        {
            _autosaveDirectory = autosaveDirectory;
            // A leading dot is removed and null becomes empty, so ".ext" and "ext" give the same
            // autosave names and search pattern.
            _extension = (extension ?? "").TrimStart('.');
            _name = name;
            // A new document starts with the page size from the settings; Load replaces this
            // collection.
            DataModelCollection = new DataModelCollection(global::Pinboard.Properties.Settings.Default.DefaultPageWidth,
                global::Pinboard.Properties.Settings.Default.DefaultPageHeight);
            PaperDataModel = new DocumentDataModel();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DataModelCollection DataModelCollection { get; private set; }

        public DocumentDataModel PaperDataModel { get; private set; }

        public string FileName
        {
            get { return _fileName; }
            set { Set(ref _fileName, value, nameof(FileName)); }
        }

        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value, nameof(Name)); }
        }

        public string Title
        {
            get { return _title; }
            set { Set(ref _title, value, nameof(Title)); }
        }

        /// <summary>
        /// The password of an online document; null for none.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                // HasPassword is derived from Password, so it is announced as well, but only when
                // Set reports a real change.
                if (Set(ref _password, value, nameof(Password)))
                {
                    OnPropertyChanged(nameof(HasPassword));
                }
            }
        }

        /// <summary>
        /// An empty string counts as no password, the same as null.
        /// </summary>
        public bool HasPassword => !string.IsNullOrEmpty(Password);

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { Set(ref _isReadOnly, value, nameof(IsReadOnly)); }
        }

        public bool IsRemote
        {
            get { return _isRemote; }
            set { Set(ref _isRemote, value, nameof(IsRemote)); }
        }

        /// <summary>
        /// Whether guests may open the online document; null while that is being changed.
        /// </summary>
        public bool? IsGuestAccessAllowed
        {
            get { return _isGuestAccessAllowed; }
            set { Set(ref _isGuestAccessAllowed, value, nameof(IsGuestAccessAllowed)); }
        }

        /// <summary>
        /// Autosave reads this on every tick, so switching it off takes effect without stopping the
        /// timer.
        /// </summary>
        public bool IsAutosaveEnabled { get; set; }

        /// <summary>
        /// The document's picture (PNG), written with the document.
        /// </summary>
        public MemoryStream ThumbnailPNG { get; set; }

        /// <summary>
        /// The commands of an online document (set by the live session).
        /// </summary>
        public DelegateCommand SetPassword { get; set; }

        public DelegateCommand SetTitle { get; set; }

        public DelegateCommand SetAllowGuestAccess { get; set; }

        public DelegateCommand SetReadOnly { get; set; }

        /// <summary>
        /// The kinds of board models a document holds, for serializing a note by its base type.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes()
        {
            // Save and Load both use this list, so a note type that is missing from it cannot be
            // written or read when it sits under a base-typed member.
            return new[]
            {
                typeof(TextItem), typeof(InkItem), typeof(ImageItem), typeof(WebNoteItem), typeof(CreatorItem),
                typeof(ItemStack), typeof(ItemConnection), typeof(ReactionObject), typeof(PageModel),
                typeof(ItemCollection), typeof(DataModelCollection), typeof(SessionDocument), typeof(Tuple<Guid, double>)
            };
        }

        /// <summary>
        /// If Save(stream) throws, the .part file stays behind and the target is not touched; the
        /// next save recreates the .part file with FileMode.Create.
        /// </summary>
        public void Save(string fileName)
        {
            // Written next to the target first, so a failed save leaves the old file whole.
            string partFile = fileName + ".part";
            using (var stream = new FileStream(partFile, FileMode.Create))
            {
                Save(stream);
            }

            File.Copy(partFile, fileName, true);
            File.Delete(partFile);
        }

        public void Save(Stream stream)
        {
            var entries = new List<KeyValuePair<string, byte[]>>();
            var document = new SessionDocument { Name = Name, Title = Title, IsReadOnly = IsReadOnly, Content = DataModelCollection };
            var content = new MemoryStream();
            // The stream is not rewound, but ToArray copies the whole buffer whatever the position
            // is.
            new DataContractSerializer(typeof(SessionDocument), GetKnownTypes()).WriteObject(content, document);
            entries.Add(new KeyValuePair<string, byte[]>(DocumentEntryName, content.ToArray()));

            var paper = new MemoryStream();
            new DocumentSerializationDao().SaveDocument(PaperDataModel, paper);
            entries.Add(new KeyValuePair<string, byte[]>(PaperEntryName, paper.ToArray()));

            // With no thumbnail the entry is left out, and Load then keeps whatever ThumbnailPNG
            // it already had.
            if (ThumbnailPNG != null)
            {
                entries.Add(new KeyValuePair<string, byte[]>(ThumbnailEntryName, ThumbnailPNG.ToArray()));
            }

            SessionArchive.Write(stream, entries);
        }

        /// <summary>
        /// Reads a document written by Save (see SessionArchive). The warnings name what the document refers
        /// to but this computer lacks (image files). InvalidDataException when the stream holds no document.
        /// </summary>
        public void Load(Stream stream, out Queue<string> warnings)
        {
            warnings = new Queue<string>();
            // Read throws InvalidDataException when the document entry is missing, so the lookup
            // below cannot fail with KeyNotFoundException.
            Dictionary<string, byte[]> entries = SessionArchive.Read(stream, DocumentEntryName);

            SessionDocument document;
            using (var content = new MemoryStream(entries[DocumentEntryName]))
            {
                // The default quota limits string content to 8192 characters, which a large
                // document can exceed; the other quotas keep their defaults.
                var reader = XmlDictionaryReader.CreateTextReader(content, new XmlDictionaryReaderQuotas { MaxStringContentLength = int.MaxValue });
                try
                {
                    // With verifyObjectName set to true, the root element must match the
                    // SessionDocument contract, otherwise a SerializationException is thrown.
                    document = (SessionDocument)new DataContractSerializer(typeof(SessionDocument), GetKnownTypes()).ReadObject(reader, true);
                }
                catch (Exception e) when (e is SerializationException || e is XmlException)
                {
                    // Only serializer and XML errors are mapped to InvalidDataException; other
                    // exceptions reach the caller unchanged.
                    throw new InvalidDataException("The file is no Pinboard document.", e);
                }
            }

            // The fields are set directly, and DataModelCollection has no notification, so Load
            // raises no PropertyChanged and listeners must read the values again afterwards.
            _name = document.Name;
            _title = document.Title;
            _isReadOnly = document.IsReadOnly;
            DataModelCollection = document.Content;

            // Without a paper entry, PaperDataModel keeps its earlier value, for example the empty
            // one made by the constructor.
            if (entries.TryGetValue(PaperEntryName, out byte[] paper))
            {
                using (var paperStream = new MemoryStream(paper))
                {
                    PaperDataModel = new DocumentSerializationDao().LoadDocumentFromStream(paperStream);
                }
            }

            if (entries.TryGetValue(ThumbnailEntryName, out byte[] thumbnail))
            {
                ThumbnailPNG = new MemoryStream(thumbnail);
            }

            // Distinct gives one warning per path. An absolute URI is checked only if it is a file
            // URI, and any other text is checked as a path relative to the current directory.
            foreach (string image in GetImageSources().Distinct())
            {
                if (Uri.TryCreate(image, UriKind.Absolute, out Uri uri) ? uri.IsFile && !File.Exists(uri.LocalPath) : !File.Exists(image))
                {
                    warnings.Enqueue(string.Format("The image {0} was not found.", image));
                }
            }
        }

        public void StartAutosave()
        {
            // Stopping first means that a second call replaces the timer instead of leaving two
            // running.
            StopAutosave();
            // StartAutosave must run on the thread whose dispatcher should perform the saves,
            // which is normally the UI thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _autosaveTimer = new Timer(AutosaveInterval.TotalMilliseconds) { AutoReset = true };
            // BeginInvoke only queues the call; a tick that was queued before StopAutosave is
            // skipped because Autosave checks _autosaveTimer.
            _autosaveTimer.Elapsed += (s, e) => _dispatcher.BeginInvoke(new Action(Autosave));
            _autosaveTimer.Start();
        }

        public void StopAutosave()
        {
            _autosaveTimer?.Dispose();
            _autosaveTimer = null;
        }

        public void StartCleanup()
        {
            StopCleanup();
            _cleanupTimer = new Timer(CleanupInterval.TotalMilliseconds) { AutoReset = true };
            // This runs on a timer thread rather than the dispatcher, so CleanupAutosaves reads
            // only fields that the constructor set.
            _cleanupTimer.Elapsed += (s, e) => CleanupAutosaves();
            _cleanupTimer.Start();
            // Gives an immediate first pass, since the timer first fires only after an hour.
            System.Threading.Tasks.Task.Run(() => CleanupAutosaves());
        }

        public void StopCleanup()
        {
            _cleanupTimer?.Dispose();
            _cleanupTimer = null;
        }

        /// <summary>
        /// The file this document is autosaved to.
        /// </summary>
        private string AutosaveFileName => Path.Combine(_autosaveDirectory, (Name ?? "Autosave") + "_autosave." + _extension);

        private void Autosave()
        {
            // A remote document is never autosaved, and a disabled or stopped autosave returns
            // without writing anything.
            if (!IsAutosaveEnabled || IsRemote || _autosaveTimer == null)
            {
                return;
            }

            try
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(_autosaveDirectory);
                // With Name "Plan" and extension "ext" the target is "Plan_autosave.ext" in the
                // autosave folder, and a null name gives "Autosave_autosave.ext".
                Save(AutosaveFileName);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                System.Diagnostics.Trace.TraceWarning("Session: autosave failed: " + e.Message);
            }
        }

        private void CleanupAutosaves()
        {
            try
            {
                if (!Directory.Exists(_autosaveDirectory))
                {
                    return;
                }

                foreach (string file in Directory.GetFiles(_autosaveDirectory, "*_autosave." + _extension))
                {
                    // Both times are local, so the age is the real time since the last autosave
                    // wrote the file.
                    if (DateTime.Now - File.GetLastWriteTime(file) > AutosaveMaxAge)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                System.Diagnostics.Trace.TraceWarning("Session: autosave cleanup failed: " + e.Message);
            }
        }

        private IEnumerable<string> GetImageSources()
        {
            // Gathers the items of every model plus the background items.
            IEnumerable<ContentItem> items = DataModelCollection.Models.SelectMany(m => m.Items).Concat(DataModelCollection.Background);
            // Only the direct members of those stacks are added, and ToList takes them from the
            // sequence before items is reassigned.
            items = items.Concat(items.OfType<ItemStack>().SelectMany(s => s.Stack).ToList());
            if (DataModelCollection.TiledBackground != null)
            {
                items = items.Concat(new[] { DataModelCollection.TiledBackground });
            }
            // Pack, web (http and https) and data sources are left out, so only local paths are
            // checked against the disk.
            return items.Select(i => i.ImageSource).Where(s => !string.IsNullOrEmpty(s) && !s.StartsWith("pack:") && !s.StartsWith("http") && !s.StartsWith("data:"));
        }

        private bool Set<T>(ref T field, T value, string propertyName)
        {
            // Strings and nullable bools compare by value here, so setting the same text again
            // raises no event.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// What document.xml holds.
        /// </summary>
        [DataContract]
        internal class SessionDocument
        {
            /// <summary>
            /// A data member is named after its property, so renaming one changes the XML, and
            /// older files then read that member as its default.
            /// </summary>
            [DataMember]
            public string Name { get; set; }

            [DataMember]
            public string Title { get; set; }

            [DataMember]
            public bool IsReadOnly { get; set; }

            [DataMember]
            public DataModelCollection Content { get; set; }
        }
    }
}
