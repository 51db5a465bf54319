/*
 * Keeps a local pinboard data model in sync with a shared remote document through a RemoteQueue.
 * Local collection and property events become SendAdd, SendUpdate and SendDelete calls. Remote
 * add, update and delete events are applied on the dispatcher thread inside _networkChanges.Track,
 * keyed by item id. The local handlers skip any id for which _networkChanges.IsProcessing is true,
 * which is the check that pairs with Track. The RemoteQueue setter wires and unwires the remote
 * handlers and the per-document helpers. StartShareSession uploads the whole document,
 * DoOpenRemoteSession waits for the replay to finish, and replay turns undo history off and
 * collects parsing errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Threading;
using Authentication;
using CredentialStorage;
using FlowInterop;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Paper;
using Pinboard.DataModel;
using Pinboard.Resources.i18n;
using Pinboard.Undo;
using PixelLab.Common;
using RemoteCollaboration;
using RemoteCollaboration.CollaborationSchema;
using RemoteCollaboration.ViewModel;
using Telemetry;
using ContentItem = Pinboard.DataModel.ContentItem;
using InkItem = Pinboard.DataModel.InkItem;
using IHaveId = Pinboard.DataModel.IHaveId;
using ItemStack = Pinboard.DataModel.ItemStack;
using RemoteConfiguration = RemoteCollaboration.RemoteConfiguration;

namespace Pinboard
{
    /// <summary>
    /// This class needs to be instantiated in a multi-threaded context before the first call to an async method.
    /// The parameter dispatcher is Dispatcher.CurrentDispatcher here. This class should only be used in the Ui thread.
    /// It is thread safe and notifies changes in the Dispatcher thread. 
    /// </summary>
    public class RemoteFlowAdapter : IDisposable
    {
        private readonly ViewModelManager _session;
        private readonly HistoryManager _historyManager;
        /// <summary>
        /// Created in the RemoteQueue setter for each enabled queue and disposed when the queue is
        /// replaced or cleared. It is null whenever no queue is set.
        /// </summary>
        private RemoteImageProcessingQueue _remoteImageProcessingQueue;
        private readonly Dispatcher _dispatcher;
        private readonly Func<Exception, Task> _exceptionHandler;
        private readonly IUserNotifications _userNotification;
        private readonly Func<string> _askUserForPassword;
        public event EventHandler RemoteStatusPropertyChanged;
        /// <summary>
        /// Backing field for RemoteQueue. Assign through the property so that event handlers, the
        /// paper adapter and the image queue stay paired with the queue.
        /// </summary>
        private RemoteQueue _remoteQueue;
        /// <summary>
        /// Shared by both directions. Remote appliers run their edits inside Track with an item id,
        /// and ProcessLocalChangeAsync drops a local change while IsProcessing reports that id.
        /// </summary>
        private readonly ChangeTracker _networkChanges = new ChangeTracker();
        /// <summary>
        /// Filled by RemoteQueue_ParsingErrorOccured only between OnReplayStarted and
        /// OnReplayComplete. It is read and emptied on the UI thread once the replay completes.
        /// </summary>
        private readonly List<Exception> _parsingErrorsDuringReplay = new List<Exception>();
        /// <summary>
        /// Set only when the app is not in DeviceMode. Every use in this class sits behind the same
        /// DeviceMode check.
        /// </summary>
        private readonly IUserCredentialStorage _credentialStorage;
        // Can be null if file created new
        private RemotePaperAdapter _remotePaperAdapter;
        private readonly RemoteConfiguration _remoteConfig;
        /// <summary>
        /// Passed to the document commands. OnRemoteQueueConnectionStatusChanged calls
        /// CanExecuteChanged on it, so their Connected-based CanExecute checks are evaluated again.
        /// </summary>
        private DelegateCommandChangedNotifyer _commandNotifyer = new DelegateCommandChangedNotifyer();
        /// <summary>
        /// Has a single slot, so only one DoOpenRemoteSession runs at a time. IsOpeningDocument
        /// reads it: a count of 0 means an open is in progress.
        /// </summary>
        private readonly SemaphoreSlim _openSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set by RefreshAuthAndAuthorizeDocAsync only for the duration of the token refresh, and
        /// exposed through IsRefreshingAuthToken.
        /// </summary>
        private bool _isRefreshingAuthToken;
        /// <summary>
        /// Holds the closure subscribed to each stack's CollectionChanged. The same delegate
        /// instance is needed to unsubscribe it, because a new closure over the same stack would
        /// not compare equal.
        /// </summary>
        private readonly Dictionary<ItemStack, NotifyCollectionChangedEventHandler> _stackCollectionHandlers = new Dictionary<ItemStack, NotifyCollectionChangedEventHandler>();


        /// <summary>
        /// Hooks the local model before any remote queue exists, so items added before sharing are
        /// already tracked. It also installs the document commands on the session and registers the
        /// auth-refresh callback with the session factory.
        /// </summary>
        public RemoteFlowAdapter(ViewModelManager session, HistoryManager historyManager, Dispatcher dispatcher, Func<Exception, Task> exceptionHandler, IUserNotifications userNotification, Func<string> askUserForPassword)
        {
            _session = session;
            _historyManager = historyManager;
            _dispatcher = dispatcher;
            _exceptionHandler = exceptionHandler;
            _userNotification = userNotification;
            _askUserForPassword = askUserForPassword;

            _remoteConfig = new RemoteConfiguration();

            if (!Singleton<UserAuthentication>.Instance.DeviceMode)
            {
                _credentialStorage = Singleton<CredentialStorageFactory>.Instance.CreateCredentialStorage();
            }

            // The last argument is the remote layer. -1 marks the background collection and 0
            // marks the active page's items and connections. The same values go into
            // SendAddItemAsync and back through AddContentItem.
            session.DataModel.Background.CollectionChanged += (s, a) => OnLocalContentItemsAndConnectionsCollectionChanged(s, a, -1);
            session.ActiveDataModel.Items.CollectionChanged += (s, a) => OnLocalContentItemsAndConnectionsCollectionChanged(s, a, 0);
            session.ActiveDataModel.Connections.CollectionChanged += (s, a) => OnLocalContentItemsAndConnectionsCollectionChanged(s, a, 0);
            // CollectionChanged only reports later changes, so the items already present get their
            // property, reaction, stroke and stack handlers here.
            session.DataModel.Background.ForEach(RegisterItemEvents);
            session.ActiveDataModel.Items.ForEach(RegisterItemEvents);
            session.ActiveDataModel.Connections.ForEach(RegisterItemEvents);

            session.DataModel.PropertyChanged += OnLocalDocumentPropertyChanged;

            // Changes the document password on the server. On success it stores the new password
            // in the session and the credential store, or deletes the stored one when the new
            // password is empty.
            session.Session.SetPassword = new DelegateCommand(async p =>
            {
                try
                {
                    // The new password comes from the command parameter and the current one from
                    // the session. A false result means the server refused, and it is shown as a
                    // plain error.
                    var success = await Singleton<RemoteQueueFactory>.Instance.ChangePasswordAsync(RemoteQueue.DocumentId,
                        p?.Parameter, _session.Session.Password);

                    if (success)
                    {
                        _session.Session.Password = p?.Parameter;

                        string documentUrl =
                            DocumentUrl.Create(DocumentUrl.Schemes.Flow, RemoteQueue.DocumentId).ToString();
                        // A null or empty parameter means the password was removed. The stored
                        // credential is then deleted instead of overwritten.
                        if (string.IsNullOrEmpty(p?.Parameter))
                        {
                            if (!Singleton<UserAuthentication>.Instance.DeviceMode)
                            {
                                await _credentialStorage.TryDeleteDocumentPasswordAsync(documentUrl);
                            }

                            TelemetryHelper.Instance.TrackEvent(TelemetryEvents.Document_PasswordRemoved);
                        }
                        else
                        {
                            if (!Singleton<UserAuthentication>.Instance.DeviceMode)
                                await _credentialStorage.TryStoreDocumentPasswordAsync(documentUrl,
                                    _session.Session.Password);

                            TelemetryHelper.Instance.TrackEvent(TelemetryEvents.Document_PasswordChanged);
                        }
                    }
                    else
                    {
                        TelemetryHelper.Instance.TrackEvent(TelemetryEvents.Document_PasswordChangeFailed);

                        await _userNotification.ShowErrorAsync(CommonTx.RemoteDocument_Error_Message_Changing_the_password_for_this_document_failed,
                            CommonTx.RemoteDocument_Error_Title_Failed_to_change_password);
                    }
                }
                catch (InvalidPasswordException)
                {
                    await _userNotification.ShowErrorAsync(CommonTx.RemoteDocument_Error_Message_The_supplied_document_password_does_not_meet_complexity_requirements,
                        CommonTx.RemoteDocument_Error_Title_Failed_to_change_password);
                }
                catch (Exception e)
                {
                    TelemetryHelper.Instance.TrackException(e);

                    await _userNotification.ShowExceptionAsync(CommonTx.RemoteDocument_Error_Message_Changing_the_password_failed_more, CommonTx.RemoteDocument_Error_Title_Failed_to_change_password, e);
                }
            }, p => RemoteQueue?.ConnectionStatus == RemoteSessionConnectionStatus.Connected, _commandNotifyer);

            // The session title is set to the value returned by ChangeTitleAsync, not to the
            // requested text, so the server decides what the title becomes.
            session.Session.SetTitle = new DelegateCommand(async p =>
            {
                try
                {
                    TelemetryHelper.Instance.TrackEvent(TelemetryEvents.Document_ChangeTitle);

                    var desiredTitle = p?.Parameter;
                    session.Session.Title =
                        await Singleton<RemoteQueueFactory>.Instance.ChangeTitleAsync(RemoteQueue.DocumentId,
                            desiredTitle, _session.Session.Password);
                }
                catch (Exception e)
                {
                    TelemetryHelper.Instance.TrackException(e);

                    await _userNotification.ShowExceptionAsync(CommonTx.RemoteDocument_Error_Message_Changing_title_failed_more, CommonTx.RemoteDocument_Error_Title_Failed_to_change_title, e);
                }
            }, p => RemoteQueue?.ConnectionStatus == RemoteSessionConnectionStatus.Connected, _commandNotifyer);

            session.Session.IsGuestAccessAllowed = true;
            session.Session.SetAllowGuestAccess = new DelegateCommand(async delegate
            {
                await _dispatcher.InvokeAsync(() => session.Session.IsGuestAccessAllowed = null);
                await Task.Delay(2000);
                //update the ui and server
                await _dispatcher.InvokeAsync(() => session.Session.IsGuestAccessAllowed = true);
            },
                p => RemoteQueue?.ConnectionStatus == RemoteSessionConnectionStatus.Connected && false,
                _commandNotifyer);

            session.Session.SetReadOnly = new DelegateCommand(_ =>
            {
                // implementation in view
            },
                _ => RemoteQueue?.ConnectionStatus == RemoteSessionConnectionStatus.Connected && false,
                _commandNotifyer);
             
            // Lets the session factory refresh the token and re-authorize this document. Dispose
            // sets the callback back to null.
            Singleton<RemoteSessionFactory>.Instance.RefreshAuthTokenAndAutorizeDocumentAsync = RefreshAuthAndAuthorizeDocAsync;
        }

        /// <summary>
        /// Setting a value tears down everything tied to the previous queue first. An enabled queue
        /// is then wired up, a disabled one throws, and null just leaves the adapter disconnected.
        /// </summary>
        public RemoteQueue RemoteQueue
        {
            get
            {
                return _remoteQueue;
            }
            set
            {
                // Unsubscribes every handler, including ParsingErrorOccured, which is only added
                // during a replay. This means a queue dropped in the middle of a replay keeps no
                // reference to this adapter.
                if (_remoteQueue != null)
                {
                    RemoteStatus?.Dispose();
                    RemoteStatus = null;
                    _remoteQueue.ItemAdded -= OnRemoteItemAdded;
                    _remoteQueue.ItemDeleted -= OnRemoteItemDeleted;
                    _remoteQueue.ItemUpdated -= OnRemoteItemUpdated;
                    _remoteQueue.ReplayComplete -= OnReplayComplete;
                    _remoteQueue.ReplayStarted -= OnReplayStarted;
                    _remoteQueue.ErrorOccured -= OnRemoteErrorOccurred;
                    _remoteQueue.UploadStarted -= OnRemoteQueueUploadStarted;
                    _remoteQueue.UploadCompleted -= OnRemoteQueueUploadCompleted;
                    _remoteQueue.ConnectionStatusChanged -= OnRemoteQueueConnectionStatusChanged;
                    _remoteQueue.ParsingErrorOccured -= RemoteQueue_ParsingErrorOccured;

                    // Whenever _remoteQueue is non-null, the setter has also created
                    // _remotePaperAdapter and _remoteImageProcessingQueue, so both can be disposed
                    // here without a null check.
                    _remotePaperAdapter.Dispose();
                    _remotePaperAdapter = null;

                    _remoteImageProcessingQueue.Dispose();
                    _remoteImageProcessingQueue = null;
                    _remoteQueue = null;
                }

                // Runs on every assignment, including null, after the old queue's helpers have
                // been released.
                GarbageCollectionHelper.DeepCleanManagedMemory();
                if (value == null)
                {
                    return;
                }

                // A disabled queue throws only after the previous queue has been torn down. The
                // adapter is therefore left with RemoteQueue null.
                if (value.Enabled)
                {
                    _remoteQueue = value;

                    // The storage callback authorizes the document with whatever password the
                    // session holds at call time, not the password present when the queue was set.
                    _remoteImageProcessingQueue = new RemoteImageProcessingQueue(
                        Singleton<RemoteStorageFactory>.Instance.CreateRemoteStorage(_remoteQueue.DocumentId, async () =>
                        {
                            await Singleton<RemoteQueueFactory>.Instance.AuthorizeDocumentAsync(_remoteQueue.DocumentId, _session.Session.Password);
                        }));

                    // ParsingErrorOccured is not hooked here. OnReplayStarted adds it and
                    // OnReplayComplete removes it, so only errors from the replay are counted.
                    _remoteQueue.ItemAdded += OnRemoteItemAdded;
                    _remoteQueue.ItemDeleted += OnRemoteItemDeleted;
                    _remoteQueue.ItemUpdated += OnRemoteItemUpdated;
                    _remoteQueue.ReplayComplete += OnReplayComplete;
                    _remoteQueue.ReplayStarted += OnReplayStarted;
                    _remoteQueue.ErrorOccured += OnRemoteErrorOccurred;
                    _remoteQueue.UploadStarted += OnRemoteQueueUploadStarted;
                    _remoteQueue.UploadCompleted += OnRemoteQueueUploadCompleted;
                    _remoteQueue.ConnectionStatusChanged += OnRemoteQueueConnectionStatusChanged;

                    _remotePaperAdapter = new RemotePaperAdapter(_session.PaperDocumentViewModel.Model, _remoteQueue,
                        _dispatcher, _exceptionHandler);

                    // A new status view model for each queue. The old one is disposed at the top
                    // of the setter.
                    RemoteStatus = new RemoteQueueStatusViewModel(_remoteQueue);
                }
                else
                {
                    throw new InvalidOperationException("Remote queue is not enabled");
                }

                // Raised on the UI thread after an enabled queue is set. A null assignment returns
                // early and does not raise it.
                _dispatcher.BeginRunOnUiThread(() => RemoteStatusPropertyChanged?.Invoke(this, EventArgs.Empty));
            }
        }

        public RemoteQueueStatusViewModel RemoteStatus { get; set; }

        /// <summary>
        /// True while DoOpenRemoteSession holds the single semaphore slot, from its WaitAsync up to
        /// its Release.
        /// </summary>
        public bool IsOpeningDocument => _openSemaphore.CurrentCount == 0;

        /// <summary>
        /// Is the queue currently refreshing an expired auth token
        /// </summary>
        public bool IsRefreshingAuthToken => _isRefreshingAuthToken;

        /// <summary>
        /// Creates a new remote document and uploads the current one in order: paper data, then
        /// background items, content items, connections and the tiled background. The session is
        /// then switched to the new URL. On any failure the queue is dropped and the error is
        /// mapped to a user message.
        /// </summary>
        public async Task StartShareSession(string password, string title)
        {
            IDisposable disposeOnUiThread = null;
            try
            {
                disposeOnUiThread = _userNotification.ShowProcessingFeedback(CommonTx.ProgressFeedback_Preparing_upload_of_the_current_document_,
                    CommonTx.ProgressFeedback_Connecting_to_Jalnezo_cloud_);

                GarbageCollectionHelper.DeepCleanManagedMemory();

                // After ConfigureAwait(false) the method may continue off the UI thread. That is
                // why each later UI update is wrapped in RunOnUiThreadAsync.
                DocumentUrl documentUri = await DoCreateRemoteSession(password, title)
                    .ConfigureAwait(false);

                _session.Session.StopAutosave();

                await _dispatcher.RunOnUiThreadAsync(() =>
                {
                    _userNotification.UpdateProcessingFeedbackMessages(string.Format(Tx.ProgressFeedback_Writing__0__notes____, _session.ActiveDataModel.Items.Count));
                }).ConfigureAwait(false);

                await _remotePaperAdapter.OnShare();

                // Add all items to queue
                foreach (ContentItem background in _session.DataModel.Background)
                {
                    await SendAddItemAsync(background, index: null, layer: -1).ConfigureAwait(false);
                }

                foreach (ContentItem item in _session.ActiveDataModel.Items)
                {
                    await SendAddItemAsync(item, index: null, layer: 0).ConfigureAwait(false);
                }

                await _dispatcher.RunOnUiThreadAsync(() =>
                {
                    _userNotification.UpdateProcessingFeedbackMessages(string.Format(Tx.ProgressFeedback_Drawing__0__lines_on_the_server____, _session.ActiveDataModel.Connections.Count));
                }).ConfigureAwait(false);

                foreach (ItemConnection connection in _session.ActiveDataModel.Connections)
                {
                    await SendAddItemAsync(connection, index: null, layer: 0).ConfigureAwait(false);
                }

                await _dispatcher.RunOnUiThreadAsync(() =>
                {
                    _userNotification.UpdateProcessingFeedbackMessages(Tx.ProgressFeedback_Mate_painting____);
                }).ConfigureAwait(false);

                // The tiled background goes last. A local image path is uploaded before its
                // definition is sent.
                await SendBackgroundChangedAsync().ConfigureAwait(false);
                // The session becomes remote only after all items are queued.
                await _dispatcher.RunOnUiThreadAsync(() => _session.ConvertToRemote(documentUri)).ConfigureAwait(false);

                // Subscribed only on this share path. Dispose removes the subscription.
                RemoteQueue.UnsentCountChanged += OnRemoteQueueUnsentCountChanged;

                if (!Singleton<UserAuthentication>.Instance.DeviceMode)
                {
                    await _credentialStorage
                        .TryStoreDocumentPasswordAsync(documentUri.ToString(), password)
                        .ConfigureAwait(false);
                }

                TelemetryHelper.Instance.TrackEvent(TelemetryEvents.Command_Share,
                    new Dictionary<string, string> {{"noPassword", string.IsNullOrEmpty(password).ToString()}});
            }
            catch (Exception ex)
            {
                // Dropping the queue runs the setter's teardown, so a half-created share leaves no
                // live handlers or helpers.
                RemoteQueue = null;
                System.Diagnostics.Trace.WriteLine("Could not share session: Exception message: " + ex.Message);

                // Each known exception type gets a fixed message. An
                // UnauthorizedDoucmentAccessException is worded differently for guest users and
                // licensed users. Anything else falls to the generic exception dialog.
                if (ex is InvalidVersionException)
                {
                    await _userNotification.ShowErrorAsync(ex.Message, CommonTx.Share_Error_Title_Upgrade_required_to_share_document)
                        .AwaitInUiThreadAsync(_dispatcher)
                        .ConfigureAwait(false);
                }
                else if (ex is ConnectionException)
                {
                    await _userNotification.ShowErrorAsync(CommonTx.Share_Error_Message_The_application_cannot_connect_to_the_server,
                        CommonTx.Share_Error_Title_Failed_to_share_document)
                        .AwaitInUiThreadAsync(_dispatcher)
                        .ConfigureAwait(false);
                }
                else if (ex is InvalidPasswordException)
                {
                    await _userNotification.ShowErrorAsync(CommonTx.Share_Error_Message_The_supplied_document_password_does_not_meet_complexity_requirements,
                        CommonTx.Share_Error_Title_Failed_to_share_document)
                        .AwaitInUiThreadAsync(_dispatcher)
                        .ConfigureAwait(false);
                }

                else if (ex is PasswordRequiredException)
                {
                    await _userNotification.ShowErrorAsync(CommonTx.Share_Error_Message_New_documents_must_be_protected_with_a_password_that_,
                        CommonTx.Share_Error_Title_Failed_to_share_document)
                        .AwaitInUiThreadAsync(_dispatcher)
                        .ConfigureAwait(false);
                }

                else if (ex is UnauthorizedDoucmentAccessException)
                {
                    if (Singleton<UserAuthentication>.Instance.IsGuest)
                    {
                        await _userNotification.ShowErrorAsync(CommonTx.Share_Error_Message_Guest,
                                CommonTx.Share_Error_Title_Failed_to_share_document)
                            .AwaitInUiThreadAsync(_dispatcher)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        await _userNotification.ShowErrorAsync(CommonTx.Share_Error_Message_Invalid_License_Expired,
                                CommonTx.Share_Error_Title_Failed_to_share_document)
                            .AwaitInUiThreadAsync(_dispatcher)
                            .ConfigureAwait(false);
                    }
                }
                else
                {
                    await _userNotification.ShowExceptionAsync(CommonTx.Share_Error_Message_Sharing_the_document_failed_more, CommonTx.Share_Error_Title_Failed_to_share_document, ex)
                        .AwaitInUiThreadAsync(_dispatcher)
                        .ConfigureAwait(false);
                }
            }
            finally
            {
                // disposeOnUiThread is still null if ShowProcessingFeedback itself threw, so the
                // feedback is closed only when it was shown.
                await _dispatcher.RunOnUiThreadAsync(() => disposeOnUiThread?.Dispose());
            }
        }

        /// <summary>
        /// Installed as the session factory's refresh callback. The flag is true only while the
        /// token refresh runs, and then the document is authorized again with the current session
        /// password.
        /// </summary>
        private async Task RefreshAuthAndAuthorizeDocAsync()
        {
            _isRefreshingAuthToken = true;

            await Singleton<UserAuthentication>.Instance.RefreshAuthTokenAsync();
            
            _isRefreshingAuthToken = false;
            await Singleton<RemoteQueueFactory>.Instance.AuthorizeDocumentAsync(_remoteQueue.DocumentId, _session.Session.Password);
        }

        /// <summary>
        /// Opens an existing remote document. It first checks whether a password is needed. If so,
        /// it tries the caller's or the stored password, then prompts the user. It then starts the
        /// queue and waits until the replay completes or the connection drops, reporting progress
        /// from a timer.
        /// </summary>
        public async Task DoOpenRemoteSession(DocumentUrl onlineFileUri, string password = null)
        {
            await _openSemaphore.WaitAsync();
            try
            {
                // When this returns false, the document is opened with a null password and all
                // credential handling is skipped.
                bool passwordRequired = await Singleton<RemoteQueueFactory>.Instance
                    .IsPasswordRequired(onlineFileUri.DocumentId);


                if (!passwordRequired)
                {
                    RemoteQueue = await Singleton<RemoteQueueFactory>.Instance.OpenAsync(onlineFileUri.DocumentId, null);
                }
                else
                {
                    // Try to read the password from secure storage
                    if (!Singleton<UserAuthentication>.Instance.DeviceMode)
                    {
                        try
                        {
                            // A password passed by the caller wins. The stored one is loaded only
                            // when the argument is null. On success passwordRequired turns false
                            // and the prompt loop below is skipped.
                            password ??= await _credentialStorage.LoadDocumentPasswordAsync(onlineFileUri.ToString());

                            RemoteQueue = await Singleton<RemoteQueueFactory>.Instance.OpenAsync(onlineFileUri.DocumentId, password);
                            passwordRequired = false;
                        }
                        catch (CredentialsStorageException)
                        {
                        }
                        catch (InvalidPasswordException)
                        {
                            System.Diagnostics.Trace.TraceError($"Can't open document {onlineFileUri.DocumentId} due to bad stored password");
                            // A rejected stored password is deleted, but the local variable still
                            // holds it. The loop's first attempt therefore repeats it and then
                            // prompts the user.
                            await _credentialStorage.TryDeleteDocumentPasswordAsync(onlineFileUri.ToString());
                        }
                    }

                    // Makes at most five OpenAsync attempts. Each rejected password leads to a
                    // prompt on the UI thread, and a null answer from the prompt ends the loop
                    // early.
                    for (int i = 0; passwordRequired && i < 5; i++)
                    {
                        try
                        {
                            RemoteQueue = await Singleton<RemoteQueueFactory>.Instance.OpenAsync(onlineFileUri.DocumentId, password);
                            passwordRequired = false;
                        }
                        catch (InvalidPasswordException)
                        {
                            System.Diagnostics.Trace.TraceError($"Can't open document {onlineFileUri.DocumentId} due to bad password");
                            await _dispatcher.RunOnUiThreadAsync(
                                    () => password = _askUserForPassword());

                            // password == null means the user rejected the dialog
                            if (password == null)
                                break;
                        }
                    }

                    // Still true here when every attempt failed or the user cancelled. The caller
                    // then receives InvalidPasswordException.
                    if (passwordRequired)
                    {
                        throw new InvalidPasswordException();
                    }
                    else
                    {
                        // The accepted password is kept in the session for later authorization
                        // and, when not in DeviceMode, in the credential store under the document
                        // URL.
                        _session.Session.Password = password;
                        if (!Singleton<UserAuthentication>.Instance.DeviceMode)
                        {
                            await _credentialStorage.TryStoreDocumentPasswordAsync(onlineFileUri.ToString(), password);
                        }
                    }
                }

                // Queued without awaiting. It copies the server's document name, if it is not
                // blank, and the read-only flag into the session. The null check covers a queue
                // that was cleared before this runs.
                _dispatcher.RunOnUiThreadAsyncIfNecessary(() =>
                {
                    if (_session == null || RemoteQueue == null)
                    {
                        return;
                    }

                    if (!string.IsNullOrWhiteSpace(RemoteQueue.DocumentMetadata.DocumentName))
                    {
                        _session.Session.Title = RemoteQueue.DocumentMetadata.DocumentName;
                    }

                    _session.IsReadOnly = RemoteQueue.IsReadOnly;
                }).Forget();

                // Completes when the replay finishes and faults when the connection drops.
                // Awaiting it keeps the method, and the semaphore, held until the document is
                // fully loaded.
                var tcs = new TaskCompletionSource<object>();

                // Set from ReplayStarted. It stays null when the replay reports no expected count,
                // and then no percentage is shown.
                ulong? expected = null;

                void OnRemoteQueueReplayCompleted(object sender, EventArgs e)
                {
                    _dispatcher.BeginRunOnUiThread(() =>
                    {
                        // Ink items are linked to paper notes on the UI thread before the waiting
                        // open is released.
                        _session.ConnectInkItemsToPaperNotes(_session.Session);
                        tcs.TrySetResult(null);
                    });
                }

                void OnRemoteQueueReplayStarted(object sender, ulong? expectedMessages)
                {
                    expected = expectedMessages;
                }

                // Only Disconnected ends the wait. TrySetException has no effect once the replay
                // has already completed the task.
                void OnRemoteQueueConnectionStatusChanged(object sender, RemoteSessionConnectionStatus status)
                {
                    if (status == RemoteSessionConnectionStatus.Disconnected)
                    {
                        tcs.TrySetException(new ConnectionException("The connection to the server was lost while downloading the document"));
                    }
                }

                RemoteQueue.ReplayComplete += OnRemoteQueueReplayCompleted;
                RemoteQueue.ReplayStarted += OnRemoteQueueReplayStarted;
                RemoteQueue.ConnectionStatusChanged += OnRemoteQueueConnectionStatusChanged;

                int percentage = 0;

                // Runs on the timer's thread every second. For example, 250 received of 1000
                // expected gives 25, shown as "25 % (x.x MB)". A value of 100 or more shows the
                // almost-done text. The message is updated only when the whole percentage changes.
                void OnUpdateTimerElapsed(object sender, EventArgs args)
                {
                    // A null expected count makes this lifted comparison false, so nothing is
                    // reported.
                    if (expected > 0)
                    {
                        int newPercentage = (int)((double)(RemoteQueue?.ReceivedMessagesCount ?? 0) / expected.Value * 100.0);
                        if (newPercentage != percentage)
                        {
                            percentage = newPercentage;

                            if (percentage < 100)
                            {
                                _userNotification.UpdateProcessingFeedbackMessages(
                                        $"{percentage} % ({RemoteQueue?.ReceivedBytes / (1024.0 * 1024):F1} MB)");
                            }
                            else
                            {
                                _userNotification.UpdateProcessingFeedbackMessages(CommonTx.ProcessingFeedback_almost_done___);
                            }
                        }
                    }
                }

                System.Timers.Timer updateTimer = new System.Timers.Timer(1000);
                updateTimer.Elapsed += OnUpdateTimerElapsed;

                try
                {
                    updateTimer.Start();

                    // startAsync true starts the queue. The replay is then awaited through tcs.
                    await RemoteQueue.StartAsync(startAsync: true);

                    // This ensures, that we unregister events before releasing the semaphore.
                    // Otherwise, multiple event delegates could be registered at the same time if the method is called when the event is fired.
                    await tcs.Task;
                }
                finally
                {
                    // Removed in finally, so a faulted open does not leave the local handlers on a
                    // queue that a later open might reuse.
                    RemoteQueue.ReplayStarted -= OnRemoteQueueReplayStarted;
                    RemoteQueue.ReplayComplete -= OnRemoteQueueReplayCompleted;
                    RemoteQueue.ConnectionStatusChanged -= OnRemoteQueueConnectionStatusChanged;

                    updateTimer.Stop();
                    updateTimer.Elapsed -= OnUpdateTimerElapsed;
                }
            }
            finally
            {
                _openSemaphore.Release();
            }
        }

        /// <summary>
        /// The RemoteQueue setter wires the new queue, and the session records the password and
        /// title before the queue starts. The returned URL uses the Flow scheme and the new
        /// document id.
        /// </summary>
        private async Task<DocumentUrl> DoCreateRemoteSession(string password, string title)
        {
            RemoteQueue = await Singleton<RemoteQueueFactory>.Instance.CreateAsync(password, title);
            _session.Session.Password = password;
            _session.Session.Title = title;
            await RemoteQueue.StartAsync(true);

            return DocumentUrl.Create(DocumentUrl.Schemes.Flow, RemoteQueue.DocumentId);
        }

        /// <summary>
        /// Memory is cleaned only when the count of unsent messages drops to 0, meaning everything
        /// queued has been sent.
        /// </summary>
        private void OnRemoteQueueUnsentCountChanged(object sender, RemoteQueue.UnsentCountEventArgs e)
        {
            if (e.Count == 0)
            {
                GarbageCollectionHelper.DeepCleanManagedMemory();
            }
        }

        /// <summary>
        /// Subscribes a stack's membership changes, its forwarded item property changes, and each
        /// member's PropertyChanged and, for ink items, StrokesChanged. All of them feed the same
        /// local-to-remote handlers as top-level items.
        /// </summary>
        private void RegisterItemStack(ItemStack itemStack)
        {
            void OnCollectionChanged(object s, NotifyCollectionChangedEventArgs e)
                => OnLocalStackCollectionChanged(itemStack, e);

            itemStack.Stack.CollectionChanged += OnCollectionChanged;
            _stackCollectionHandlers[itemStack] = OnCollectionChanged;
            itemStack.StackItemPropertyChanged += OnLocalStackItemPropertyChanged;

            foreach (var item in itemStack.Stack)
            {
                item.PropertyChanged += OnLocalContentItemOrConnectionChanged;
                if (item is InkItem inkItem)
                {
                    inkItem.StrokesChanged += OnLocalContentItemOrConnectionChanged;
                }
            }
        }

        /// <summary>
        /// The reverse of RegisterItemStack. The collection handler is removed through the stored
        /// delegate, and nothing happens for a stack that has no stored handler.
        /// </summary>
        private void UnregisterItemStack(ItemStack itemStack)
        {
            foreach (var item in itemStack.Stack)
            {
                item.PropertyChanged -= OnLocalContentItemOrConnectionChanged;
                if (item is InkItem inkItem)
                {
                    inkItem.StrokesChanged -= OnLocalContentItemOrConnectionChanged;
                }
            }

            if (_stackCollectionHandlers.TryGetValue(itemStack, out var collectionHandler))
            {
                itemStack.Stack.CollectionChanged -= collectionHandler;
                _stackCollectionHandlers.Remove(itemStack);
            }
            itemStack.StackItemPropertyChanged -= OnLocalStackItemPropertyChanged;
        }

        /// <summary>
        /// An item can match more than one pattern, and each matching pattern adds its own
        /// subscription. Stacks also register their members.
        /// </summary>
        private void RegisterItemEvents(DataModelBase dataModelItem)
        {
            dataModelItem.PropertyChanged += OnLocalContentItemOrConnectionChanged;

            if (dataModelItem is ContentItem contentItem)
            {
                contentItem.ReactionsCollectionChanged += OnLocalContentItemOrConnectionChanged;
            }

            if (dataModelItem is InkItem inkItem)
            {
                inkItem.StrokesChanged += OnLocalContentItemOrConnectionChanged;
            }

            if (dataModelItem is ItemStack itemStack)
            {
                RegisterItemStack(itemStack);
            }
        }

        private void UnregisterItemEvents(DataModelBase dataModelItem)
        {
            dataModelItem.PropertyChanged -= OnLocalContentItemOrConnectionChanged;

            if (dataModelItem is ContentItem contentItem)
            {
                contentItem.ReactionsCollectionChanged -= OnLocalContentItemOrConnectionChanged;
            }

            if (dataModelItem is InkItem inkItem)
            {
                inkItem.StrokesChanged -= OnLocalContentItemOrConnectionChanged;
            }

            if (dataModelItem is ItemStack itemStack)
            {
                UnregisterItemStack(itemStack);
            }
        }

        /// <summary>
        /// Registration runs even when no queue is set, so tracking keeps up before sharing. New
        /// items are sent at consecutive indexes: two items inserted at index 3 go out as index 3
        /// and 4.
        /// </summary>
        private async void OnLocalContentItemsAndConnectionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e, int layer)
        {
            var newItems = e.NewItems?.Cast<DataModelBase>().ToList() ?? new List<DataModelBase>();
            var oldItems = e.OldItems?.Cast<DataModelBase>().ToList() ?? new List<DataModelBase>();
            newItems.ForEach(RegisterItemEvents);
            oldItems.ForEach(UnregisterItemEvents);

            if (RemoteQueue == null)
            {
                return;
            }

            int offset = 0;
            foreach (DataModelBase dataModelItem in newItems)
            {
                await SendAddItemAsync(dataModelItem, index: e.NewStartingIndex + offset, layer: layer);
                ++offset;
            }

            // Removing a stack also deletes each item it contains on the remote side, since those
            // items were sent as separate definitions.
            foreach (DataModelBase dataModelItem in oldItems)
            {
                await ProcessLocalChangeAsync(GetItemIdString(dataModelItem),
                    () =>
                {
                    RemoteQueue.SendDelete(GetItemIdGuid(dataModelItem));

                    if (dataModelItem is ItemStack stack)
                    {
                        stack.Stack.ForEach(si => RemoteQueue.SendDelete(GetItemIdGuid(si)));
                    }
                });
            }
        }
        
        /// <summary>
        /// A stack's members are sent before the stack itself, because the receiving
        /// AddItemsToItemStack can only pull in members that already exist. Members reuse the
        /// stack's id for the IsProcessing check and the stack's index and layer.
        /// </summary>
        private async Task SendAddItemAsync(DataModelBase item, int? index, int? layer)
        {
            if (item is ItemStack itemStack)
            {
                foreach (ContentItem stackItem in itemStack.Stack)
                {
                    await ProcessLocalChangeAsync(GetItemIdString(item),
                        () => RemoteQueue.SendAdd(stackItem.ToDefinition(), index: index, layer: layer));

                    // Images in item stacks must be uploaded explicitly
                    await TryUploadImage(stackItem, imageUrlHasChanged: false);
                }
            }

            await ProcessLocalChangeAsync(GetItemIdString(item),
                () => RemoteQueue.SendAdd(item.ToDefinition(), index: index, layer: layer));

            // Items referenced by ImageSource must be uploaded explicitly
            await TryUploadImage(item, imageUrlHasChanged: false);
        }

        /// <summary>
        /// Only ink items with a non-null ImageSource that does not start with data: or https: are
        /// uploaded. imageUrlHasChanged selects the upload overload that does not pass the item's
        /// GUID. The remote URI is cached against the local path, and ImageSource is then replaced.
        /// </summary>
        private async Task TryUploadImage(DataModelBase item, bool imageUrlHasChanged)
        {
            if (item is InkItem image)
            {
                // data and https sources are already remote and need no upload
                if (image.ImageSource?.StartsWith("data:") == false)
                {
                    if (image.ImageSource?.StartsWith("https:") == false)
                    {
                        await ProcessLocalChangeAsync(GetItemIdString(item),
                            async () =>
                            {
                                string localImageUrl = image.ImageSource;
                                try
                                {
                                    Uri newUri;
                                    if (imageUrlHasChanged)
                                    {
                                        newUri = await _remoteImageProcessingQueue.RemoteImageUploadAsync(localImageUrl);
                                    }
                                    else
                                    {
                                        newUri = await _remoteImageProcessingQueue.RemoteImageUploadAsync(image.GUID, localImageUrl);
                                    }

                                    await PersistenceBase.Cache.FileCache.AddToCacheAsync(newUri.ToString(),
                                        localImageUrl, _remoteConfig.MaxImageCache);

                                    // Setting ImageSource raises another local change that sends
                                    // the updated definition. The https: check above then skips a
                                    // second upload when the new URI uses that scheme.
                                    await _dispatcher.RunOnUiThreadAsyncIfNecessary(
                                            () => image.ImageSource = newUri.AbsoluteUri);
                                }
                                catch (UploadFailedException e) when (e.InnerException is IOException)
                                {
                                    System.Diagnostics.Trace.TraceError($"RemoteFlowAdapter::TryUploadImage: Failed to upload local image file '{image.ImageSource}'. Exception: {e}");
                                    TelemetryHelper.Instance.TrackException(e);
                                }
                            });
                    }
                }
            }
        }

        private void OnLocalStackItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnLocalContentItemOrConnectionChanged(sender, e);
        }

        /// <summary>
        /// The sender is the ItemStack, supplied by the closure in RegisterItemStack. Each new
        /// member is sent on layer -1 only if it is itself in Background, otherwise on 0. Removed
        /// members are deleted, and the stack's own definition is then updated.
        /// </summary>
        private async void OnLocalStackCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var newItems = e.NewItems?.Cast<DataModelBase>().ToList() ?? new List<DataModelBase>();
            var oldItems = e.OldItems?.Cast<DataModelBase>().ToList() ?? new List<DataModelBase>();
            foreach (var dataModelItem in newItems)
            {
                var layer = _session.DataModel.Background.Contains(dataModelItem) ? -1 : 0;
                await SendAddItemAsync(dataModelItem, index: null, layer: layer);
            }

            foreach (var dataModelItem in oldItems)
            {
                await ProcessLocalChangeAsync(GetItemIdString(dataModelItem),
                    () => RemoteQueue.SendDelete(GetItemIdGuid(dataModelItem)));
            }

            OnLocalContentItemOrConnectionChanged(sender, e);
        }

        /// <summary>
        /// Sends the full current definition for any property, reaction or stroke change. A change
        /// to ImageSource also triggers an upload. Senders without IHaveId map to the Guid.Empty
        /// id.
        /// </summary>
        private async void OnLocalContentItemOrConnectionChanged(object sender, EventArgs e)
        {
            await ProcessLocalChangeAsync(GetItemIdString(sender), async () =>
            {
                if (sender is DataModelBase item)
                {
                    RemoteQueue?.SendUpdate(item.ToDefinition());

                    if (e is PropertyChangedEventArgs { PropertyName: "ImageSource" })
                    {
                        await TryUploadImage(item, imageUrlHasChanged: true);
                    }
                }
            });
        }

        private async void OnLocalDocumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The page is pushed only while follow-me is on. The "CurrentPage" key matches the one
            // OnRemotePageChanged tracks, so an incoming page change is not sent back.
            if (IsFollowMeEnabled && e.PropertyName == "CurrentPage")
            {
                await ProcessLocalChangeAsync("CurrentPage", async () =>
                {
                    RemoteQueue?.SendUpdate(Task.FromResult(_session.DataModel.CurrentPage.ToDefinition()));
                    await Task.CompletedTask;
                });
            }

            if (e.PropertyName == "TiledBackground")
            {
                // Keyed by the tiled background GUID, the same id OnRemoteContentItemUpdated
                // checks for incoming background updates.
                await ProcessLocalChangeAsync(DataModelCollection.TiledBackgroundItemGuid.ToSchemaIdString(), async () =>
                {
                    await SendBackgroundChangedAsync().ConfigureAwait(false);
                });
            }
        }

        private static string GetItemIdString(object item) => GetItemIdGuid(item).ToSchemaIdString();

        /// <summary>
        /// Objects that are not IHaveId all share Guid.Empty, so they also share one IsProcessing
        /// key.
        /// </summary>
        private static Guid GetItemIdGuid(object item) => item is IHaveId iHaveId ? iHaveId.GUID : Guid.Empty;

        /// <summary>
        /// Does nothing when there is no tiled background image. pack: and https: paths are sent as
        /// they are, while other paths are uploaded first and replaced by the remote URI. The
        /// definition is sent even if an IOException-caused upload failure was swallowed.
        /// </summary>
        public async Task SendBackgroundChangedAsync()
        {
            if (_session.DataModel?.TiledBackground?.ImageSource != null)
            {
                var backgroundItem = _session.DataModel.TiledBackground;
                string path = backgroundItem.ImageSource;
                if (!path.StartsWith("pack:") && !path.StartsWith("https:"))
                {
                    try
                    {
                        var upload = await _remoteImageProcessingQueue.RemoteImageUploadAsync(path)
                            .ConfigureAwait(false);
                        await _dispatcher.RunOnUiThreadAsync(() =>
                            backgroundItem.ImageSource = upload.AbsoluteUri).ConfigureAwait(false);
                    }
                    catch (UploadFailedException e) when (e.InnerException is IOException)
                    {
                        System.Diagnostics.Trace.TraceError($"RemoteFlowAdapter::SendBackgroundChangedAsync: Failed to upload local image file '{path}'. Exception: {e}");
                        TelemetryHelper.Instance.TrackException(e);
                    }
                }

                RemoteQueue.SendUpdate(backgroundItem.ToDefinition());
            }
        }

        public bool IsFollowMeEnabled { get; set; }

        /// <summary>
        /// Local changes are dropped while no queue is set or while the same id is being applied
        /// from the network. Exceptions go to _exceptionHandler instead of propagating, which
        /// matters because most callers are async void.
        /// </summary>
        private async Task ProcessLocalChangeAsync(string itemId, Action action)
        {
            if (RemoteQueue == null) return;
            if (_networkChanges.IsProcessing(itemId)) return;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                await _exceptionHandler(ex);
            }
        }

        /// <summary>
        /// Async lambdas bind to this overload, so their awaited work, such as image uploads,
        /// finishes before the method returns.
        /// </summary>
        private async Task ProcessLocalChangeAsync(string itemId, Func<Task> action)
        {
            if (RemoteQueue == null) return;
            if (_networkChanges.IsProcessing(itemId)) return;
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                await _exceptionHandler(ex);
            }
        }

        private void OnRemoteQueueUploadStarted(object sender, MessageEventArgs messageEventArgs)
        {
            TelemetryHelper.Instance.TrackEvent(TelemetryEvents.RemoteQueue_UploadStarted);
        }

        private void OnRemoteQueueUploadCompleted(object sender, MessageEventArgs messageEventArgs)
        {
            TelemetryHelper.Instance.TrackEvent(TelemetryEvents.RemoteQueue_UploadCompleted);
        }

        /// <summary>
        /// Remote errors are handed to the shared exception handler, and its task is awaited on the
        /// UI thread.
        /// </summary>
        private void OnRemoteErrorOccurred(object sender, Exception e)
        {
            _exceptionHandler(e).BeginAwaitInUiThread(_dispatcher);
        }

        private void OnRemoteQueueConnectionStatusChanged(object sender, RemoteSessionConnectionStatus e)
        {
            // On each reconnect of a password-protected document, the document is authorized
            // again. The calling thread waits until that finishes.
            if (e == RemoteSessionConnectionStatus.Connected && !string.IsNullOrEmpty(_session.Session.Password))
            {
                Task.Run(() => Singleton<RemoteQueueFactory>.Instance.AuthorizeDocumentAsync(_remoteQueue.DocumentId, _session.Session.Password)).Wait();
            }

            TelemetryHelper.Instance.TrackEvent($"{TelemetryEvents.RemoteQueue_ConnectionStatusChanged}_{e}");
            // Connection state drives the commands' CanExecute, so the UI is asked to evaluate it
            // again on the dispatcher thread.
            _dispatcher.InvokeAsync(() => { _commandNotifyer.CanExecuteChanged(); });
        }

        /// <summary>
        /// Searches the active page including stack members but not the background. This is the
        /// resolver every ToModel and Update call receives.
        /// </summary>
        private ContentItem FindContentItemByGuid(Guid id)
        {
            return _session.ActiveViewModel.GetContentItemByGUID(id, includeBackground: false, includeStackedItems: true);
        }

        /// <summary>
        /// Excludes stack members, so AddItemsToItemStack only pulls in items that are still
        /// top-level on the page.
        /// </summary>
        private ContentItem FindContentItemByGuidExcludeStackContent(Guid id)
        {
            return _session.ActiveViewModel.GetContentItemByGUID(id, includeBackground: false, includeStackedItems: false);
        }

        private ItemConnection FindItemConnectionByGuid(Guid id)
        {
            return _session.ActiveDataModel.Connections.FirstOrDefault(c => c.GUID == id);
        }

        private ItemStack FindItemStackContainingContentItem(ContentItem item)
        {
            return _session.ActiveDataModel.Items.OfType<ItemStack>().FirstOrDefault(s => s.Stack.Contains(item));
        }

        /// <summary>
        /// Checks only direct members of each top-level stack on the active page.
        /// </summary>
        private ItemStack FindItemStackContainingContentItem(Guid itemId)
        {
            return _session.ActiveDataModel.Items.OfType<ItemStack>().FirstOrDefault(s => s.Stack.GetByGUID(itemId, includeStackedItems: false) != null);
        }

        private bool IsBackgroundItem(ContentItem item)
        {
            // Includes items nested in background stacks.
            return _session.DataModel.Background.GetByGUID(item.GUID, includeStackedItems: true) != null;
        }

        /// <summary>
        /// Remote additions run on the UI thread, tracked by the item's id. They are batched in
        /// history under the undefined user, so they are grouped apart from the local user's edits.
        /// Types other than content items and connections are ignored.
        /// </summary>
        private void OnRemoteItemAdded(object sender, RemoteQueue.ItemChangedEventArgs e)
        {
            _dispatcher.BeginRunOnUiThread(() =>
            {
                _networkChanges.Track(e.Item.Id, () =>
                {
                    _historyManager.BeginBatch(UserContext.SwitchToUndefinedUser());
                    try
                    {
                        switch (e.Item)
                        {
                            case null:
                                break;
                            case FlowContentItemDefinition flowContentItem:
                                OnRemoteContentItemAdded(flowContentItem, e.Index, e.Layer);
                                break;
                            case FlowItemConnectionDefinition flowItemConnection:
                                OnRemoteItemConnectionAdded(flowItemConnection, e.Index, e.Layer);
                                break;
                        }
                    }
                    finally
                    {
                        _historyManager.EndBatch(InteractingUser.UndefinedUser);
                    }
                });
            });
        }

        private void OnRemoteContentItemAdded(FlowContentItemDefinition flowContentItem, int? index, int? layer)
        {
            // An unexpected layer is only logged. AddContentItem still places it, and any value
            // other than -1 lands in the page items.
            if (layer.HasValue && layer != -1 && layer != 0)
            {
                System.Diagnostics.Trace.TraceWarning($"RemoteFlowAdapter::OnRemoteItemConnectionAdded: Unsupported data: Content item {flowContentItem.Id} has layer {layer} which is not supported yet");
            }

            AddContentItem(flowContentItem, index, layer);
        }

        /// <summary>
        /// A stack collects its members before it is inserted, because AddItemsToItemStack returns
        /// early once a stack with that GUID is already in Items. Definitions that ToModel does not
        /// turn into a ContentItem are ignored.
        /// </summary>
        private void AddContentItem(FlowContentItemDefinition flowContentItem, int? index, int? layer)
        {
            if (flowContentItem.ToModel(FindContentItemByGuid) is ContentItem contentItem)
            {
                if (flowContentItem is FlowItemStackDefinition flowItemStackDefinition)
                {
                    AddItemsToItemStack(flowItemStackDefinition, (ItemStack)contentItem);
                }

                if (layer == -1)
                {
                    _session.DataModel.Background.InsertSafe(index, contentItem);
                }
                else
                {
                    _session.ActiveDataModel.Items.InsertSafe(index, contentItem);
                }
            }
        }

        private void OnRemoteItemConnectionAdded(FlowItemConnectionDefinition flowItemConnection, int? index, int? layer)
        {
            if (layer.HasValue && layer != 0)
            {
                System.Diagnostics.Trace.TraceWarning($"RemoteFlowAdapter::OnRemoteItemConnectionAdded: Unsupported data: ItemConnection {flowItemConnection.Id} has layer {layer} which is not supported yet");
            }

            // Connections always go to the active page. A definition that does not convert to an
            // ItemConnection is ignored.
            if (flowItemConnection.ToModel(FindContentItemByGuid) is ItemConnection itemConnection)
            {
                _session.ActiveDataModel.Connections.InsertSafe(index, itemConnection);
            }
        }

        /// <summary>
        /// Same threading, tracking and history batching as OnRemoteItemAdded. Page definitions are
        /// also handled here, besides content items and connections.
        /// </summary>
        private void OnRemoteItemUpdated(object sender, RemoteQueue.ItemChangedEventArgs e)
        {
            _dispatcher.BeginRunOnUiThread(() =>
            {
                _networkChanges.Track(e.Item.Id, () =>
                {
                    _historyManager.BeginBatch(UserContext.SwitchToUndefinedUser());
                    try
                    {
                        switch (e.Item)
                        {
                            case null:
                                break;
                            case FlowContentItemDefinition flowContentItemDefinition:
                                OnRemoteContentItemUpdated(flowContentItemDefinition, e.Index, e.Layer);
                                break;
                            case FlowItemConnectionDefinition flowItemConnectionDefinition:
                                OnRemoteItemConnectionUpdated(flowItemConnectionDefinition);
                                break;
                            case PageDefinition page:
                                OnRemotePageChanged(page);
                                break;
                        }
                    }
                    finally
                    {
                        _historyManager.EndBatch(InteractingUser.UndefinedUser);
                    }
                });
            });
        }

        /// <summary>
        /// The tiled background is replaced, never updated in place. An ImageItem is wrapped into
        /// an InkItem, and other types fall through to the normal lookup. Updates for unknown ids
        /// are reported to telemetry and otherwise dropped.
        /// </summary>
        private async void OnRemoteContentItemUpdated(FlowContentItemDefinition flowContentItemDefinition, int? index, int? layer)
        {
            Guid id = Guid.Parse(flowContentItemDefinition.Id);

            if (id == DataModelCollection.TiledBackgroundItemGuid)
            {
                if (flowContentItemDefinition.ToModel(FindContentItemByGuid) is InkItem inkItemBackground)
                {
                    _session.DataModel.TiledBackground = inkItemBackground;
                    await _session.ShowBackgroundImageAsync();
                    return;
                }
                if (flowContentItemDefinition.ToModel(FindContentItemByGuid) is ImageItem imageItemBackground)
                {
                    _session.DataModel.TiledBackground = new InkItem(imageItemBackground);
                    await _session.ShowBackgroundImageAsync();
                    return;
                }
            }

            if (FindContentItemByGuid(id) is { } item)
            {
                // A null layer means the layer is unchanged. For example, an item in Background
                // that arrives with layer 0 gives true != false, so it is removed and added again
                // among the page items.
                bool? layerChanged = layer != null ? IsBackgroundItem(item) != (layer == -1) : null;
                if (true == layerChanged)
                {
                    RemoveContentItem(item.GUID);
                    AddContentItem(flowContentItemDefinition, index, layer);
                }
                else
                {
                    var stack = FindItemStackContainingContentItem(item);
                    if (stack != null)
                    {
                        // The update also runs under the stack's id, so the member's change is not
                        // echoed as a local change of the stack.
                        _networkChanges.Track(stack.GUID.ToSchemaIdString(), () => item.Update(flowContentItemDefinition, FindContentItemByGuid));
                    }
                    else
                    {
                        item.Update(flowContentItemDefinition, FindContentItemByGuid);
                    }

                    if (flowContentItemDefinition is FlowItemStackDefinition stackDefinition)
                    {
                        AddItemsToItemStack(stackDefinition, (ItemStack)item, update: true);
                    }
                }
            }
            else
            {
                // race conditions promote this state to be happen. A flow item might be 
                // updated as soon as a document is read in while it isn't added yet
                Telemetry.TelemetryHelper.Instance.TrackException(new RemoteFlowAdapterException(
                    $"Received update for non-existent item {flowContentItemDefinition.Id} of type "
                    + $"{flowContentItemDefinition.GetType()}. Document: {RemoteQueue.DocumentId}"));
            }
        }

        /// <summary>
        /// Moves each GUID listed in the definition that is not yet in the stack from the top-level
        /// items into the stack. Each move is tracked under the moved item's id, so the local
        /// removal is not sent as a delete. GUIDs that cannot be found are logged and skipped.
        /// </summary>
        private void AddItemsToItemStack(FlowItemStackDefinition stackDefinition, ItemStack itemStack, bool update = false)
        {
            // When the stack is being added and is already in Items, this returns without doing
            // anything. AddContentItem calls this before inserting the stack, so a first add
            // always proceeds.
            if (!update && _session.ActiveDataModel.Items.GetByGUID(itemStack.GUID) != null)
            {
                // don't add it twice if we update the item stack
                return;
            }

            var itemsToStack = stackDefinition.Stack
                .Where(guidString => itemStack.Stack.GetByGUID(Guid.Parse(guidString), includeStackedItems: false) == null)
                .Select(guidString => FindContentItemByGuidExcludeStackContent(Guid.Parse(guidString)));
            foreach (var itemToStack in itemsToStack)
            {
                if (itemToStack == null)
                {
                    System.Diagnostics.Trace.TraceWarning($"RemoteFlowAdapter: Tried to add an item to stack {itemStack.GUID} that does not exist in the current data model");
                    continue;
                }

                _networkChanges.Track(itemToStack.GUID.ToSchemaIdString(), () =>
                {
                    _session.ActiveDataModel.Items.Remove(itemToStack);
                    if (!itemStack.Stack.Contains(itemToStack))
                    {
                        itemStack.Stack.Add(itemToStack);
                    }
                });
            }
        }

        private void OnRemoteItemConnectionUpdated(FlowItemConnectionDefinition flowItemConnectionDefinition)
        {
            if (FindItemConnectionByGuid(Guid.Parse(flowItemConnectionDefinition.Id)) is { } itemConnection)
            {
                itemConnection.Update(flowItemConnectionDefinition, FindContentItemByGuid);
            }
            else
            {
                System.Diagnostics.Trace.TraceWarning($"RemoteFlowAdapter: Tried to update a connection {flowItemConnectionDefinition.Id} that does not exist in the current data model");
            }
        }

        /// <summary>
        /// Posted to the dispatcher once more and tracked under "CurrentPage", the key
        /// OnLocalDocumentPropertyChanged uses. The remote page is applied whether or not follow-me
        /// is enabled.
        /// </summary>
        private void OnRemotePageChanged(PageDefinition e)
        {
            _dispatcher.BeginRunOnUiThread(() =>
            {
                _networkChanges.Track("CurrentPage", () =>
                {
                    _session.DataModel.CurrentPage = (PageModel)e.ToModel(FindContentItemByGuid);
                });
            });
        }

        /// <summary>
        /// Tries content items first, including stack members and background items, and falls back
        /// to connections. An id that matches nothing is only logged.
        /// </summary>
        private void OnRemoteItemDeleted(object sender, RemoteQueue.ItemDeletedEventArgs e)
        {
            _dispatcher.BeginRunOnUiThread(() => _networkChanges.Track(e.Id.ToSchemaIdString(), () =>
            {
                _historyManager.BeginBatch(UserContext.SwitchToUndefinedUser());
                try
                {
                    if (RemoveContentItem(e.Id) == false)
                    {
                        bool removed = false;
                        var itemConnection = FindItemConnectionByGuid(e.Id);
                        if (itemConnection != null)
                        {
                            removed = _session.ActiveDataModel.Connections.Remove(itemConnection);
                        }

                        if (!removed)
                        {
                            System.Diagnostics.Trace.TraceInformation($"RemoteFlowAdapter: Tried to remove {e.Id} but failed to find it");
                        }
                    }
                }
                finally
                {
                    _historyManager.EndBatch(InteractingUser.UndefinedUser);
                }
            }));
        }

        private bool RemoveContentItem(Guid id)
        {
            // Removing a stack member runs under the stack's id as well, so the stack's local
            // collection change is not sent back.
            var stack = FindItemStackContainingContentItem(id);
            if (stack != null)
            {
                var result = false;
                _networkChanges.Track(stack.GUID.ToSchemaIdString(), () => { result = RemoveItemFromItemsAndBackground(); });
                return result;
            }

            return RemoveItemFromItemsAndBackground();

            bool RemoveItemFromItemsAndBackground()
            {
                // Page items are searched before the background, and the first match removes only
                // one item.
                return _session.ActiveDataModel.Items.RemoveByGUID(id, includeStackedItems: true)
                       || _session.DataModel.Background.RemoveByGUID(id, includeStackedItems: true);
            }
        }

        /// <summary>
        /// Undo history is off during the replay, so replayed operations cannot be undone. The
        /// error list is emptied and parse errors are collected until the replay completes.
        /// </summary>
        private void OnReplayStarted(object sender, ulong? expectedMessages)
        {
            _historyManager.IsActivated = false;
            _parsingErrorsDuringReplay.Clear();
            RemoteQueue.ParsingErrorOccured += RemoteQueue_ParsingErrorOccured;
        }

        private void OnReplayComplete(object sender, EventArgs e)
        {
            // Unhooked on the queue's thread, before the UI work is queued, so later parse errors
            // are not added to this replay's count.
            RemoteQueue.ParsingErrorOccured -= RemoteQueue_ParsingErrorOccured;
            _dispatcher.BeginRunOnUiThread(() =>
            {
                _historyManager.IsActivated = true;
                _historyManager.UnregisterHistoryManager();
                // History is reactivated after the replay and re-registered, which leaves empty
                // undo and redo stacks. Any parse errors produce one warning with the count and
                // the log file location, plus one telemetry record.
                _historyManager.RegisterHistoryManager(); // two-step unregister/register to get a clean undo/redo stack
                if (_parsingErrorsDuringReplay.Count > 0)
                {
                    _userNotification.ShowWarningAsync(string.Format(CommonTx.RemoteDocument_Warning_Message_We_received_,
                        _parsingErrorsDuringReplay.Count, TraceLoggingHelper.Instance.LogFileUri), 
                        CommonTx.RemoteDocument_Warning_Title_Document_warning);
                    TelemetryHelper.Instance.TrackException(new ApplicationException($"ParsingErrors; DocumentId={RemoteQueue?.DocumentId}; ParsingErrors={_parsingErrorsDuringReplay.Count}"));
                    _parsingErrorsDuringReplay.Clear();
                }
            });
        }

        private void RemoteQueue_ParsingErrorOccured(object sender, Exception e)
        {
            _parsingErrorsDuringReplay.Add(e);
        }

        /// <summary>
        /// Disposes the history manager that was passed in. Setting RemoteQueue to null runs the
        /// full teardown, and the factory callback is cleared last.
        /// </summary>
        public void Dispose()
        {
            _historyManager?.Dispose();
            if (RemoteQueue != null)
            {
                RemoteQueue.UnsentCountChanged -= OnRemoteQueueUnsentCountChanged;
                RemoteQueue = null;
            }

            _remoteConfig?.Dispose();
            Singleton<RemoteSessionFactory>.Instance.RefreshAuthTokenAndAutorizeDocumentAsync = null;
        }

        /// <summary>
        /// Sends the given page when a queue is set. Unlike the CurrentPage handler, this check is
        /// independent of IsFollowMeEnabled and of the change tracker.
        /// </summary>
        public void SendPageUpdate(PageModel currentPage)
        {
            RemoteQueue?.SendUpdate(currentPage.ToDefinition());
        }
    }
}
