/*
 * Turns a pasted or dropped http or https link into an image item, trying sources in order. A
 * bitmap in the data object is used first; with a drag image and HTML present, the HTML fragment
 * is rendered locally. Otherwise the page is loaded into a hidden WebBrowser and snapshotted. A
 * timeout or an all-white snapshot falls back to the site's favicon rendered with the URL, or to
 * the URL alone as text if that download fails; each result is added with the absolute URI as its
 * source.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TheArtOfDev.HtmlRenderer.WPF;
using Application = System.Windows.Application;
using IDataObject = System.Windows.IDataObject;

namespace Pinboard.Import
{
    public class UriLinkPasteHandler : Interop.Importer.IPasteHandler
    {
        /// <summary>
        /// The hidden browser renders 1080 by 1080 pixels, and the snapshot is shown at half that
        /// size, 540 by 540, by raising its DPI.
        /// </summary>
        internal static readonly int BrowserWidth = 1080;
        internal static readonly int BrowserHeight = 1080;
        internal static readonly int ScaledWidth = BrowserWidth / 2;
        internal static readonly int ScaledHeight = BrowserHeight / 2;
        /// <summary>
        /// How long the browser may take to report a completed document before the favicon fallback
        /// runs.
        /// </summary>
        internal static readonly TimeSpan LoadTimeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Handles the first strategy: a bitmap already present in the data object.
        /// </summary>
        private static readonly BitmapPasteHandler BitmapHelper = new BitmapPasteHandler();

        /// <summary>
        /// Frees the GDI bitmap handle created by Bitmap.GetHbitmap, which the garbage collector
        /// does not release.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private bool IsEmptyBitmap(Bitmap bitmap)
        {
            // Copies the whole locked buffer, height times stride, and reports empty when every
            // byte is 255, which for 24- or 32-bit formats means all-white opaque pixels.
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            var buffer = new byte[data.Height * data.Stride];
            Marshal.Copy(data.Scan0, buffer, 0, buffer.Length);
            bitmap.UnlockBits(data);
            return buffer.All(x => x == 255); ;
        }

        public bool CanHandleObject(IDataObject dataObject)
        {
            return ContainsUri(dataObject);
        }

        public static bool ContainsUri(IDataObject dataObject)
        {
            // UnicodeText is consulted only when no Text format is present.
            if (dataObject.GetDataPresent(System.Windows.DataFormats.Text))
            {
                if (dataObject.GetData(System.Windows.DataFormats.Text) is string text)
                {
                    Uri unused;
                    // The whole text must parse as an absolute URI with the http or https scheme;
                    // leading words or another scheme, such as ftp or file, do not match.
                    if (Uri.TryCreate(text, UriKind.Absolute, out unused))
                    {
                        if (unused.Scheme == Uri.UriSchemeHttp || unused.Scheme == Uri.UriSchemeHttps)
                            return true;
                    }
                }
            }
            else if (dataObject.GetDataPresent(System.Windows.DataFormats.UnicodeText))
            {
                if (dataObject.GetData(System.Windows.DataFormats.UnicodeText) is string unicodeText)
                {
                    Uri unused;
                    if (Uri.TryCreate(unicodeText, UriKind.Absolute, out unused))
                    {
                        if (unused.Scheme == Uri.UriSchemeHttp || unused.Scheme == Uri.UriSchemeHttps)
                            return true;
                    }
                }
            }
            return false;
        }

        public static Uri ExtractUri(IDataObject dataObject)             
        {
            // Uses the same format order as ContainsUri but checks no scheme; TryCreate leaves url
            // null when parsing fails, so non-URI text returns null.
            Uri url = null;
            if (dataObject.GetDataPresent(System.Windows.DataFormats.Text))
            {
                if (dataObject.GetData(System.Windows.DataFormats.Text) is string text)
                {
                    var valid = Uri.TryCreate(text, UriKind.Absolute, out url);
                }
            }
            else if (dataObject.GetDataPresent(System.Windows.DataFormats.UnicodeText))
            {
                if (dataObject.GetData(System.Windows.DataFormats.UnicodeText) is string unicodeText)
                {
                    var valid = Uri.TryCreate(unicodeText, UriKind.Absolute, out url);
                }
            }

            return url;
        }

        public async Task HandleObject(IDataObject dataObject, Interop.Importer.IDroppedItem dropItem, Func<string, Task<bool>> confirm)
        {
            var url = ExtractUri(dataObject);
            if (url != null)
            {
                var hBitmap = IntPtr.Zero;
                try
                {
                    // First strategy: an image already in the data object is added with the link
                    // as its source, and nothing else is tried.
                    if (BitmapHelper.CanHandleObject(dataObject))
                    {
                        await BitmapHelper.HandleObject(dataObject, (b) => dropItem.Add((b), url.AbsoluteUri));
                        return;
                    }

                    // The second strategy needs both a drag image and an HTML fragment, and
                    // renders that HTML without loading the page.
                    if (dataObject.GetFormats().Contains("DragImageBits") &&
                        dataObject.GetFormats().Contains("HTML Format"))
                    {
                        var html = GetGoodHtml(dataObject);
                        if (html != null)
                        {
                            bool success = true;
                            // The image-load callback is used to reach the render container and
                            // subscribe to its errors; an image error clears success, so the
                            // render is discarded and the browser path runs instead.
                            BitmapFrame image = HtmlRender.RenderToImage(html, 0, 0, default(System.Windows.Media.Color), null, null, (s, a) =>
                            {
                                if (s is TheArtOfDev.HtmlRenderer.Core.HtmlContainerInt container)
                                {
                                    container.RenderError += (c, e) =>
                                    {
                                        if (e.Type == TheArtOfDev.HtmlRenderer.Core.Entities.HtmlRenderErrorType.Image)
                                            success = false;
                                    };
                                }
                            });
                            if (success)
                            {
                                dropItem.Add(image, url.AbsoluteUri);
                                return;
                            }
                        }
                    }

                    // Third strategy: a hidden, fixed-size browser without scrollbars loads the
                    // page so it can be drawn to a bitmap, with script error dialogs suppressed.
                    using (var browser = new WebBrowser())
                    {
                        var urlLoaded = new TaskCompletionSource<bool>();
                        browser.ClientSize = new System.Drawing.Size(BrowserWidth, BrowserHeight);
                        browser.ScrollBarsEnabled = false;
                        browser.ScriptErrorsSuppressed = true;
                        browser.Visible = false;
                        // TrySetResult tolerates DocumentCompleted firing more than once, as it
                        // can for pages with frames.
                        browser.DocumentCompleted += (s, e) => { urlLoaded.TrySetResult(true); };
                        browser.Navigate(url);
                        // Whichever finishes first wins; after 20 seconds the favicon fallback
                        // runs and the browser is disposed without waiting longer.
                        var task = await Task.WhenAny(urlLoaded.Task, Task.Delay(LoadTimeout));

                        if (task != urlLoaded.Task)
                        {
                            BlindCopy();
                            return;
                        }

                        using (var bitmap = new Bitmap(browser.Bounds.Width, browser.Bounds.Height))
                        {
                            browser.DrawToBitmap(bitmap, browser.Bounds);

                            // A snapshot that is entirely white is treated like a timeout.
                            if (IsEmptyBitmap(bitmap))
                            {
                                BlindCopy();
                                return;
                            }

                            // The handle is released in the finally block, which is why hBitmap is
                            // declared outside the try.
                            hBitmap = bitmap.GetHbitmap();

                            // Example: with 1080 pixels the DPI becomes 96 × 1080 / 540 = 192, so
                            // WPF lays out the unchanged pixels at 540 device-independent units,
                            // half size.
                            var source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,
                                BitmapSizeOptions.FromEmptyOptions());

                            // The dpi of the winform control is always 96, as well as the bitmap we take a snapshot of
                            // so we have to scale down to 50%
                            var dpi = (double) 96 * source.PixelWidth/ScaledWidth;
                            // Bytes per row are the bits per pixel rounded up to whole bytes,
                            // times the width: 4 × 1080 = 4320 for a 32-bit format.
                            var stride = (int) Math.Ceiling(source.Format.BitsPerPixel / (float) 8) * source.PixelWidth;

                            var pixels = new byte[stride * source.PixelHeight];
                            source.CopyPixels(pixels, stride, 0);

                            // The pixels are copied into a new bitmap to attach the new DPI; the
                            // pixel size stays the same.
                            var subSource = BitmapSource.Create(source.PixelWidth, source.PixelHeight, dpi, dpi,
                                source.Format, null, pixels, stride);

                            var converted = new FormatConvertedBitmap();
                            converted.BeginInit();
                            converted.Source = subSource;
                            // Converting to 24-bit BGR drops the alpha channel before the image is
                            // added.
                            converted.DestinationFormat = PixelFormats.Bgr24;
                            converted.EndInit();

                            dropItem.Add(converted, url.AbsoluteUri);
                        }
                    }
                }
                finally
                {
                    if (hBitmap != IntPtr.Zero)
                    {
                        DeleteObject(hBitmap);
                    }
                }

                // Fallback used on timeout or a blank snapshot: it requests /favicon.ico from the
                // same scheme, host and port, and if that download throws, the URL is rendered as
                // plain HTML text instead.
                void BlindCopy()
                {
                    using (var client = Authentication.ProxySupport.CreateWebClientWithProxySupport())
                    {
                        Trace.TraceInformation($"Dropped link: checking for fav icon. on {url.AbsoluteUri}");
                        var builder = new UriBuilder
                        {
                            Scheme = url.Scheme,
                            Host = url.Host,
                            Port = url.Port,
                            Path = "/favicon.ico"
                        };

                        // The icon goes into a new temporary file, which the rendered HTML then
                        // references by path.
                        var storagePath = Path.GetTempFileName();
                        try
                        {
                            client.DownloadFile(builder.ToString(), storagePath);
                        }
                        catch
                        {
                            var fallbackImage =
                                HtmlRender.RenderToImage($"<html><body>{url}</body></html>");
                            dropItem.Add(fallbackImage, url.AbsoluteUri);
                            return;
                        }

                        // On success the icon is rendered above the URL in one image.
                        var imagedIcon = HtmlRender.RenderToImage($"<html><body>"+
                                         $"<img src=\"{storagePath}\"><br>"+ url +
                                         "</body></html>");
                        dropItem.Add(imagedIcon, url.AbsoluteUri);
                    }
                }
            }
        }

        /// <summary>
        ///     Fixes a bug in RenderToIamge that crashes if HTML contains a high surrogates and the windows ansi code page does not support it. Instead the offset of the start tag is returned.
        /// </summary>
        private string GetGoodHtml(IDataObject dataObject)
        {
            // HTML clipboard data carries a header before the markup; returning the text from the
            // first "<html" tag, matched case-insensitively, drops it, and without such a tag or
            // string data null is returned, so the browser path runs.
            if (dataObject.GetData(System.Windows.DataFormats.Html) is string d)
            {
                var startTagIndex = d.IndexOf("<html", StringComparison.OrdinalIgnoreCase);
                if (startTagIndex >= 0)
                {
                    return d.Substring(startTagIndex);
                }
            }

            return null;
        }
    }
}
