using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CatalogPlugins
{
    /// <summary>
    /// A product catalog that the catalog browser searches. The CatalogPluginManager creates it and hands it its
    /// configuration dictionary, which it keeps in the plugin's configuration file.
    /// </summary>
    public interface ICatalogPlugin
    {
        string Name { get; }

        void Initialize(IDictionary<string, string> pluginConfiguration);

        Task<ICatalogEntry> GetEntryAsync(Guid uid);

        Task<IEnumerable<ICatalogCategory>> GetTopLevelCategoriesAsync();

        Task<IEnumerable<ICatalogEntry>> SearchForEntriesAsync(string keywords, int pageNumber, int pageSize);

        Task<IEnumerable<ICatalogEntry>> SearchForEntriesAsync(ICatalogCategory category, int pageNumber, int pageSize);

        Task<IEnumerable<ICatalogEntry>> SearchForEntriesAsync(ICatalogCategory category, string keywords, int pageNumber, int pageSize);
    }
}
