/*
 * Runs RemoteQueueFactory and RemoteQueue against an in-process ImageStoreServer that each test
 * reaches through a Remote.config written into its own temporary folder. A test creates a board
 * through the factory, opens it again as a second client where it needs one, records each queue's
 * add, update and delete events with Record, and polls the records with WaitUntil. Other tests
 * stop the server and start a new one on the same port, raise the server's minimum client version,
 * or put AnswerLosingProxy between client and server. Dispose stops the server and sets the static
 * configuration file name back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CollaborationServer;
using FlowInterop;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using RemoteCollaboration;
using RemoteCollaboration.CollaborationSchema;
using RemoteCollaboration.ViewModel;
using Xunit;

namespace Tests.Pinboard
{
    /// <summary>
    /// Pinboard's live collaboration as far as it loads under Mono: RemoteFlowAdapter and RemotePaperAdapter need
    /// Pinboard's ViewModel and Paper's page model, which hold PresentationCore types, so the tests take the calls
    /// the adapters make (the RemoteQueueFactory, RemoteQueue and the board items' definitions) against the
    /// collaboration server stand-in, reached through the configuration file the tests write.
    /// </summary>
    public class CollaborationTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance, named with a GUID, so tests never share a configuration
        /// file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "galrotix-pinboard-collaboration-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each test instance starts its own server; its Address goes into the configuration file
        /// below.
        /// </summary>
        private readonly ImageStoreServer _server = new ImageStoreServer();
        private readonly RemoteQueueFactory _factory = new RemoteQueueFactory();

        public CollaborationTests()
        {
            SemanticTypes.Initialize();
            Directory.CreateDirectory(_folder);
            // The file name is static, so it stays set for every later factory call until Dispose
            // restores it.
            RemoteConfiguration.ConfigFileName = Path.Combine(_folder, "Remote.config");
            // Points the CollaborationServer setting at this test's server; the factory calls in
            // the tests reach that server through it.
            File.WriteAllText(RemoteConfiguration.ConfigFileName,
                "<configuration><appSettings><add key=\"CollaborationServer\" value=\"" + _server.Address + "\" /></appSettings></configuration>");
        }

        public void Dispose()
        {
            _server.Dispose();
            // Restores the static name, so code running after this test does not look for a file
            // in the deleted folder.
            RemoteConfiguration.ConfigFileName = "Remote.config";
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Unlike the base class's WaitFor, the loop awaits instead of blocking and does not assert
        /// inside; after 15 seconds it checks the condition once more, so a timeout fails on the
        /// condition itself.
        /// </summary>
        private static async Task WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(15))
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// The changes a queue receives, in order, as RemoteFlowAdapter's handlers get them.
        /// </summary>
        private static ConcurrentQueue<object> Record(RemoteQueue queue)
        {
            // Entries are tuples of action and payload, kept in arrival order; the concurrent
            // queue takes events raised from the queue's own threads.
            var received = new ConcurrentQueue<object>();
            queue.ItemAdded += (s, e) => received.Enqueue(("Add", e.Item));
            queue.ItemUpdated += (s, e) => received.Enqueue(("Update", e.Item));
            // A delete records only the id, so Items skips these entries and tests look for them
            // with Contains.
            queue.ItemDeleted += (s, e) => received.Enqueue(("Delete", e.Id));
            return received;
        }

        [Fact]
        public async Task Share_GivesAFlowLink_ThatOpensTheBoardThroughTheOpenPage_AndAsALink()
        {
            // ShareSession → RemoteFlowAdapter.StartShareSession → DoCreateRemoteSession, which makes the board's link.
            using (RemoteQueue shared = await _factory.CreateAsync("secret", "Retro"))
            {
                // The server keeps the board under the created document id, with the title passed
                // to CreateAsync.
                Assert.Equal("Retro", _server.Documents[shared.DocumentId].Title);
                // The link the share hands out is the Flow-scheme URL of the document id.
                string link = DocumentUrl.Create(DocumentUrl.Schemes.Flow, shared.DocumentId).ToString();

                // The open page's Open button checks the id the user typed and hands its link to QuickOpen, which
                // takes it (OnQuickOpen) as it takes a link given to the app, and opens it (DoOpenRemoteSession).
                var quickOpen = new RecordingCommand();
                // The page is given the recording command in place of QuickOpen and the factory's
                // own open check; it gets the id in its dashed form, as a user would type it.
                var page = new OpenOnlineDocumentViewModel(quickOpen, _factory.CheckCanOpenDocument)
                {
                    DocumentId = new DocumentUrl(link).DocumentIdWithDashes
                };
                // Open finishes asynchronously, so the test waits until the command has received
                // its parameter.
                page.Open.Execute(null);
                await WaitUntil(() => quickOpen.Parameter != null);
                // The board was created with the password "secret", so the check reports that a
                // password is needed.
                Assert.Equal(OpenOnlineDocumentViewModel.CanOpenDocumentResult.PasswordRequired, page.CheckResult);
                // The command receives the same link that was built from the document id.
                Assert.Equal(link, quickOpen.Parameter);
                Assert.True(DocumentUrl.IsValidUrl(quickOpen.Parameter, DocumentUrl.Schemes.Flow));

                string documentId = new DocumentUrl(quickOpen.Parameter).DocumentId;
                Assert.True(await _factory.IsPasswordRequired(documentId));
                // Opening with the right password returns the board under its title.
                using (RemoteQueue opened = await _factory.OpenAsync(documentId, "secret"))
                {
                    Assert.Equal("Retro", opened.DocumentMetadata.DocumentName);
                }
            }
        }

        [Fact]
        public async Task Open_AnswersAMissingPasswordAsAWrongOne_OnWhichTheOpenLoopAsksForIt()
        {
            // DoOpenRemoteSession tries the stored password or none, and asks the user on InvalidPasswordException.
            using (RemoteQueue shared = await _factory.CreateAsync("secret", "Retro"))
            {
                // No password and a wrong one fail with the same exception, so the open loop
                // treats both by asking the user.
                await Assert.ThrowsAsync<InvalidPasswordException>(() => _factory.OpenAsync(shared.DocumentId, null));
                await Assert.ThrowsAsync<InvalidPasswordException>(() => _factory.OpenAsync(shared.DocumentId, "guess"));
            }
        }

        [Fact]
        public async Task TwoClients_SeeEachOthersAddsUpdatesAndDeletes_WithoutTheirOwnEcho()
        {
            // Created without a password, so the second client opens it with null.
            using (RemoteQueue a = await _factory.CreateAsync(null, "Board"))
            using (RemoteQueue b = await _factory.OpenAsync(a.DocumentId, null))
            {
                // Recording is attached before StartAsync, so no event raised at start is missed.
                var atA = Record(a);
                var atB = Record(b);
                await a.StartAsync();
                await b.StartAsync();

                // A adds a note, B a note and a connection between the two, as the adapter sends them.
                var note = new ImageItem { Width = 40 };
                // The first note is sent at index 0 on layer 0.
                a.SendAdd(note.ToDefinition(), index: 0, layer: 0);
                await WaitUntil(() => Items(atB, "Add").Any());
                var other = new ImageItem();
                var connection = new ItemConnection(note, other);
                b.SendAdd(other.ToDefinition());
                b.SendAdd(connection.ToDefinition());
                // Waits for the connection at A, the last of B's two adds.
                await WaitUntil(() => Items(atA, "Add").OfType<FlowItemConnectionDefinition>().Any());

                note.Width = 80;
                // The update and the delete are sent right after each other; B is expected to get
                // both, as its Update record is read below.
                a.SendUpdate(note.ToDefinition());
                a.SendDelete(note.GUID);
                await WaitUntil(() => atB.Contains(("Delete", note.GUID)));

                // FlowContentItemDefinition.ToModel cannot be compiled under Mono (its ink branch makes
                // PresentationCore strokes), so the note is made here and given the values as ToModel gives them.
                var addedNote = (FlowContentItemDefinition)Items(atB, "Add").First();
                // The received definition carries the image type and the note's GUID as a schema
                // id string.
                Assert.Equal(FlowContentItemDefinition.ImageType, addedNote.ItemType);
                Assert.Equal(note.GUID.ToSchemaIdString(), addedNote.Id);
                var received = new ImageItem();
                // The resolver returns null for every id, which is enough for a note that refers
                // to no other item.
                received.Update(addedNote, id => null);
                Assert.Equal(40, received.Width);
                // The update carries the new width, so the same model goes from 40 to 80.
                received.Update((FlowContentItemDefinition)Items(atB, "Update").First(), id => null);
                Assert.Equal(80, received.Width);

                var connectionItem = Items(atA, "Add").OfType<FlowItemConnectionDefinition>().First();
                // The resolver maps the note's GUID to the note and any other id to the second
                // item, which is enough to rebuild the connection between them.
                var receivedConnection = (ItemConnection)connectionItem.ToModel(id => id == note.GUID ? note : other);
                Assert.Equal(connection.GUID, receivedConnection.GUID);

                // Nobody got their own changes back; the server keeps B's two items, A's note is gone.
                await Task.Delay(2 * (int)RemoteQueue.PollInterval.TotalMilliseconds);
                // A never received its own note, neither as an add nor as an update.
                Assert.DoesNotContain(note.GUID.ToSchemaIdString(), Items(atA, "Add").Concat(Items(atA, "Update")).Select(i => i.Id));
                Assert.DoesNotContain(other.GUID.ToSchemaIdString(), Items(atB, "Add").Select(i => i.Id));
                // The server holds B's item and the connection; A's note was deleted.
                Assert.Equal(new[] { connection.GUID.ToSchemaIdString(), other.GUID.ToSchemaIdString() }.OrderBy(i => i),
                    _server.Documents[a.DocumentId].Items.Keys.OrderBy(i => i));
            }
        }

        // The items a client received with the action, in order.
        private static IEnumerable<ModelDefinition> Items(ConcurrentQueue<object> received, string action)
        {
            // Only tuples built with a ModelDefinition pass the type filter, so delete entries,
            // which hold an id, are dropped.
            return received.OfType<(string, ModelDefinition)>().Where(e => e.Item1 == action).Select(e => e.Item2);
        }

        [Fact]
        public async Task FollowMe_ThePresentersPageReachesTheOtherClient()
        {
            using (RemoteQueue presenter = await _factory.CreateAsync(null, "Board"))
            using (RemoteQueue follower = await _factory.OpenAsync(presenter.DocumentId, null))
            {
                // Only the follower is recorded and started, since the test checks just what it
                // receives.
                var atFollower = Record(follower);
                await follower.StartAsync();

                // SwitchFollowMeMode → RemoteFlowAdapter.SendPageUpdate(current page).
                presenter.SendUpdate(new PageModel(2, 1, "Ideas").ToDefinition());

                // Exactly one event is expected: the page update.
                await WaitUntil(() => atFollower.Count == 1);
                var (_, page) = ((string, ModelDefinition))atFollower.Single();
                // The received page is expected to equal a page with the same two numbers and no
                // name.
                Assert.Equal(new PageModel(2, 1, null), ((PageDefinition)page).ToModel(null));
            }
        }

        [Fact]
        public async Task WhileTheServerIsAway_ChangesWaitAndTheIconSaysReconnecting_WhenItIsBackTheyAreSent()
        {
            // The port is kept so the replacement server answers at the address the configuration
            // file already names.
            int port = new Uri(_server.Address).Port;
            using (RemoteQueue a = await _factory.CreateAsync(null, "Board"))
            using (var status = new RemoteQueueStatusViewModel(a))
            {
                // RemoteFlowAdapter hands each ErrorOccured to MainWindow's message box.
                var errors = new ConcurrentQueue<Exception>();
                a.ErrorOccured += (s, e) => errors.Enqueue(e);
                await a.StartAsync();
                // After start the status shows Connected while the server is up.
                Assert.Equal(RemoteQueueStatusViewModel.QueueStatus.Connected, status.Status);
                _server.Dispose();

                // Both adds are made while the server is down.
                a.SendAdd(new ImageItem().ToDefinition());
                a.SendAdd(new ImageItem().ToDefinition());
                await WaitUntil(() => status.Status == RemoteQueueStatusViewModel.QueueStatus.Reconnecting);
                // Four more poll intervals show the changes stay unsent while the queue keeps
                // reconnecting, without raising any error.
                await Task.Delay(4 * (int)RemoteQueue.PollInterval.TotalMilliseconds);
                Assert.Equal(2, a.UnsentCount);
                // The status text includes the number of unsent changes, here 2.
                Assert.Contains("2", status.StatusString);
                Assert.Empty(errors);

                using (var back = new ImageStoreServer(port))
                {
                    // Once the server is back, both changes are sent and the status returns to
                    // Connected.
                    await WaitUntil(() => a.UnsentCount == 0 && status.Status == RemoteQueueStatusViewModel.QueueStatus.Connected);
                    using (RemoteQueue b = await _factory.OpenAsync(a.DocumentId, null))
                    {
                        var atB = Record(b);
                        await b.StartAsync();
                        // A second client sees exactly the two items right after starting, so each
                        // change was stored once.
                        Assert.Equal(2, atB.Count);
                    }
                }
            }
        }

        [Fact]
        public async Task Share_ByAClientOlderThanTheServerAccepts_IsRefusedAsUpgradeRequired()
        {
            // StartShareSession → DoCreateRemoteSession → CreateAsync; its InvalidVersionException is the
            // "upgrade required" message.
            _server.MinimumClientVersion = new Version(int.MaxValue, 0);

            await Assert.ThrowsAsync<InvalidVersionException>(() => _factory.CreateAsync(null, "Board"));
            // A refused create leaves no document on the server.
            Assert.Empty(_server.Documents);
        }

        [Fact]
        public async Task AChangeWhosePostIsStoredButAnsweredAsFailed_IsSentAgain_AndKeptOnce()
        {
            string documentId;
            // The board is created directly against the server, and that queue is disposed before
            // the proxy is used.
            using (RemoteQueue created = await _factory.CreateAsync(null, "Board"))
            {
                documentId = created.DocumentId;
            }

            using (var proxy = new AnswerLosingProxy(_server.Address))
            {
                // Rewrites the configuration to the proxy's address; the next OpenAsync is
                // expected to go through the proxy.
                File.WriteAllText(RemoteConfiguration.ConfigFileName,
                    "<configuration><appSettings><add key=\"CollaborationServer\" value=\"" + proxy.Address + "\" /></appSettings></configuration>");
                using (RemoteQueue a = await _factory.OpenAsync(documentId, null))
                {
                    a.SendAdd(new ImageItem().ToDefinition());
                    // The queue keeps the change until it is answered with success, so it is
                    // posted again after the 504; AnswerLost shows the 504 was actually sent.
                    await WaitUntil(() => a.UnsentCount == 0);
                    Assert.True(proxy.AnswerLost);
                }

                using (RemoteQueue b = await _factory.OpenAsync(documentId, null))
                {
                    var atB = Record(b);
                    await b.StartAsync();
                    // Opened again through the proxy, a fresh client sees the item once, although
                    // the server stored it on both posts.
                    Assert.Single(atB);
                }
            }
        }

        /// <summary>
        /// Passes requests on to the server, but answers the first posted message, once the server has stored it,
        /// with 504 Gateway Timeout, as a gateway that lost the server's answer would. (Mono's
        /// HttpListenerResponse.Abort does not make the client's request fail, so it cannot stand for a reset.)
        /// </summary>
        private sealed class AnswerLosingProxy : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly HttpClient _client = new HttpClient();
            private readonly string _target;
            /// <summary>
            /// A one-shot flag: 0 until the first message POST, then 1; read and set only through
            /// Interlocked.Exchange and the AnswerLost check.
            /// </summary>
            private int _answerLost;

            public AnswerLosingProxy(string target)
            {
                _target = target;
                // Binding port 0 lets the system pick a free port, which is released again for
                // HttpListener to take.
                var freePort = new TcpListener(IPAddress.Loopback, 0);
                freePort.Start();
                Address = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port + "/";
                freePort.Stop();
                _listener.Prefixes.Add(Address);
                _listener.Start();
                // The serve loop runs in the background until Dispose closes the listener.
                Task.Run(ServeAsync);
            }

            public string Address { get; }

            public bool AnswerLost => _answerLost == 1;

            public void Dispose()
            {
                // Closing the listener makes the pending GetContextAsync throw, and the loop ends
                // on one of the caught exceptions.
                _listener.Close();
                _client.Dispose();
            }

            private async Task ServeAsync()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                        return;
                    }

                    var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), _target + context.Request.RawUrl.TrimStart('/'));
                    if (context.Request.HasEntityBody)
                    {
                        using (var body = new MemoryStream())
                        {
                            await context.Request.InputStream.CopyToAsync(body);
                            request.Content = new ByteArrayContent(body.ToArray());
                        }
                    }

                    // The request always reaches the server before the answer is chosen, so the
                    // message whose answer is lost is already stored.
                    using (HttpResponseMessage answer = await _client.SendAsync(request))
                    {
                        // Exchange returns the old value, so only the first matching POST gets the
                        // 504 even if requests overlap; every later one passes through.
                        if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath.EndsWith("/messages")
                            && Interlocked.Exchange(ref _answerLost, 1) == 0)
                        {
                            context.Response.StatusCode = 504;
                        }
                        else
                        {
                            // Other requests get the server's status and body unchanged.
                            context.Response.StatusCode = (int)answer.StatusCode;
                            byte[] content = await answer.Content.ReadAsByteArrayAsync();
                            await context.Response.OutputStream.WriteAsync(content, 0, content.Length);
                        }
                        // Closing the response sends it to the client.
                        context.Response.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Stands in for QuickOpen and keeps the last parameter it was given.
        /// </summary>
        private class RecordingCommand : ICommand
        {
            /// <summary>
            /// Nothing subscribes or needs telling, since CanExecute always returns true.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public string Parameter { get; private set; }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                // The page passes a CommandParameterObject; its Parameter holds the link.
                Parameter = ((global::InputFramework.MultiUserControls.Utilities.CommandParameterObject)parameter).Parameter;
            }
        }
    }
}
