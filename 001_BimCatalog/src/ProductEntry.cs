using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using CatalogPlugins;
using Newtonsoft.Json;

namespace BimCatalog
{
  /// <summary>
  /// A product as a search hit lists it: its page on the catalog site and its image.
  /// </summary>
  public class ProductEntry : ICatalogEntry
  {
    [JsonProperty("permalink")]
    public Uri SourceUrl { get; set; }

    [JsonProperty("imageUrl")]
    public Uri ImageUrl { get; set; }

    public async Task<BitmapSource> Render()
    {
      using (var client = new HttpClient())
      {
        var bytes = await client.GetByteArrayAsync(ImageUrl);
        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = new MemoryStream(bytes);
        image.EndInit();
        image.Freeze();
        return image;
      }
    }
  }
}
