/*
 * Holds the application-wide state of the whiteboard: the current Session, a paper document view
 * model bound to the session's paper data, and one ViewModel rebuilt over the session's item
 * collections. Assigning Session stops the old session's autosave, starts the new one's and
 * rebuilds PageManagerViewModel, AllExistingViewModels and ActiveViewModel, whose change events
 * push the new values to registered views. Reset, Load and Save replace or write the session, swap
 * the paper model and reconnect ink items to paper page strokes. A FileName with the "flow" URI
 * scheme makes the document remote, which turns off modification tracking and autosave and takes a
 * machine-wide lock that decides whether pen writing may start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

using Paper.ViewModel;

using Pinboard.DataModel;
using Pinboard.Properties;
using Pinboard.View;

using Authentication;

using CredentialStorage;

using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.UXControls;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.ViewModel;

using Microsoft.Win32;

using PersistenceBase;
using PersistenceBase.Cache;

using Pinboard.Export;

using RemoteCollaboration;
using RemoteCollaboration.View;
using RemoteCollaboration.ViewModel;

using TaskExtensions = InputFramework.MultiUserControls.Utilities.TaskExtensions;
using PixelLab.Common;
using PaperRemote.View.PenStatus;
using System.Collections.ObjectModel;

namespace Pinboard
{
    /// <summary>
    /// Manages main viewmodels like active or all existing
    /// </summary>
    public class ViewModelManager : SessionViewModelBase, IViewModelManager
    {
        /// <summary>
        /// Exact runtime types accepted by IsValidItem; filled once in the constructor with
        /// InkItem, TextItem and CreatorItem.
        /// </summary>
        private readonly List<Type> SUPPORTED_DATA_TYPES = new List<Type>();

        #region Fields

        /// <summary>
        /// Backing field of Session; only the Session setter assigns it, so subscribing and
        /// unsubscribing OnSessionPropertyChanged and starting and stopping autosave stay paired.
        /// </summary>
        private DataModel.Session _session;

        /// <summary>
        /// The view model whose item collection is watched by OnDataItemsChanged; the
        /// ActiveViewModel setter moves that subscription when the value changes.
        /// </summary>
        private IViewModel _activeViewModel;
        private List<IViewModel> _allExistingViewModels = new List<IViewModel>();

        /// <summary>
        /// Views that receive ActiveViewModel on registration and again on every
        /// ActiveViewModelChanged.
        /// </summary>
        private List<IActiveViewModel> _registeredOnActiveView;
        /// <summary>
        /// Views that receive AllExistingViewModels on registration and again on every
        /// ViewModelChanged.
        /// </summary>
        private List<IViewModelList> _registeredOnAllViews;

        private string _backgroundPath;
        private string _autosavePath;

        /// <summary>
        /// Warnings reported by the last Load(Stream); Reset sets it back to null, so readers must
        /// handle a null queue.
        /// </summary>
        private Queue<string> _warningMessages;

        /// <summary>
        /// Starts true so that a local or new document allows pen writing until
        /// UpdateCanPenWriterStart fails to take the remote-document lock.
        /// </summary>
        private bool _canPenWriterStart = true;
        private RemoteQueueStatusViewModel _remoteStatus;
        private DocumentViewModel _paperDocumentViewModel;
        /// <summary>
        /// One collection instance that is cleared and refilled on Reset and Load, never replaced
        /// there, so bindings to DroppedPages keep seeing the list the session's paper model uses.
        /// </summary>
        private ObservableCollection<Guid> _droppedPages;
        
        #endregion



        #region Eventhandling

        /// <summary>
        /// Raised by the ActiveViewModel setter; the constructor subscribes
        /// OnActiveViewModelChanged to forward the value to registered views.
        /// </summary>
        public delegate void ActiveViewModelChangedEvent(object sender, EventArgs e);

        public event ActiveViewModelChangedEvent ActiveViewModelChanged;

        /// <summary>
        /// Raised by the AllExistingViewModels setter; the constructor subscribes
        /// OnViewModelChanged to forward the list to registered views.
        /// </summary>
        public delegate void ViewModelChangedEvent(object sender, EventArgs e);

        public event ViewModelChangedEvent ViewModelChanged;
        #endregion Eventhandling

        #region Commands
        /// <summary>
        /// Every command below is built on the shared NotifyCommands notifier, so one notifier
        /// instance serves all of them.
        /// </summary>
        public DelegateCommand New { get; }

        public DelegateCommand NewWithBackground { get; }

        public DelegateCommand Open { get; }

        public DelegateCommand QuickOpen { get; }

        public DelegateCommand QuickSave { get; }

        public DelegateCommand SaveAs { get; }

        public DelegateCommand SaveCopy { get; }

        public DelegateCommand SaveCopyDialog { get; }

        public DelegateCommand Export { get; }

        public DelegateCommand QuickExport { get; }

        public DelegateCommand Import { get; }

        public DelegateCommand Print { get; }

        public DelegateCommand Navigate { get; }

        public DelegateCommand ChangeCanvasBackground { get; }

        public DelegateCommand AppMenuUndo { get; }

        public DelegateCommand CloseApplication { get; }

        public DelegateCommand PinFolder { get; }

        public DelegateCommand SwitchInteractionMode { get; }

        public DelegateCommand SwitchFollowMeMode { get; }

        public DelegateCommand ShareSession { get; }

        public DelegateCommand StartProcess { get; }

        /// <summary>
        /// Unlike the other commands this one has a private setter, but only the constructor
        /// assigns it.
        /// </summary>
        public DelegateCommand UpdateSoftware { get; private set; }
        public DelegateCommand SetDocumentPassword { get; }

        #endregion

        #region singleton

        /// <summary>
        /// Instance property for single instance.
        /// </summary>
        public static ViewModelManager Instance { get; private set; }

        #endregion singleton

        #region constructor

        /// <summary>
        /// private constructor for singleton only
        /// </summary>
        private ViewModelManager(string defaultDirectory, string autosaveDirectory, string defaultSessionName, string defaultExtension) 
            : base(defaultDirectory, defaultSessionName, defaultExtension)
        {
            // NotifyCommands is an auto-property initializer, so it already holds its notifier
            // when these commands are created.
            New = new DelegateCommand(NotifyCommands);
            NewWithBackground = new DelegateCommand(NotifyCommands);
            Open = new DelegateCommand(NotifyCommands);
            QuickOpen = new DelegateCommand(NotifyCommands);
            QuickSave = new DelegateCommand(NotifyCommands);
            SaveAs = new DelegateCommand(NotifyCommands);
            SaveCopy = new DelegateCommand(NotifyCommands);
            SaveCopyDialog = new DelegateCommand(NotifyCommands);
            Export = new DelegateCommand(NotifyCommands);
            QuickExport = new DelegateCommand(NotifyCommands);
            Import = new DelegateCommand(NotifyCommands);
            Print = new DelegateCommand(NotifyCommands);
            Navigate = new DelegateCommand(NotifyCommands);
            ChangeCanvasBackground = new DelegateCommand(NotifyCommands);
            AppMenuUndo = new DelegateCommand(NotifyCommands);
            CloseApplication = new DelegateCommand(NotifyCommands);
            PinFolder = new DelegateCommand(NotifyCommands);
            SwitchInteractionMode = new DelegateCommand(NotifyCommands);
            SwitchFollowMeMode = new DelegateCommand(NotifyCommands);
            ShareSession = new DelegateCommand(NotifyCommands);
            StartProcess = new DelegateCommand(NotifyCommands);
            UpdateSoftware = new DelegateCommand(NotifyCommands);
            SetDocumentPassword = new DelegateCommand(NotifyCommands);

            // IsValidItem compares exact types, so subclasses of these three are not accepted
            // unless added here.
            SUPPORTED_DATA_TYPES.Add(typeof(InkItem));
            SUPPORTED_DATA_TYPES.Add(typeof(TextItem));
            SUPPORTED_DATA_TYPES.Add(typeof(CreatorItem));

            SemanticTypes.Initialize();
            _autosavePath = autosaveDirectory;
            // Assigning Session runs its setter, which starts autosave and cleanup and builds the
            // page manager and view models; at this point the view registration lists and the
            // ActiveViewModelChanged handler are not set up yet, so that first change reaches no
            // registered view.
            Session = new DataModel.Session(_autosavePath, defaultExtension, defaultSessionName);

            // The paper view model is created with the document defaults, then bound to the paper
            // data of the session created just above so both describe the same document.
            PaperDocumentViewModel = new DocumentViewModel(defaultDirectory, defaultSessionName, defaultExtension);
            PaperDocumentViewModel.ChangeModel(Session.PaperDataModel);
            DroppedPages = new ObservableCollection<Guid>();
            // The session's paper model and this manager share one DroppedPages collection, so
            // live ink items added in OnDataItemsChanged appear in both.
            Session.PaperDataModel.DroppedPages = DroppedPages;

            // Keeps autosave in step with read-only mode: whenever IsReadOnly changes, autosave of
            // the current session is enabled only when the document is writable.
            IsReadOnlyChanged += (_, __) =>
            {
                var session = Session;
                if (session != null)
                {
                    session.IsAutosaveEnabled = !IsReadOnly;
                }
            };

            // Any change to the paper pages marks the document modified through
            // OnPaperPagesChanged; Reset and Load move this subscription to the new page
            // collection.
            PaperDocumentViewModel.Model.Pages.CollectionChanged += OnPaperPagesChanged;

            // Instance is set here as well as in Initialize, so it already refers to this object
            // while the rest of the constructor runs.
            ViewModelManager.Instance = this;
            this._registeredOnActiveView = new List<IActiveViewModel>();
            this._registeredOnAllViews = new List<IViewModelList>();

            this.ActiveViewModelChanged += OnActiveViewModelChanged;
            this.ViewModelChanged += OnViewModelChanged;

            // Cleared last so that setup work above, such as the session assignment, does not
            // leave a new document flagged as modified.
            HasBeenModified = false;
        }

        /// <summary>
        /// Panel to use the ViewModelManager -> this can be used as soon as the Manager has been initialized
        /// </summary>
        /// <returns></returns>
        public static ViewModelManager Initialize(string defaultDirectory, string autosaveDirectory, string defaultSessionName, string defaultExtension)
        {
            // Returns the existing manager when there is one; the arguments are then ignored, so
            // only the first call decides the directories, session name and extension.
            var instance = ViewModelManager.Instance;
            if (instance == null)
            {
                instance = new ViewModelManager(defaultDirectory, autosaveDirectory, defaultSessionName, defaultExtension);
                ViewModelManager.Instance = instance;
            }

            return instance;
        }

        #endregion
        public DelegateCommandChangedNotifyer NotifyCommands { get; } = new DelegateCommandChangedNotifyer();

        public override string FileName
        {
            get
            {
                return base.FileName;
            }

            protected set
            {
                // IsRemote is computed from FileName, so its old value has to be read before the
                // base setter changes the name.
                bool wasRemote = IsRemote;
                base.FileName = value;
                Session.FileName = value;
                // The session receives the same name and remote flag so that its own save and
                // title logic agrees with the manager.
                Session.IsRemote = IsRemote;

                // Releases any lock held for the previous document and, for a remote name, tries
                // to take one for the new name.
                UpdateCanPenWriterStart(IsRemote, value);

                // IsRemote has no setter of its own, so change notification is raised here, and
                // only when the name moved between local and remote.
                if (IsRemote != wasRemote)
                {
                    OnPropertyChanged("IsRemote");
                }

                // A remote document is not autosaved locally; switching back to a local name does
                // not restart autosave here, which happens when a new Session is assigned.
                if (IsRemote)
                {
                    Session.StopAutosave();
                    Session.StopCleanup();
                    Trace.WriteLine("STOP");
                }
            }
        }

        /// <summary>
        /// Decides CanPenWriterStart. Local documents and a null name always allow pen writing; for
        /// a remote name a machine-wide lock named after the lowercased file name is taken, and if
        /// that throws TimeoutException pen writing is disabled for this process.
        /// </summary>
        private void UpdateCanPenWriterStart(bool isRemote, string filename = null)
        {
            // The previous lock is released first, so reopening or leaving a remote document does
            // not keep holding the old name.
            _penWriterMutex?.Dispose();
            _penWriterMutex = null;

            if (isRemote && filename != null)
            {
                const string mutexPrefix = "Global\\";
                string mutexSuffix = filename.ToLowerInvariant();
                // The prefix is 7 characters long, so the suffix may keep at most 252; for example
                // a 300-character name keeps only its last 252 characters.
                int lengthToTrim = 259 - mutexPrefix.Length;    // as we use SessionId 0 to lock the pens
                if (mutexSuffix.Length > lengthToTrim)
                {
                    // trim right side of the string if really too long
                    // for now the most unique part of the string is the right side
                    mutexSuffix = mutexSuffix.Substring(mutexSuffix.Length - lengthToTrim, lengthToTrim);
                }

                try
                {
                    // The lock stays stored in _penWriterMutex until the next call to this method
                    // disposes it.
                    _penWriterMutex = new SingleGlobalInstance(0, mutexSuffix);
                    CanPenWriterStart = true;
                }
                catch (TimeoutException)
                {
                    Trace.TraceInformation($"ViewModelManager::{nameof(this.UpdateCanPenWriterStart)}: Remote document is already open on this computer.");
                    CanPenWriterStart = false;
                }
            }
            else
            {
                CanPenWriterStart = true;
            }
        }

        public bool CanPenWriterStart
        {
            get
            {
                return _canPenWriterStart;
            }

            set
            {
                // Notification is raised only on a real change, so repeated updates with the same
                // result do not refresh bindings.
                if (_canPenWriterStart != value)
                {
                    _canPenWriterStart = value;
                    OnPropertyChanged("CanPenWriterStart");
                }
            }
        }

        /// <inheritdoc />
        public override bool HasBeenModified
        {
            // A remote document always reports itself unmodified, and writes to the flag are
            // dropped, so remote sessions never prompt for saving.
            get { return !IsRemote && base.HasBeenModified; }

            set
            {
                if (IsRemote)
                { return; }

                base.HasBeenModified = value;
            }
        }

        public Session Session
        {
            get
            {
                return _session;
            }

            private set
            {
                // Kept so that SessionModelChanged can report both the replaced and the new
                // session.
                var oldSession = _session;
                if (_session != null)
                {
                    // The old session is unhooked and its background saving stopped before the
                    // field changes, so it can no longer raise changes into this manager or keep
                    // writing autosave data.
                    _session.PropertyChanged -= OnSessionPropertyChanged;
                    _session.StopAutosave();
                    _session.StopCleanup();
                    Trace.WriteLine("STOP");
                }

                _session = value;

                if (_session != null)
                {
                    _session.PropertyChanged += OnSessionPropertyChanged;
                    // IsReadOnly reads from Session, which at this point already returns the new
                    // session, so autosave follows the new session's own read-only state.
                    _session.IsAutosaveEnabled = !IsReadOnly;
                    _session.StartAutosave();
                    _session.StartCleanup();
                    Trace.WriteLine("START");
                }

                // Rebuilds PageManagerViewModel, AllExistingViewModels and ActiveViewModel over
                // the new session's data model collection, and shows or hides its background.
                RefreshAfterDataModelChange();

                if (SessionModelChanged != null)
                    SessionModelChanged(this, new GenericChangedEventArgs<Session>(oldSession, _session));

                OnPropertyChanged("Session");
            }
        }

        public event EventHandler<GenericChangedEventArgs<Session>> SessionModelChanged;

        private bool _isDocumentPasswordRequired;
        private SingleGlobalInstance _penWriterMutex;

        /// <summary>
        /// Raises change notification on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsDocumentPasswordRequired
        {
            get { return _isDocumentPasswordRequired; }
            set
            {
                _isDocumentPasswordRequired = value;
                OnPropertyChanged(nameof(IsDocumentPasswordRequired));
            }
        }


        /// <summary>
        /// Exposes the process-wide RemoteQueueFactory singleton for binding; it does not depend on
        /// the current session.
        /// </summary>
        public RemoteQueueFactory RemoteCollaboration
        {
            get
            {
                return Singleton<RemoteQueueFactory>.Instance;
            }
        }

        public RemoteQueueStatusViewModel RemoteStatus
        {
            get
            {
                return _remoteStatus;
            }

            set
            {
                if (_remoteStatus != value)
                {
                    _remoteStatus = value;
                    OnPropertyChanged("RemoteStatus");
                }
            }
        }


        /// <summary>
        /// Null when there is no session; members that dereference it without a null check require
        /// a session.
        /// </summary>
        private DataModelCollection DataModelCollection
        {
            get
            {
                return Session?.DataModelCollection;
            }
        }

        public PageManagerViewModel PageManagerViewModel { get; private set; }


        /// <summary>
        /// The item collection that ActiveViewModel works on; the ActiveViewModel setter keeps it
        /// equal to the active view model's DataModel.
        /// </summary>
        public ItemCollection ActiveDataModel
        {
            get { return DataModelCollection.ActiveModel; }
        }

        public IViewModel ActiveViewModel
        {
            get
            {
                return this._activeViewModel;
            }

            set
            {
                // The items handler is removed from the previous view model's collection so edits
                // there no longer refresh this manager's properties.
                if (this._activeViewModel != null)
                {
                    _activeViewModel.DataModel.Items.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnDataItemsChanged);
                }

                _activeViewModel = value;

                // Keeps the data model collection's active model equal to the view model's own
                // data, so ActiveDataModel and the counting properties read the same items the
                // view shows.
                DataModelCollection.ActiveModel = _activeViewModel.DataModel;

                // The event is raised before the new collection is hooked, so registered views get
                // the new view model first.
                this.RaiseActiveViewModelChangedEvent();
                OnPropertyChanged("ActiveViewModel");

                if (_activeViewModel != null)
                {
                    _activeViewModel.DataModel.Items.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnDataItemsChanged);
                }
            }
        }

        public List<IViewModel> AllExistingViewModels
        {
            get { return this._allExistingViewModels; }
            // Replacing the list raises ViewModelChanged, which hands the new list to every
            // registered IViewModelList.
            set
            {
                _allExistingViewModels = value;
                this.RaiseViewModelChangedEvent();
                OnPropertyChanged("AllExistingViewModels");
            }
        }

        /// <summary>
        /// True when the data model collection has a tiled background; false when there is none or
        /// when there is no session.
        /// </summary>
        public bool HasBackgroundImage
        {
            get
            {
                return DataModelCollection?.TiledBackground != null;
            }
        }

        public string BackgroundPath
        {
            get { return this._backgroundPath; }
            set
            {
                this._backgroundPath = value;
                OnPropertyChanged("BackgroundPath");
            }
        }

        public DataModelCollection DataModel
        {
            get { return DataModelCollection; }
        }

        /// <summary>
        /// Counts items of the active model plus any background items, counting a stack by its
        /// members instead of as one item. For example, two plain items and one stack of four give
        /// 2 + 4 = 6.
        /// </summary>
        public int ItemCount
        {
            get
            {
                int itemCount = 0;
                IEnumerable<ContentItem> items;

                if (this.DataModel?.Background != null)
                {
                    items = ActiveDataModel.Items.Concat(this.DataModel.Background);
                }
                else
                {
                    items = ActiveDataModel.Items;
                }

                foreach (ContentItem item in items)
                {
                    var stack = item as ItemStack;
                    if (stack != null)
                    {
                        itemCount += stack.Stack.Count;
                    }
                    else
                    {
                        itemCount++;
                    }
                }
                return itemCount;
            }
        }

        /// <summary>
        /// Counts every item that is neither an ink item nor a stack, plus such items held directly
        /// inside stacks. For example, a text item, an ink item and a stack with one image and one
        /// ink item give 1 + 1 = 2.
        /// </summary>
        public int MediaItemCount
        {
            get
            {
                int mediaItemCount = 0;

                foreach (ContentItem item in ActiveDataModel.Items.Concat(this.DataModel.Background))
                {
                    if (!(item is InkItem) && !(item is ItemStack))
                    {
                        mediaItemCount++;
                    }

                    ItemStack stack = item as ItemStack;
                    if (stack != null)
                    {
                        mediaItemCount += stack.Stack.Count(stackItem => !(stackItem is InkItem) && !(stackItem is ItemStack));
                    }
                }

                return mediaItemCount;
            }
        }

        /// <summary>
        /// Counts distinct pages that contain the centre of at least one item. An item at (100, 50)
        /// of size 200 by 100 is looked up at its centre (200, 100); items whose centres fall on
        /// the same page coordinates count once.
        /// </summary>
        public int PageCount
        {
            get
            {
                List<Tuple<int, int>> coordinatesList = new List<Tuple<int, int>>();

                foreach (ContentItem item in ActiveDataModel.Items)
                {
                    Tuple<int, int> tempCoordinates = ActiveViewModel.PageManagerVM.GetPageCoordinatesAt(new System.Windows.Point(item.Position.X + item.Width / 2, item.Position.Y + item.Height / 2));
                    if (!coordinatesList.Contains(tempCoordinates))
                    {
                        coordinatesList.Add(tempCoordinates);
                    }
                }
                return coordinatesList.Count;
            }
        }

        public int Users
        {
            get
            {
                return ActiveViewModel.Users;
            }
        }

        public override bool IsRemote
        {
            get
            {
                return CheckIsRemote(FileName);
            }
        }

        /// <summary>
        /// Remote means the name parses as an absolute URI with the "flow" scheme; null, relative
        /// paths and local file paths are not remote.
        /// </summary>
        private static bool CheckIsRemote(string filename)
        {
            Uri fileUri;
            return Uri.TryCreate(filename, UriKind.Absolute, out fileUri) && fileUri.Scheme == "flow";
        }

        public Queue<string> WarningMessages
        {
            get
            {
                return this._warningMessages;
            }
        }

        /// <summary>
        /// False when there is no session.
        /// </summary>
        public bool HasPassword => Session?.HasPassword ?? false;

        /// <summary>
        /// Read-only state lives on the session; without a session the document reads as writable
        /// and assignments are dropped.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return Session?.IsReadOnly ?? false;
            }

            set
            {
                if (Session != null)
                    Session.IsReadOnly = value;
            }
        }

        /// <summary>
        /// Prefers the session's Title, falls back to its Name, and is null without a session.
        /// </summary>
        public override string DocumentTitle => Session?.Title ?? Session?.Name;


        public DocumentViewModel PaperDocumentViewModel
        {
            get
            {
                return _paperDocumentViewModel;
            }
            // Each assigned paper view model takes over the current read-only state and has the
            // autosave of its model switched off.
            set
            {
                _paperDocumentViewModel = value;
                _paperDocumentViewModel.IsReadOnly = IsReadOnly;
                _paperDocumentViewModel.Model.IsAutosaveEnabled = false;
                OnPropertyChanged(nameof(PaperDocumentViewModel));
            }
        }

        public ObservableCollection<Guid>  DroppedPages
        {
            get { return _droppedPages; }
            set
            {
                _droppedPages = value;
                OnPropertyChanged(nameof(DroppedPages));
            }
        }
        /// <summary>
        /// Resets the view model to new document state
        /// </summary>
        public void Reset()
        {
            // Warnings from a previous load are dropped so they are not shown again for the new
            // document.
            _warningMessages = null;

            HideBackgroundImage();
            ItemCollection.ResetCounters();

            // Assigning the new session stops the old one's autosave and rebuilds the view models
            // before the flags below are set.
            Session = new DataModel.Session(_autosavePath, DefaultExtension, DefaultName);
            // A new document is read-only whenever the user licence is not valid.
            IsReadOnly = !Singleton<UserAuthentication>.Instance.IsLicenseValid;
            // A null name is not remote, so the FileName setter releases any pen-writer lock and
            // allows pen writing again.
            FileName = null;
            HasBeenModified = false;
            Thumbnail = null;

            UpdateFileProperties();
            
            RaiseAllPropertiesChanged();

            // The pages handler is detached while the paper model is replaced, so the replacement
            // itself does not mark the document modified, and then attached to the new model's
            // pages.
            PaperDocumentViewModel.Model.Pages.CollectionChanged -= OnPaperPagesChanged;
            PaperDocumentViewModel.New();
            PaperDocumentViewModel.ChangeModel(Session.PaperDataModel);
            PaperDocumentViewModel.Model.Pages.CollectionChanged += OnPaperPagesChanged;
            // Cleared and refilled rather than replaced, so the shared collection instance stays
            // the one bound to the UI and is then handed to the new session's paper model.
            DroppedPages.Clear();
            DroppedPages.AddRange(PaperDocumentViewModel.Model.DroppedPages);
            Session.PaperDataModel.DroppedPages = DroppedPages;
        }

        /// <summary>
        /// Function to enable printview and update layout for correct print/export
        /// </summary>
        public void EnablePrintView()
        {
            // Used around rendering in UpdateThumbnail; UpdateLayout applies the print mode before
            // anything reads the visual.
            MainView.Instance.PrintMode = true;
            MainView.Instance.UpdateLayout();
        }

        /// <summary>
        /// Function to disable printview and update layout to typical
        /// </summary>
        public void DisablePrintView()
        {
            MainView.Instance.PrintMode = false;
            MainView.Instance.UpdateLayout();
        }

        /// <summary>
        /// Method to update the background of the current page in the working area to the selected picture
        /// </summary>
        /// <param name="pathToImageFile">defines the path to the picture which should be used as background</param>      
        public void SetBackgroundImage(string pathToImageFile)
        {
            // Every failure, including a missing or undecodable image, is only traced; the
            // previous background stays in place if the exception is thrown before the assignment
            // below.
            try
            {
                // A local file is copied into the resource directory under a new GUID name, so the
                // background no longer depends on the user's original file; a path that is not an
                // existing file is used as given.
                if (File.Exists(pathToImageFile))
                {
                    string internalImagePath = MainWindow.Instance.GlobalSettings.ResourceDirectory + "\\" +
                        Guid.NewGuid() + "." + Path.GetExtension(pathToImageFile);
                    File.Copy(pathToImageFile, internalImagePath, true);
                    pathToImageFile = internalImagePath;
                }
                var size = FitBackgroundImageIntoPages(pathToImageFile);
                // The stored item gets the size computed from the page grid, not the image's own
                // pixel size.
                DataModelCollection.TiledBackground = new InkItem(pathToImageFile, DataModelCollection.TiledBackgroundItemGuid){
                                    Source = pathToImageFile,
                                    Width = size.Width,
                                    Height = size.Height
                                };

                // Display runs without being awaited; ShowBackgroundImageAsync catches and traces
                // its own errors.
                ShowBackgroundImageAsync().Forget();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Setting Background failed: " + e);
            }
        }

        /// <summary>
        /// Scales the image to the page height and snaps the width to the nearest whole multiple,
        /// or whole fraction, of the page width. With pages of 800 by 1000, a 2000 by 1000 image
        /// keeps width 2000 and snaps to 2 pages, giving 1600 by 1000; a 500 by 1000 image gives
        /// divider 2 and a size of 400 by 1000.
        /// </summary>
        private Size FitBackgroundImageIntoPages(string file)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));

            if (this.PageManagerViewModel == null)
                throw new InvalidOperationException("PageManagerViewModel is null");

            if (this.PageManagerViewModel.PageWidth < 0)
                throw new InvalidOperationException("PageWidth cannot be 0 or negative");

            if (this.PageManagerViewModel.PageHeight < 0)
                throw new InvalidOperationException("PageHeight cannot be 0 or negative");

            // OnDemand caching means only the header and the first frame's size are needed here;
            // the pixels are not loaded for this calculation.
            var decoder = BitmapDecoder.Create(new Uri(file), BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnDemand);
            if (decoder == null || decoder.Frames.Count < 1)
                throw new ArgumentException("Cannot parse background file " + file, nameof(file));

            var orginalSize = new Size(decoder.Frames[0].Width, decoder.Frames[0].Height);
            if (!DoubleUtil.IsValidNumberAndNotZero(orginalSize.Width) || !DoubleUtil.IsValidNumberAndNotZero(orginalSize.Width))
                throw new ArgumentException("Given image file " + file + " has a zero or invalid width or height");

            //Height of an image should be independ from page height
            double scaleFactor = PageManagerViewModel.PageHeight / orginalSize.Height;
            double newWidth = orginalSize.Width * scaleFactor;

            double newPageHeight = PageManagerViewModel.PageHeight;
            double newPageWidth =  PageManagerViewModel.PageWidth;

            // The loop stops at the first multiple of the page width that is within half a page
            // width of the scaled width.
            if (newWidth > PageManagerViewModel.PageWidth)
            {
                int multiplicator;
                for (multiplicator = 1; Math.Abs(multiplicator*PageManagerViewModel.PageWidth  - newWidth) > PageManagerViewModel.PageWidth/2; multiplicator++) ;
                newPageWidth = multiplicator * PageManagerViewModel.PageWidth;
            }
            else
            {
                int divider;
                // The loop stops at the first divider for which that many image widths lie within
                // half an image width of the page width.
                for (divider = 1; Math.Abs(divider * newWidth  - PageManagerViewModel.PageWidth) > newWidth/2; divider++);
                newPageWidth = PageManagerViewModel.PageWidth/divider;
            }

            return new Size(newPageWidth, newPageHeight);
        }

        /// <summary>
        /// Method to remove the background of the calling page
        /// </summary>      
        public void RemoveBackgroundImage()
        {
            try
            {
                // The view is cleared before the model, and any exception is only traced.
                HideBackgroundImage();

                DataModelCollection.TiledBackground = null;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Removing Background image failed: " + e);
            }
        }

        /// <summary>
        /// parameterless method to start background animation of the current page which is showing the chosen image streched in the background
        /// </summary>
        public async Task ShowBackgroundImageAsync()
        {
            try
            {
                if (DataModelCollection.TiledBackground != null)
                {
                    BackgroundPath = DataModelCollection.TiledBackground.Source;

                    // A clone is handed to the view so that replacing its image source with the
                    // cached file path does not change the Source stored in the document.
                    var clone = (InkItem)DataModelCollection.TiledBackground.Clone();
                    clone.ImageSource = (await CachedFile.CreateAsync(clone.ImageSource)).CachedFilePath;
                    MainView.Instance.uxWallView.BackgroundSource = clone;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception while showing backround image: " + e);
            }
        }

        /// <summary>
        /// method to hide the current page background
        /// </summary>
        public void HideBackgroundImage()
        {
            // The path is cleared even when the main view does not exist yet, which happens during
            // construction and early resets.
            this.BackgroundPath = null;
            if (MainView.Instance == null || MainView.Instance.uxWallView == null)
            {
                return;
            }

            MainView.Instance.uxWallView.BackgroundSource = null;
        }
        /// <summary>
        /// method to check whether the enigmatic type is a valid one (within our program) for the selected item or not
        /// </summary>
        /// <param name="itemType">variable defined to check the valid types of</param>
        /// <returns>true if itemType is contained in the predefined supported data types, otherwise false</returns>
        public bool IsValidItem(Type itemType)
        {
            // Matching is by exact type, so derived types return false.
            return SUPPORTED_DATA_TYPES.Contains(itemType);
        }
        /// <summary>
        /// method to add a specific view to the registered one with regard to the active view
        /// </summary>
        /// <param name="view">define the view to add the registration on</param>        
        public void RegisterOnActiveView(IActiveViewModel view)
        {
            // The view gets the current active view model at once and is updated again on every
            // later ActiveViewModelChanged.
            _registeredOnActiveView.Add(view);
            view.ViewModel = ActiveViewModel;
        }

        /// <summary>
        /// method to add a specific view to the registered one with regard to all existing views
        /// </summary>
        /// <param name="view">define the view to add the registration on</param>        
        public void RegisterOnAllViews(IViewModelList view)
        {
            // The view gets the current list at once and a replacement list whenever
            // AllExistingViewModels is assigned.
            _registeredOnAllViews.Add(view);
            view.AllExistingViewModels = AllExistingViewModels;
        }

        public void Save(string filename)
        {
            // The thumbnail is rendered first so the saved file contains the current picture of
            // the wall.
            UpdateThumbnail();

            // Setting the name first can make the document remote and stop autosave before the
            // session writes the file.
            FileName = filename;
            Session.Name = SessionDisplayName;
            Session.ThumbnailPNG = StoreThumbnail(Thumbnail);
            Session.Save(filename);

            // Reset only after a successful save; if Session.Save throws, the document stays
            // marked as modified.
            HasBeenModified = false;

            UpdateFileProperties();
            RaiseAllPropertiesChanged();

            //Updates the last saved path and the current folder
            //Shows that the last saved file is the current open folder
            FavoriteFolders.Instance.TrySetCurrentFolderFromPathToFile(filename);

            FavoriteFiles.Instance.AddRecentFile(filename);
        }

        /// <summary>
        /// Writes nothing for a remote document. Otherwise the session data and then the paper data
        /// are written one after the other into the same stream.
        /// </summary>
        public void Save(Stream stream)
        {
            if (IsRemote)
            {
                return;
            }

            Session.Name = SessionDisplayName;
            Session.Save(stream);

            // also save paper data
            PaperDocumentViewModel.Save(stream);
        }

        public void SaveBackup(string localFilename)
        {
            //HINT Inkitems stores the path to it's source file, everytime the item is loaded and it never gets saved to the document
            //     This means, it has to find the file at a location in the filesystem, where the program is executed
            //     For non-backup saves this is given, because the source file is always moved with the save file
            //     But when saving a backup, the inkitems don't find their source if they were at a absolute location
            //     This code stores the session in a temp file and then loads it to change of the source locations of the ink items
            //     There it is assumed, that the inkitems all are in the same directory (next to the backup file)

            string tempFilename = PersistenceBase.TemporaryFileHelper.GetTempFileName("save_backup_", "." + InputFramework.MultiUserControls.Files.JalnezoFileType.GetCurrentAppFileExtension());
            // The temporary file is deleted in every case, including when saving or reloading it
            // fails; errors from the delete are ignored.
            try
            {
                using(FileStream tempFileOut = File.Open(tempFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    Session.Save(tempFileOut);
                }

                using (FileStream tempFileIn = File.OpenRead(tempFilename))
                {
                    // The backup is written from a separate reloaded copy, so the live session and
                    // its item sources are not changed.
                    Session loadedSession = new DataModel.Session(_autosavePath, DefaultExtension, DefaultName);
                    Queue<string> loadWarnings;
                    loadedSession.Load(tempFileIn, out loadWarnings);

                    // Only ink items directly in the active model are rewritten; items in stacks,
                    // other models or the background keep their stored sources.
                    foreach (var inkItem in loadedSession.DataModelCollection.ActiveModel.Items.OfType<InkItem>())
                    {
                        Uri itemSourceUri;
                        // Sources that parse as absolute URIs and are not file URIs are cut down
                        // to the last segment of their path, such as "img.png".
                        if(Uri.TryCreate(inkItem.ImageSource, UriKind.Absolute, out itemSourceUri) && !itemSourceUri.IsFile)
                            inkItem.ImageSource = Path.GetFileName(itemSourceUri.LocalPath);
                    }

                    loadedSession.Save(localFilename);
                }
            }
            finally
            {
                try { File.Delete(tempFilename); } catch { /* ignore errors */ }
            }
        }

        public void Load(Stream stream)
        {
            // The document is loaded into a fresh session first, so if Load throws, the current
            // session stays in place.
            Session loadedSession = new DataModel.Session( _autosavePath, DefaultExtension, DefaultName);
            loadedSession.Load(stream, out _warningMessages);
            // As in Reset, the read-only state follows the licence; the file never sets it.
            loadedSession.IsReadOnly = !Singleton<UserAuthentication>.Instance.IsLicenseValid;

            // The paper model is swapped with the pages handler detached so the load does not mark
            // the document modified, then the handler is attached to the new pages.
            PaperDocumentViewModel.Model.Pages.CollectionChanged -= OnPaperPagesChanged;
            PaperDocumentViewModel.New();
            PaperDocumentViewModel.ChangeModel(loadedSession.PaperDataModel);
            PaperDocumentViewModel.Model.Pages.CollectionChanged += OnPaperPagesChanged;
            // The shared DroppedPages instance is refilled from the loaded paper model and handed
            // to the loaded session, as in Reset.
            DroppedPages.Clear();
            DroppedPages.AddRange(PaperDocumentViewModel.Model.DroppedPages);
            loadedSession.PaperDataModel.DroppedPages = DroppedPages;

            // A loaded stream is treated as local, so any remote lock is released and pen writing
            // is allowed before ink items are reconnected below.
            UpdateCanPenWriterStart(isRemote: false);

            // Ink items are joined to their paper pages before the session is assigned, so the
            // view models built by the Session setter already see the shared strokes.
            this.ConnectInkItemsToPaperNotes(loadedSession);

            Session = loadedSession;

            // Cleared after the session is assigned, since rebuilding the view models and page
            // handlers may set the flag.
            HasBeenModified = false;

            UpdateFileProperties();
            RaiseAllPropertiesChanged();
            
            // Rendered last, after the views have been rebuilt for the loaded content.
            UpdateThumbnail();
        }

        /// <summary>
        /// Loads a document from the given path or url
        /// </summary>
        public void Load(string uri)
        {
            // Strings that parse as absolute URIs, which also includes rooted Windows paths, go
            // through Load(Uri); relative paths go straight to DoLoad.
            Uri result;
            if (Uri.TryCreate(uri, UriKind.Absolute, out result))
                Load(result);
            else
                DoLoad(uri);
        }

        public void Load(Uri remoteUri)
        {
            // A "flow" URL must pass DocumentUrl validation or FormatException is thrown; any
            // other scheme is loaded from the local path of the URI.
            if (remoteUri.Scheme == "flow")
            {
                if (!DocumentUrl.IsValidUrl(remoteUri.ToString()))
                    throw new FormatException("Invalid flow url");

                // The remote branch reads no document content here: it resets to an empty session
                // and then sets the name, which makes the document remote and takes the pen-writer
                // lock.
                Reset();
                FileName = remoteUri.ToString();
                RaiseAllPropertiesChanged();

                FavoriteFiles.Instance.AddRecentFile(remoteUri.ToString());
            }
            else
                DoLoad(remoteUri.LocalPath);
        }

        /// <summary>
        /// Switches a local document to the given remote URL. Nothing happens when the document is
        /// already remote or already has this name.
        /// </summary>
        public void ConvertToRemote(DocumentUrl remoteUri)
        {
            if (remoteUri == null)
                throw new ArgumentNullException(nameof(remoteUri));

            if (remoteUri.ToString() != FileName && !IsRemote)
            {
                // Background saving is stopped before the name changes, so the local autosave does
                // not keep running for a document that is now remote.
                Session.StopAutosave();
                Session.StopCleanup();

                FileName = remoteUri.ToString();

                // The recent-file title is the document id, or the session title followed by the
                // id in brackets, for example "Plan (id)".
                string title = string.IsNullOrWhiteSpace(Session.Title)
                                ? remoteUri.DocumentIdWithDashes
                                : string.Format("{0} ({1})", Session.Title, remoteUri.DocumentIdWithDashes);

                
                // Password-protected documents are listed with the secure icon; the recent-file
                // list is then saved straight away.
                if (HasPassword)
                    FavoriteFiles.Instance.AddRecentFile(remoteUri.ToString(), title, IconSet.Secure);
                else
                    FavoriteFiles.Instance.AddRecentFile(remoteUri.ToString(), title);
                FavoriteFiles.Instance.Save();
            }
        }

        public override void RaiseAllPropertiesChanged()
        {
            // Uses reflection over every public readable property, so computed values such as
            // ItemCount and PageCount are re-read by bindings; Session is left out and only
            // notifies from its own setter.
            foreach (var property in GetType().GetProperties().Where(property => property.CanRead && property.Name != nameof(Session)))
                OnPropertyChanged(property.Name);
        }



        /// <summary>
        /// Joins ink items that came from live paper pages to those pages' stroke collections: the
        /// tiled background, every item in every model including members of stacks one level deep,
        /// and the background items.
        /// </summary>
        public void ConnectInkItemsToPaperNotes(Session loadedSession)
        {
            if (loadedSession.DataModelCollection.TiledBackground is InkItem backgroundInkItem)
            {
                TryReviveInkItem(backgroundInkItem);
            }

            foreach (ItemCollection colection in loadedSession.DataModelCollection.Models)
            {
                for (int i = colection.Items.Count - 1; i >= 0; i--)
                {
                    ContentItem item = colection.Items[i];
                    if (item == null) { continue; }

                    InkItem inkItem;
                    ItemStack stack;

                    if ((inkItem = item as InkItem) != null)
                    {
                        TryReviveInkItem(inkItem);
                    }
                    else if ((stack = item as ItemStack) != null)
                    {
                        for (int j = stack.Stack.Count - 1; j >= 0; j--)
                        {
                            if (stack.Stack[j] is InkItem innerInkItem)
                            {
                                TryReviveInkItem(innerInkItem);
                            }
                        }
                    }
                }
            }

            for (int j = loadedSession.DataModelCollection.Background.Count - 1; j >= 0; j--)
            {
                if (loadedSession.DataModelCollection.Background[j] is InkItem innerInkItem)
                {
                    TryReviveInkItem(innerInkItem);
                }
            }
        }

        /// <summary>
        /// Leaves the item unchanged when it has no live page id, when pen writing is disabled for
        /// this document, or when no paper page has that id and is owned by this device.
        /// </summary>
        private void TryReviveInkItem(InkItem inkItem)
        {
            if (Guid.Empty.Equals(inkItem.LivePageId))
            {
                return;
            }

            if (!CanPenWriterStart)
            {
                return;
            }

            var page = PaperDocumentViewModel.Items.FirstOrDefault(item =>
            {
                if (item is PageViewModel page1)
                {
                    return page1.Model.Id.Equals(inkItem.LivePageId) && page1.Model.Owner.Equals(Authentication.DeviceIdentity.DeviceGuid);
                }
                return false;
            }) as PageViewModel;
            if (page == null)
            { return; }

            // The ink item and the paper page then share one stroke collection, so strokes written
            // on the page appear on the wall item.
            inkItem.StrokeCollection = page.Model.Strokes;
        }

        #region Private Functions for updating Thumbnail

        /// <summary>
        /// Create a Thumbnail of all elements of the Whiteboard and stores it in the Thumbnail property.
        /// This is quite slow and should only be done when necessary
        /// </summary>
        private void UpdateThumbnail()
        {
            // Without the application's main window, as during startup or in tests, the thumbnail
            // is left as it was.
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow == null)
            {
                return;
            }

            // Layout is brought up to date before rendering so the picture matches the current
            // content.
            mainWindow.UpdateLayout();
            mainWindow.InvalidateVisual();

            EnablePrintView();

            // Renders the content space at 96 DPI in print mode, which DisablePrintView then
            // switches off again.
            Thumbnail = ImageExporter.RenderVisual(mainWindow.uxMainView.uxWallView.uxContentSpace,
                                                           96.0d, 96.0d);
            DisablePrintView();
        }


        /// <summary>
        /// Create a PNG encoded stream that contains the Thumbnail
        /// </summary>
        /// <param name="bmp">Bitmap from that the Thumbnail is created</param>
        /// <returns>PNG encoded stream</returns>
        private MemoryStream StoreThumbnail(System.Windows.Media.Imaging.BitmapSource bmp)
        {
            // The stream is handed to the caller and left positioned at the end of the PNG data.
            var stream = new MemoryStream();
            var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
            encoder.Save(stream);
            return stream;
        }

        #endregion Private Functions for updating Thumbnail

        private void RaiseActiveViewModelChangedEvent()
        {
            if (this.ActiveViewModelChanged != null)
                ActiveViewModelChanged(this, new EventArgs());
        }

        private void RaiseViewModelChangedEvent()
        {
            if (this.ViewModelChanged != null)
                ViewModelChanged(this, new EventArgs());
        }

        private void OnActiveViewModelChanged(object sender, EventArgs e)
        {
            foreach (IActiveViewModel obj in _registeredOnActiveView)
            {
                obj.ViewModel = ActiveViewModel;
            }
        }


        private void OnDataItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change to the active items refreshes every property, so counts such as ItemCount
            // and PageCount are re-read.
            RaiseAllPropertiesChanged();

            if (e.NewItems == null) { return; }

            foreach(var item in e.NewItems)
            {
                var inkItem = item as InkItem;
                // Each newly added live ink item records its paper page id in the shared
                // DroppedPages collection.
                if (inkItem != null && inkItem.IsLive)
                {
                    DroppedPages.Add(inkItem.LivePageId);
                }
            }
        }

        private void OnPaperPagesChanged(object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs a)
        {
            // Removing the last page does not set the flag; any change that leaves at least one
            // page marks the document modified.
            if (PaperDocumentViewModel.Model.Pages.Count > 0)
                HasBeenModified = true;
        }

        private void OnViewModelChanged(object sender, EventArgs e)
        {
            foreach (IViewModelList obj in _registeredOnAllViews)
            {
                obj.AllExistingViewModels = AllExistingViewModels;
            }
        }

        private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps session property names to this manager's notifications; names not listed are
            // ignored.
            switch (e.PropertyName)
            {
                case nameof(DataModelCollection):
                    // A replaced data model collection needs new page and view models, just as a
                    // new session does.
                    RefreshAfterDataModelChange();
                    break;
                case nameof(HasPassword):
                    OnPropertyChanged(nameof(HasPassword));
                    break;
                case nameof(IsReadOnly):
                    OnPropertyChanged(nameof(IsReadOnly));
                    // Also raises IsReadOnlyChanged, whose handler from the constructor updates
                    // the session's autosave setting.
                    RaiseIsReadOnlyChanged();
                    break;
                case "Name":
                case "Title":
                case nameof(FileName):
                    // Name, Title and FileName all affect the title shown, so both DocumentTitle
                    // and FileName are raised.
                    OnPropertyChanged(nameof(DocumentTitle));
                    OnPropertyChanged(nameof(FileName));
                    break;
            }
        }

        private void RefreshAfterDataModelChange()
        {
            if (DataModelCollection == null)
            {
                this.PageManagerViewModel = null;
            }
            else
            {
                // The page manager is built first because the new ViewModel below takes it as an
                // argument.
                this.PageManagerViewModel = new PageManagerViewModel(DataModelCollection);
            }

            if (DataModelCollection != null)
            {
                // There is always exactly one view model, built over the active model and the
                // background; the list is replaced before the active one is set, so list views
                // update before active-view listeners.
                var viewModel = new ViewModel(DataModelCollection.ActiveModel, DataModelCollection.Background, PageManagerViewModel);

                var allExistingViewModels = new List<IViewModel>() {viewModel};
                AllExistingViewModels = allExistingViewModels;
                ActiveViewModel = viewModel;
            }

            // The view's background follows the data model: shown when a tiled background exists,
            // otherwise cleared.
            if (DataModelCollection?.TiledBackground != null)
            {
                ShowBackgroundImageAsync().Forget();
            }
            else
            {
                HideBackgroundImage();
            }
        }


        #region Functions for IViewModelManager (DefaultDirectory, DefaultExtension, DefaultName)

        /// <summary>
        /// The explicit IViewModelManager members read and write the base class's default name,
        /// directory and extension, so both views of the object share one value.
        /// </summary>
        string IViewModelManager.DefaultName
        {
            get
            {
                return DefaultName;
            }

            set
            {
                this.DefaultName = value;
            }
        }

        string IViewModelManager.DefaultDirectory
        {
            get
            {
                return DefaultDirectory;
            }

            set
            {
                this.DefaultDirectory = value;
            }
        }

        string IViewModelManager.DefaultExtension
        {
            get
            {
                return DefaultExtension;
            }

            set
            {
                this.DefaultExtension = value;
            }
        }
        #endregion Functions for IViewModelManger (DefaultDirectory, DefaultExtension, DefaultName)
    }
}
