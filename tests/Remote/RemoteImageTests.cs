/*
 * Runs RemoteImageProcessingQueue against an in-process ImageStoreServer and points the queue at
 * it by writing the CollaborationServer setting into a config file in a temp folder. The
 * constructor sets the static RemoteConfiguration.ConfigFileName to that file, and Dispose sets it
 * back and deletes the folder; tests that overlapped would see each other's file. One test uploads
 * and checks the returned URL, the stored bytes and the message counter, then fetches the image
 * through FileCache. The other points at a closed port and expects UploadFailedException.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CollaborationServer;
using PersistenceBase.Cache;
using RemoteCollaboration;
using Xunit;

namespace Tests.Remote
{
    // The image upload queue reaches the collaboration server (its image store stand-in) only
    // through the configuration file, which the tests write.
    public class RemoteImageTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "galrotix-remote-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _image;

        public RemoteImageTests()
        {
            Directory.CreateDirectory(_folder);
            _image = Path.Combine(_folder, "photo.png");
            // 5000 bytes counting 0 to 255 over and over, so a truncated or reordered copy does
            // not compare equal.
            File.WriteAllBytes(_image, Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
            RemoteConfiguration.ConfigFileName = Path.Combine(_folder, "Remote.config");
        }

        public void Dispose()
        {
            RemoteConfiguration.ConfigFileName = "Remote.config";
            Directory.Delete(_folder, true);
        }

        private void Configure(string server)
        {
            // Only the CollaborationServer key is written, and its value is the server's base URL.
            File.WriteAllText(RemoteConfiguration.ConfigFileName,
                "<configuration><appSettings><add key=\"CollaborationServer\" value=\"" + server + "\" /></appSettings></configuration>");
        }

        [Fact]
        public async Task UploadPutsTheFileOnTheServerAndTheCacheFetchesItBack()
        {
            using (var server = new ImageStoreServer())
            {
                this.Configure(server.Address);
                // The statistics are a shared instance, so the test checks the increase over this
                // value, not the total.
                long sentBefore = RemoteQueueStatistics.Instance.TotalMessagesSent;
                var id = Guid.NewGuid().ToString("N");
                Uri remote;
                using (var queue = new RemoteImageProcessingQueue("doc1"))
                {
                    // The local file is given as an absolute file URI, and the queue is disposed
                    // before the asserts run.
                    remote = await queue.RemoteImageUploadAsync(id, new Uri(_image).AbsoluteUri);
                }

                // The stored path is documents/doc1/images/ plus the image id and the file's .png
                // extension.
                Assert.Equal(server.Address + "documents/doc1/images/" + id + ".png", remote.AbsoluteUri);
                Assert.Equal(File.ReadAllBytes(_image), server.Images[remote.AbsolutePath]);
                Assert.Equal(sentBefore + 1, RemoteQueueStatistics.Instance.TotalMessagesSent);

                // A second fetch returns the same local path as the first, and the test deletes
                // that cached file at the end.
                string cached = await FileCache.HitAndStoreAsync(remote.AbsoluteUri);
                Assert.Equal(File.ReadAllBytes(_image), File.ReadAllBytes(cached));
                Assert.Equal(cached, await FileCache.HitAndStoreAsync(remote.AbsoluteUri));
                File.Delete(cached);
            }
        }

        [Fact]
        public async Task RefusedUploadRaisesUploadFailedWithAnIOException()
        {
            // Port 0 lets the system pick a free port. Stopping the listener leaves nothing
            // listening there, so the upload's connection is refused.
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            this.Configure("http://127.0.0.1:" + port + "/");

            using (var queue = new RemoteImageProcessingQueue("doc1"))
            {
                // This overload takes the plain file path instead of an id and a URI.
                var e = await Assert.ThrowsAsync<UploadFailedException>(() => queue.RemoteImageUploadAsync(_image));
                Assert.IsAssignableFrom<IOException>(e.InnerException);
            }
        }
    }
}
