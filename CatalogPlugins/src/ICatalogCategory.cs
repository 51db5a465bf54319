using System.Collections.Generic;
using System.Threading.Tasks;

namespace CatalogPlugins
{
    /// <summary>
    /// A node of a catalog's category tree; an entry search can be narrowed to it.
    /// </summary>
    public interface ICatalogCategory
    {
        string Name { get; }

        Task<IEnumerable<ICatalogCategory>> GetChildrenAsync();
    }
}
