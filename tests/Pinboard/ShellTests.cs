using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CollaborationServer;
using Localization;
using PersistenceBase;
using RemoteCollaboration;
using Xunit;

namespace Tests.Pinboard
{
    /// <summary>
    /// Pinboard's start-up services (App's constructor and OnInternalStartup): the samples download and the
    /// connectivity checks, whose server is the collaboration server named in the remote configuration (here
    /// the stand-in), and the --staging switch. App itself is WPF and does not load under Mono, so the tests
    /// make its calls.
    /// </summary>
    public class ShellTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "galrotix-shell-tests-" + Guid.NewGuid().ToString("N"));

        public ShellTests()
        {
            Directory.CreateDirectory(_folder);
            RemoteConfiguration.ConfigFileName = Path.Combine(_folder, "Remote.config");
        }

        public void Dispose()
        {
            RemoteConfiguration.ConfigFileName = "Remote.config";
            RemoteConfiguration.DefaultValues = RemoteConfiguration.ProductionDefaultValues;
            Directory.Delete(_folder, true);
        }

        private void Configure(string server)
        {
            File.WriteAllText(RemoteConfiguration.ConfigFileName,
                "<configuration><appSettings><add key=\"CollaborationServer\" value=\"" + server + "\" /></appSettings></configuration>");
        }

        [Fact]
        public async Task Start_DownloadsTheSamplesListedOnTheCollaborationServer()
        {
            using (var server = new ImageStoreServer())
            {
                this.Configure(server.Address);
                server.Files["/samples/index.txt"] = Encoding.UTF8.GetBytes("Welcome.pinboard\n");
                server.Files["/samples/Welcome.pinboard"] = new byte[] { 1, 2, 3 };
                string samples = Path.Combine(_folder, "Samples");

                using (var configuration = new RemoteConfiguration())
                {
                    await FileDownloader.BeginDownloadFolderNoExceptions(new Uri(configuration.SamplesRepository), "index.txt", samples);
                }

                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(samples, "Welcome.pinboard")));
            }
        }

        [Fact]
        public void Staging_TakesTheSamplesFromTheStagingFolder()
        {
            this.Configure("http://collaboration.invalid/");
            RemoteConfiguration.DefaultValues = RemoteConfiguration.StagingDefaultValues;

            using (var configuration = new RemoteConfiguration())
            {
                Assert.Equal("http://collaboration.invalid/samples-staging/", configuration.SamplesRepository);
            }
        }

        [Fact]
        public async Task WithoutAServer_CollaborationIsOff_AndNothingIsChecked()
        {
            using (var configuration = new RemoteConfiguration())
            {
                Assert.False(configuration.RemoteCollaborationEnabled);
                Assert.StartsWith("file:", configuration.SamplesRepository);
            }

            await new ConnectivityChecks().CheckConnectivity();
        }

        [Fact]
        public async Task ConnectivityCheck_PassesWhileTheServerAnswers_ElseNamesTheServicesNotReached()
        {
            string address;
            using (var server = new ImageStoreServer())
            {
                this.Configure(server.Address);
                address = server.Address;
                await new ConnectivityChecks().CheckConnectivity();
            }

            var failure = await Assert.ThrowsAsync<ConnectivityException>(() => new ConnectivityChecks().CheckConnectivity());
            Assert.Contains("Collaboration server (" + address + ")", failure.Message);
            Assert.Contains("Samples repository", failure.Message);
        }

        /// <summary>
        /// The options page's wall-window and language choices (LibConfig) are read by MainWindow and
        /// LocalizationSettings at the next start. (PluginManager, GlobalSettings' XML and the Licensing
        /// configuration do not load under Mono: their signatures, Pinboard's assembly attributes and the licence
        /// projects need WPF or an entry assembly.)
        /// </summary>
        [Fact]
        public void StartChoices_AreKeptForTheNextStart()
        {
            string file = Path.Combine(_folder, "Config", "LibConfig.xml");
            var config = new LibConfig(file) { UseWallWindow = true };
            config.UiCulture = "de";

            var next = new LibConfig(file);

            Assert.True(next.UseWallWindow);
            Assert.Equal("de", next.UiCulture);
        }

        [Fact]
        public void StartChoices_FromADamagedFile_AreTheDefaults_UntilTheNextChangeWritesIt()
        {
            string file = Path.Combine(_folder, "LibConfig.xml");
            File.WriteAllText(file, "<LibConfig><UseWallWindow>");

            var config = new LibConfig(file);
            Assert.False(config.UseWallWindow);
            Assert.Null(config.UiCulture);

            config.UseWallWindow = true;
            Assert.True(new LibConfig(file).UseWallWindow);
        }
    }
}

