/*
 * Takes clipboard HTML in the Windows CF_HTML format and adds it to the drop target in one of
 * three ways. The header's byte offsets and optional SourceURL are read first. A fragment without
 * image tags is pasted as the plain text that comes with it. A fragment that is exactly one image
 * tag becomes an image. Anything else is rendered to a bitmap, but only if the data holds an html
 * element. The source URL goes with whatever is added, and image loading and rendering run on the
 * thread pool so the calling UI thread is not blocked.
 */
using System;
using System.Windows;
using InputFramework.MultiUserControls.Controls;
using Pinboard.Interop.Importer;
using Pinboard.Utilities;
using TheArtOfDev.HtmlRenderer.Core.Entities;
using TheArtOfDev.HtmlRenderer.WPF;
using System.Threading.Tasks;
using InputFramework.MultiUserControls.Themes;
using Pinboard.DataModel;
using Pinboard.Utilities.ColorScheme;

namespace Pinboard.Import {
    internal class HtmlPasteHandler : IPasteHandler {
        public bool CanHandleObject(IDataObject dataObject) {
            if (dataObject.GetDataPresent(DataFormats.Html)) {
                return true;
            }

            return false;
        }

        public async Task HandleObject(IDataObject data, IDroppedItem dropItem, Func<string, Task<bool>> confirm) {
            IDroppedItem item = dropItem;

            object htmlClipboardData = data.GetData(DataFormats.Html);

            if (htmlClipboardData == null) return;

            string htmlFragmentString = (string) htmlClipboardData;

            GetNumberFromHTMLFragment(htmlFragmentString, "StartHTML:");
            GetNumberFromHTMLFragment(htmlFragmentString, "EndHTML:");
            // CF_HTML offsets count bytes of the UTF-8 text, not characters, which is why the
            // fragment is sliced from the encoded bytes further down.
            var start = GetNumberFromHTMLFragment(htmlFragmentString, "StartFragment:");
            var end = GetNumberFromHTMLFragment(htmlFragmentString, "EndFragment:");

            // Find the SourceURL section and extract it
            var startidx = htmlFragmentString.IndexOf("SourceURL:") + "SourceURL:".Length;
            // The SourceURL value runs up to the next carriage return, which ends each header
            // line.
            var endidx = htmlFragmentString.IndexOf('\r', startidx);
            // The SourceURL header is optional: without it (IndexOf gave -1) the source is empty.
            var source = startidx < "SourceURL:".Length ? "" : htmlFragmentString.Substring(startidx, endidx - startidx);

            // A relative or malformed URL, or about:blank, is treated as having no source.
            if (Uri.IsWellFormedUriString(source, UriKind.Absolute) == false || source == "about:blank") {
                source = "";
            }
            
            // Grab the actual content
            var htmlBytes = System.Text.Encoding.UTF8.GetBytes(htmlFragmentString);
            // Only the bytes between StartFragment and EndFragment are decoded, so a non-ASCII
            // character before the fragment shifts byte and character positions apart without
            // breaking the slice.
            WebString webString = new WebString(WebString.RemoveSpanTags(System.Text.Encoding.UTF8.GetString(htmlBytes, start, end - start)));

            // Handle standalone Images separately
            var imageTags = webString.GetImageTags();

            if (imageTags.Count == 0) {
                // Not a standalone image so the Html is a block of text
                var text = (data.GetData(DataFormats.UnicodeText) as string) ?? (data.GetData(DataFormats.Text) as string);
                if (text != null) {
                    item.Add(text).Source = source;
                }
                else {
                    // No content we could convert to text => bail out
                    System.Diagnostics.Trace.TraceWarning("HtmlPasteHandler: Could not handle paste object, not even pasting the content as text");
                }
            }
            else if (imageTags.Count == 1 && webString.Content.Length == imageTags[0].Content.Length) {
                // This branch is reached only when the whole fragment is a single image tag,
                // because its content length equals that tag's length.
                var src = imageTags[0].GetPath("src");
                // Without a SourceURL, the image's own src address is recorded as its source.
                if (string.IsNullOrEmpty(source))
                {
                    source = src;
                }

                await Task.Run(async () => await item.AddImage(src, source));
            } else {
                // Check if it is a valid HTML document first
                var htmlTagStart = htmlFragmentString.IndexOf("<html", StringComparison.OrdinalIgnoreCase);

                if (htmlTagStart >= 0) {
                    // Don't block the calling thread since it will be the UI Dispatcher Thread
                    await Task.Run(() => {
                        // Rendering starts at the first html tag and runs to the end of the
                        // clipboard string, so the whole document is drawn rather than only the
                        // fragment.
                        var bitmapFrame = HtmlRender.RenderToImage(htmlFragmentString.Substring(htmlTagStart));
                        item.Add(bitmapFrame, source);
                    });
                }
            }
        }

        /// <summary>
        /// Reads the 10 characters right after the label and parses them, matching the zero-padded
        /// offsets of CF_HTML, so "StartFragment:0000000157" gives 157; int.Parse throws on
        /// anything else.
        /// </summary>
        private int GetNumberFromHTMLFragment(string html, string valueName) {
            var start = html.IndexOf(valueName);
            return int.Parse(html.Substring(start + valueName.Length, 10));
        }
    }
}
