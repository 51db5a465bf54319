// Does the host's part for the catalog plug-in: starts the BIMobject stand-in, starts the CatalogPluginManager
// (first start writes the plug-in's configuration file), points the file at the stand-in as a user edits it,
// starts the manager again as Pinboard does and runs the plug-in's catalog jobs.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BimObjectApi;
using CatalogPlugins;
using InputFramework.MultiUserControls.Utilities;
using Newtonsoft.Json.Linq;

class Program
{
    static async Task Main()
    {
        CatalogPluginManager.ConfigurationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configuration");
        var file = Path.Combine(CatalogPluginManager.ConfigurationPath, "BIMobject.json");
        // Removes any file left by an earlier run, so the text printed after the first Initialize
        // is only what that call wrote.
        if (File.Exists(file))
            File.Delete(file);
        // Disposing the server at the end of this block comes after every job and the request log
        // have been printed.
        using (var server = new BimObjectServer("example-client", "example-secret", 3600))
        {
            // The first start uses a plain instance, not the Singleton one; the file read back
            // next is its only effect used here.
            new CatalogPluginManager().Initialize();
            Console.WriteLine("First start wrote " + file + ":\n" + File.ReadAllText(file));
            // Edits the JSON as a user would: the server's token and product URLs and the same
            // client id and secret the server was constructed with.
            var configuration = JObject.Parse(File.ReadAllText(file));
            configuration["tokenUrl"] = server.TokenUrl;
            configuration["productUrl"] = server.ProductUrl;
            configuration["clientId"] = "example-client";
            configuration["clientSecret"] = "example-secret";
            File.WriteAllText(file, configuration.ToString());

            // The second start goes through the shared Singleton instance and reads the edited
            // file; Single() throws unless exactly one catalog plug-in was loaded.
            Singleton<CatalogPluginManager>.Instance.Initialize();
            var plugin = Singleton<CatalogPluginManager>.Instance.CatalogPlugins.Single();
            Console.WriteLine("Next start uses the edited file:\n" + File.ReadAllText(file));

            // ToList keeps the top-level categories, so categories[1] below can index them.
            var categories = (await plugin.GetTopLevelCategoriesAsync()).ToList();
            foreach (var category in categories)
            {
                var children = await category.GetChildrenAsync();
                Console.WriteLine(category.Name + ": " + string.Join(", ", children.Select(child => child.Name)));
            }
            // Takes the first grandchild of the second top-level category; this needs at least two
            // top-level categories and a non-empty child list at both levels, or it throws.
            var chairs = (await (await categories[1].GetChildrenAsync()).First().GetChildrenAsync()).First();
            // Each job runs through Run, so a failing search prints its error and the next job
            // still runs.
            await Run("Search \"oak\"", () => plugin.SearchForEntriesAsync("oak", 1, 10));
            await Run("Search in " + chairs.Name, () => plugin.SearchForEntriesAsync(chairs, 1, 10));
            await Run("Search \"oak\" in " + chairs.Name, () => plugin.SearchForEntriesAsync(chairs, "oak", 1, 10));
            await Run("Product by id", async () => new[] { await plugin.GetEntryAsync(new Guid("0c6f1a52-3b7e-4d0a-9a51-2f4d6b1c8e01")) });
            // Guid.Empty is looked up like any other id; whatever GetEntryAsync throws for it is
            // printed by Run.
            await Run("Unknown product", async () => new[] { await plugin.GetEntryAsync(Guid.Empty) });
            Console.WriteLine("Tokens issued: " + server.TokensIssued);
            Console.WriteLine("Requests:\n  " + string.Join("\n  ", server.Requests));
        }
    }

    /// <summary>
    /// Awaits one job and prints the SourceUrl of each entry, comma-separated, or the error instead
    /// of the list.
    /// </summary>
    static async Task Run(string job, Func<Task<System.Collections.Generic.IEnumerable<ICatalogEntry>>> search)
    {
        try
        {
            var entries = await search();
            Console.WriteLine(job + ": " + string.Join(", ", entries.Select(entry => entry.SourceUrl)));
        }
        catch (Exception e)
        {
            // GetBaseException reaches the innermost exception, so the printed type and message
            // belong to the first failure, not to a wrapping exception.
            Console.WriteLine(job + ": " + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message);
        }
    }
}
