// Stand-in for HTML Renderer's core (TheArtOfDev.HtmlRenderer.Core, not served): the container that lays out one HTML
// text and reports its errors, and the event data of its callbacks. It reads simple HTML: text, line-breaking blocks
// and images; styles and scripts are skipped.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using TheArtOfDev.HtmlRenderer.Core.Entities;

namespace TheArtOfDev.HtmlRenderer.Core
{
    /// <summary>
    /// A style sheet handed to the renderer; the stand-in renders without styles.
    /// </summary>
    public sealed class CssData
    {
    }

    /// <summary>
    /// One HTML text split into what the renderer draws: lines of text and images, in document order.
    /// </summary>
    public class HtmlContainerInt
    {
        private static readonly Regex TagOrText = new Regex(@"<!--.*?-->|<(/?)([a-zA-Z][a-zA-Z0-9]*)([^>]*)>|[^<]+|<", RegexOptions.Singleline);
        private static readonly Regex SrcAttribute = new Regex(@"\bsrc\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
        private static readonly HashSet<string> LineBreakingTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "br", "p", "div", "li", "tr", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "table", "blockquote", "pre", "hr"
        };
        private static readonly HashSet<string> SkippedTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "script", "style", "head", "title"
        };

        public HtmlContainerInt(string html)
        {
            Parts = Parse(html ?? string.Empty);
        }

        /// <summary>
        /// Raised for each part that cannot be rendered, e.g. an image that does not load.
        /// </summary>
        public event EventHandler<HtmlRenderErrorEventArgs> RenderError;

        /// <summary>
        /// The text lines (strings) and image sources (HtmlImagePart) in document order.
        /// </summary>
        public IList<object> Parts { get; private set; }

        public void ReportError(HtmlRenderErrorType type, string message, Exception exception)
        {
            RenderError?.Invoke(this, new HtmlRenderErrorEventArgs(type, message, exception));
        }

        private static IList<object> Parse(string html)
        {
            var parts = new List<object>();
            var line = new StringBuilder();
            string skippedUntil = null;

            foreach (Match match in TagOrText.Matches(html))
            {
                if (match.Value.StartsWith("<!--"))
                {
                    continue;
                }

                if (match.Groups[2].Success)
                {
                    var name = match.Groups[2].Value;
                    var isEnd = match.Groups[1].Value == "/";
                    if (skippedUntil != null)
                    {
                        if (isEnd && string.Equals(name, skippedUntil, StringComparison.OrdinalIgnoreCase))
                        {
                            skippedUntil = null;
                        }
                        continue;
                    }

                    if (!isEnd && SkippedTags.Contains(name) && !match.Groups[3].Value.TrimEnd().EndsWith("/"))
                    {
                        skippedUntil = name;
                    }
                    else if (LineBreakingTags.Contains(name))
                    {
                        EndLine(parts, line);
                    }
                    else if (!isEnd && string.Equals(name, "img", StringComparison.OrdinalIgnoreCase))
                    {
                        var src = SrcAttribute.Match(match.Groups[3].Value);
                        if (src.Success)
                        {
                            EndLine(parts, line);
                            var value = src.Groups[1].Success ? src.Groups[1].Value : src.Groups[2].Success ? src.Groups[2].Value : src.Groups[3].Value;
                            parts.Add(new HtmlImagePart(WebUtility.HtmlDecode(value)));
                        }
                    }
                    continue;
                }

                if (skippedUntil == null)
                {
                    // White space collapses to single blanks, as a browser shows it outside <pre>.
                    var text = Regex.Replace(WebUtility.HtmlDecode(match.Value), @"\s+", " ");
                    if (line.Length == 0)
                    {
                        text = text.TrimStart();
                    }
                    line.Append(text);
                }
            }

            EndLine(parts, line);
            return parts;
        }

        private static void EndLine(List<object> parts, StringBuilder line)
        {
            var text = line.ToString().TrimEnd();
            if (text.Length > 0)
            {
                parts.Add(text);
            }
            line.Clear();
        }
    }

    /// <summary>
    /// An image of the HTML text, by the value of its src attribute.
    /// </summary>
    public class HtmlImagePart
    {
        public HtmlImagePart(string src)
        {
            Src = src;
        }

        public string Src { get; private set; }
    }
}

namespace TheArtOfDev.HtmlRenderer.Core.Entities
{
    public enum HtmlRenderErrorType
    {
        General,
        CssParsing,
        HtmlParsing,
        Image,
        Paint,
        Layout,
        KeyboardMouse,
        Iframe,
        ContextMenu
    }

    public class HtmlRenderErrorEventArgs : EventArgs
    {
        public HtmlRenderErrorEventArgs(HtmlRenderErrorType type, string message, Exception exception)
        {
            Type = type;
            Message = message;
            Exception = exception;
        }

        public HtmlRenderErrorType Type { get; private set; }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// Raised for each style sheet the HTML links; the stand-in renders without styles and links none.
    /// </summary>
    public class HtmlStylesheetLoadEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised before an image is loaded; a handler that sets Handled has taken care of it and the renderer leaves it out.
    /// </summary>
    public class HtmlImageLoadEventArgs : EventArgs
    {
        public HtmlImageLoadEventArgs(string src)
        {
            Src = src;
        }

        public string Src { get; private set; }

        public bool Handled { get; set; }
    }
}
