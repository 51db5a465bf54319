using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace CatalogPlugins
{
    /// <summary>
    /// A catalog hit that can be dropped on the wall: its image and the address it comes from.
    /// </summary>
    public interface ICatalogEntry
    {
        Uri SourceUrl { get; }

        Task<BitmapSource> Render();
    }
}
