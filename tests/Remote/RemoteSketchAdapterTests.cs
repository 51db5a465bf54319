/*
 * Runs the remote sketch adapter end to end on one randomly named document. Each test writes a
 * configuration file that points either at an in-process server or at a loopback port where
 * nothing listens. It then changes a whiteboard model and polls until the other client, the server
 * or the queue shows the result. The static RemoteConfiguration.ConfigFileName is process-wide
 * state: the constructor points it into this test's temporary folder, and Dispose restores it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Media;
using CollaborationServer;
using Qualadex;
using Qualadex.Model;
using Qualadex.Utilities;
using RemoteCollaboration;
using RemoteCollaboration.CollaborationSchema;
using Xunit;

namespace Tests.Remote
{
    // Qualadex's remote adapter against the collaboration server stand-in, reached through the
    // configuration file the tests write. The adapters are opened off the test's synchronization
    // context, so received changes are applied on the queue's worker threads.
    public class RemoteSketchAdapterTests : IDisposable
    {
        /// <summary>
        /// Each test gets a new instance, so each test gets its own folder, which Dispose deletes
        /// with everything in it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "galrotix-sketch-remote-" + Guid.NewGuid().ToString("N"));
        private readonly ImageStoreServer _server = new ImageStoreServer();
        /// <summary>
        /// Every adapter and queue in one test uses this id, so they all meet on the same document.
        /// </summary>
        private readonly string _document = Guid.NewGuid().ToString("N");

        public RemoteSketchAdapterTests()
        {
            Directory.CreateDirectory(_folder);
            // This must be set before Configure writes the file and before any adapter or queue
            // reads the configuration.
            RemoteConfiguration.ConfigFileName = Path.Combine(_folder, "Remote.config");
            Configure(_server.Address);
        }

        public void Dispose()
        {
            _server.Dispose();
            // The server is disposed first, then the name is restored so that nothing later reads
            // from the folder deleted on the next line.
            RemoteConfiguration.ConfigFileName = "Remote.config";
            Directory.Delete(_folder, true);
        }

        private static void Configure(string server)
        {
            // The address is pasted into the XML unescaped, so it must contain no quotes or XML
            // markup characters.
            File.WriteAllText(RemoteConfiguration.ConfigFileName,
                "<configuration><appSettings><add key=\"CollaborationServer\" value=\"" + server + "\" /></appSettings></configuration>");
        }

        private async Task<(RemoteSketchAdapter, SimpleWhiteboardModel)> OpenAsync()
        {
            var whiteboard = new SimpleWhiteboardModel();
            var adapter = new RemoteSketchAdapter(_document);
            // Awaiting here means the adapter has finished opening before the pair is returned;
            // the later-client test relies on this to see the document's existing content.
            await Task.Run(() => adapter.OpenAsync(whiteboard));
            return (adapter, whiteboard);
        }

        /// <summary>
        /// Polls every 50 ms for up to 15 seconds, then checks the condition once more. A condition
        /// that turns true right at the deadline still passes, and a timeout fails as an assertion.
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

        [Fact]
        public async Task StrokesDrawnOnOneClientAppearAndVanishOnTheOther()
        {
            var (a, boardA) = await this.OpenAsync();
            var (b, boardB) = await this.OpenAsync();
            using (a)
            using (b)
            {
                // The identity matrix with an offset of 10,20 checks that the transformation
                // survives the trip intact.
                var stroke = new SimpleStrokeModel { Color = "#FFFF0000", StrokeWidth = 3, Transformation = new Matrix(1, 0, 0, 1, 10, 20) };
                stroke.Points.Add(new global::InputFramework.MultiUserControls.Ink.SerializableStylusPoint(1, 2, 0.5f));
                boardA.Strokes.Add(stroke);

                // Changes arrive on worker threads, so the test polls rather than asserting at
                // once.
                await WaitUntil(() => boardB.Strokes.Count == 1);
                SimpleStrokeModel received = boardB.Strokes[0];
                Assert.Equal(stroke.Id, received.Id);
                Assert.Equal("#FFFF0000", received.Color);
                Assert.Equal(new Matrix(1, 0, 0, 1, 10, 20), received.Transformation);
                Assert.Equal(2, received.Points.Single().Y);

                boardA.Strokes.Remove(stroke);
                await WaitUntil(() => boardB.Strokes.Count == 0);
                // What B applied is not sent back: A's messages are the add and the delete only.
                await WaitUntil(() => a.RemoteQueue.UnsentCount == 0);
                Assert.Equal(0, b.RemoteQueue.UnsentCount);
            }
        }

        [Fact]
        public async Task ALaterClientOpeningTheDocumentGetsItsContent()
        {
            var (a, boardA) = await this.OpenAsync();
            using (a)
            {
                boardA.Content.Add(new TextModel { Text = "hello", Width = 50, Height = 20, Transformation = new Matrix(1, 0, 0, 1, 5, 5) });
                // The transformation changes before anything is awaited, so B must receive the
                // update as well as the add.
                boardA.Content[0].Transformation = new Matrix(2, 0, 0, 2, 5, 5);
                // Both messages must reach the server before B opens, because B only loads what
                // the server holds.
                await WaitUntil(() => a.RemoteQueue.UnsentCount == 0);

                var (b, boardB) = await this.OpenAsync();
                using (b)
                {
                    // Single also shows that the update did not add a second item.
                    var text = Assert.IsType<TextModel>(boardB.Content.Single());
                    Assert.Equal("hello", text.Text);
                    Assert.Equal(new Matrix(2, 0, 0, 2, 5, 5), text.Transformation);
                }
            }
        }

        [Fact]
        public async Task ALocalImageIsUploadedBeforeOthersGetIt()
        {
            string file = Path.Combine(_folder, "photo.png");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4 });
            var (a, boardA) = await this.OpenAsync();
            var (b, boardB) = await this.OpenAsync();
            using (a)
            using (b)
            {
                var image = new ImageModel { Url = file, Width = 40, Height = 30 };
                boardA.Content.Add(image);

                await WaitUntil(() => boardB.Content.Count == 1);
                // The expected address concatenates the server address, "documents/", the document
                // id, "/images/" and the image id with ".png", so Address must end with a slash.
                string remote = _server.Address + "documents/" + _document + "/images/" + image.Id + ".png";
                Assert.Equal(remote, image.Url);
                Assert.Equal(remote, ((ImageModel)boardB.Content[0]).Url);
                // The server keys stored images by the absolute path of their URL; the four bytes
                // must arrive unchanged.
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, _server.Images[new Uri(remote).AbsolutePath]);
                Assert.Empty(a.InFlightImages);
            }
        }

        [Fact]
        public async Task AChangeOfAnItemNeverReceivedRequiresAReload()
        {
            var (a, boardA) = await this.OpenAsync();
            using (a)
            using (var other = new RemoteQueue(_document))
            {
                var reloads = new TaskCompletionSource<bool>();
                a.ReloadRequired += (s, e) => reloads.TrySetResult(true);

                // An update for a fresh id, with no add before it.
                other.SendUpdate(new StrokeDefinition { Id = Guid.NewGuid().ToString("N") });

                // WhenAny returns the reload task only if the event fires within 15 seconds;
                // TrySetResult tolerates the event being raised more than once.
                Assert.Same(reloads.Task, await Task.WhenAny(reloads.Task, Task.Delay(15000)));
                Assert.True(a.IsReloadRequired);
                Assert.Empty(boardA.Strokes);
            }
        }

        [Fact]
        public async Task AReloadSendsTheMessagesTheOldQueueLeftUnsent()
        {
            // No server answers at first: the message stays unsent and is handed to the next queue.
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port. Stopping the listener at once leaves
            // nothing listening there, so sends fail.
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            Configure("http://127.0.0.1:" + port + "/");
            var stroke = new StrokeDefinition { Id = Guid.NewGuid().ToString("N"), Color = "#FF000000" };
            object[] unsent;
            using (var offline = new RemoteQueue(_document))
            {
                offline.SendAdd(stroke);
                // The snapshot is taken before the queue is disposed.
                unsent = offline.UnsentMessages.ToArray();
            }

            // The configuration must point back at the live server before the reloaded adapter
            // creates its queue.
            Configure(_server.Address);
            using (var reloaded = new RemoteSketchAdapter(_document, null, unsent))
            {
                // The handed-over add is sent only if the third constructor argument was taken up.
                await WaitUntil(() => reloaded.RemoteQueue.UnsentCount == 0);
                // A client opened afterwards can only see the stroke if the server stored it.
                var (b, boardB) = await this.OpenAsync();
                using (b)
                {
                    Assert.Equal(stroke.Id, boardB.Strokes.Single().Id);
                }
            }
        }

        [Fact]
        public async Task AFailedUploadLeavesTheImageLocal()
        {
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            Configure("http://127.0.0.1:" + port + "/");
            string file = Path.Combine(_folder, "photo.png");
            File.WriteAllBytes(file, new byte[] { 1 });
            var image = new ImageModel { Url = file };

            using (var queue = new RemoteImageProcessingQueue(_document))
            {
                // The queue's UploadFailedException (an IOException inside) is caught by the extension.
                var definition = (ImageDefinition)await queue.RemoteImageUploadAsync(image);

                // After the failed upload, both the returned definition and the model keep the
                // local path.
                Assert.Equal(file, definition.Url);
                Assert.Equal(file, image.Url);
            }
        }
    }
}
