using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BimObjectApi;
using CatalogPlugins;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Catalog
{
    // The plug-in is loaded by the real CatalogPluginManager from a plug-in folder and talks to the BIMobject
    // stand-in. Search hits and products are WPF types that Mono cannot load, so searches are checked by the
    // request that reaches the server.
    public class CatalogPluginTests : IClassFixture<CatalogPluginTests.FolderRemover>
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "galrotix-catalog-tests-" + Guid.NewGuid().ToString("N"));
        private static readonly string ConfigurationFile = Path.Combine(Folder, "configuration", "BIMobject.json");

        static CatalogPluginTests()
        {
            CatalogPluginManager.PluginPath = Path.Combine(Folder, "plugins");
            CatalogPluginManager.ConfigurationPath = Path.Combine(Folder, "configuration");
            Directory.CreateDirectory(CatalogPluginManager.PluginPath);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BimCatalog.dll"), Path.Combine(CatalogPluginManager.PluginPath, "BimCatalog.dll"), true);
        }

        // Deletes the run's folder after the class's tests.
        public sealed class FolderRemover : IDisposable
        {
            public void Dispose() => Directory.Delete(Folder, true);
        }

        private static ICatalogPlugin Start()
        {
            var manager = new CatalogPluginManager();
            manager.Initialize();
            return manager.CatalogPlugins.Single();
        }

        // Writes the configuration file as a user edits it, pointing the plug-in at the server.
        private static ICatalogPlugin Start(BimObjectServer server, string version = "1")
        {
            var configuration = new JObject
            {
                ["tokenUrl"] = server.TokenUrl,
                ["productUrl"] = server.ProductUrl,
                ["clientId"] = "tests",
                ["clientSecret"] = "secret",
                ["version"] = version
            };
            Directory.CreateDirectory(CatalogPluginManager.ConfigurationPath);
            File.WriteAllText(ConfigurationFile, configuration.ToString());
            return Start();
        }

        [Fact]
        public void FirstStartWritesDefaultsAndAnEditedFileIsKept()
        {
            File.Delete(ConfigurationFile);
            Assert.Equal("BIMobject", Start().Name);
            var written = JObject.Parse(File.ReadAllText(ConfigurationFile));
            Assert.Equal("https://api.bimobject.com/search/v1/products/", (string)written["productUrl"]);
            Assert.Equal("YOUR_CLIENT_ID", (string)written["clientId"]);

            written["clientId"] = "edited";
            File.WriteAllText(ConfigurationFile, written.ToString());
            Start();
            Assert.Equal("edited", (string)JObject.Parse(File.ReadAllText(ConfigurationFile))["clientId"]);
        }

        [Theory]
        [InlineData("0")]
        public void ConfigurationOfAnotherVersionIsReset(string version)
        {
            using (var server = new BimObjectServer("tests", "secret", 3600))
            {
                Start(server, version);
                var configuration = JObject.Parse(File.ReadAllText(ConfigurationFile));
                Assert.Equal("https://accounts.bimobject.com/identity/connect/token", (string)configuration["tokenUrl"]);
                Assert.Equal("YOUR_CLIENT_SECRET", (string)configuration["clientSecret"]);
                Assert.Equal("1", (string)configuration["version"]);
            }
        }

        // The token is renewed five minutes before the server's expiry; below five minutes on every request.
        [Theory]
        [InlineData(3600, 0, 1)]
        [InlineData(301, 1200, 2)]
        [InlineData(299, 0, 2)]
        public async Task TokenIsReusedUntilFiveMinutesBeforeItExpires(int lifetime, int pause, int tokens)
        {
            using (var server = new BimObjectServer("tests", "secret", lifetime))
            {
                var plugin = Start(server);
                var categories = (await plugin.GetTopLevelCategoriesAsync()).ToList();
                await categories[0].GetChildrenAsync();
                Thread.Sleep(pause);
                await categories[1].GetChildrenAsync();
                Assert.Equal(tokens, server.TokensIssued);
            }
        }

        [Fact]
        public async Task TopLevelCategoriesAreCachedAndLoadTheirTreesFromTheServer()
        {
            using (var server = new BimObjectServer("tests", "secret", 3600))
            {
                var plugin = Start(server);
                var categories = (await plugin.GetTopLevelCategoriesAsync()).ToList();
                Assert.Equal(new[] { "Brands", "Categories", "Content Types", "File Types", "Materials", "Master Format 2014", "Omniclass", "Uniformat 2" },
                    categories.Select(category => category.Name));
                Assert.Same(categories[0], (await plugin.GetTopLevelCategoriesAsync()).First());

                var furniture = (await categories[1].GetChildrenAsync()).First();
                Assert.Equal("Furniture", furniture.Name);
                Assert.Equal(new[] { "Chairs", "Tables" }, (await furniture.GetChildrenAsync()).Select(category => category.Name));
                Assert.Empty(await (await categories[0].GetChildrenAsync()).First().GetChildrenAsync());
                await categories[1].GetChildrenAsync();
                Assert.Equal(new[] { "GET /search/v1/products/filters/categories/", "GET /search/v1/products/filters/brands/" },
                    server.Requests.Where(request => request.StartsWith("GET")));
            }
        }

        [Theory]
        [InlineData("oak", false, "?filter.fullText=oak&page=2&pageSize=3")]
        [InlineData("steel & oak=", false, "?filter.fullText=steel+%26+oak%3D&page=2&pageSize=3")]
        [InlineData(null, true, "?filter.fullText=&page=2&pageSize=3&filter.category.id=ca-chairs")]
        [InlineData("oak chair", true, "?filter.fullText=oak+chair&page=2&pageSize=3&filter.category.id=ca-chairs")]
        public async Task SearchSendsTheQuery(string keywords, bool inCategory, string query)
        {
            using (var server = new BimObjectServer("tests", "secret", 3600))
            {
                var plugin = Start(server);
                var chairs = (await (await (await plugin.GetTopLevelCategoriesAsync()).ElementAt(1).GetChildrenAsync()).First().GetChildrenAsync()).First();
                await Record.ExceptionAsync(() => inCategory ? plugin.SearchForEntriesAsync(chairs, keywords, 2, 3) : plugin.SearchForEntriesAsync(keywords, 2, 3));
                await Record.ExceptionAsync(() => plugin.SearchForEntriesAsync(chairs, 2, 3));
                Assert.Equal(new[] { "GET /search/v1/products/" + query, "GET /search/v1/products/?page=2&pageSize=3&filter.category.id=ca-chairs" },
                    server.Requests.Skip(2));
            }
        }

        [Fact]
        public async Task AnUnknownProductGivesHttpRequestException()
        {
            using (var server = new BimObjectServer("tests", "secret", 3600))
            {
                var plugin = Start(server);
                await Assert.ThrowsAsync<HttpRequestException>(() => plugin.GetEntryAsync(Guid.Empty));
                Assert.Equal("GET /search/v1/products/00000000-0000-0000-0000-000000000000", server.Requests.Last());
            }
        }
    }
}
