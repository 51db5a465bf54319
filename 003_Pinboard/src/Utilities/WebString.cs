using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Pinboard.Utilities
{
    /// <summary>
    /// A piece of HTML (a pasted fragment, a web note, or one tag of them) with the few look-ups
    /// the paste handler and the web viewer make on it.
    /// </summary>
    public class WebString
    {
        private static readonly Regex SpanTag = new Regex(@"</?span\b[^>]*>", RegexOptions.IgnoreCase);

        private static readonly Regex ImageTag = new Regex(@"<img\b[^>]*>", RegexOptions.IgnoreCase);

        public WebString(string content)
        {
            Content = content;
        }

        public string Content { get; set; }

        /// <summary>
        /// html without its span tags; the text inside them stays.
        /// </summary>
        public static string RemoveSpanTags(string html)
        {
            return SpanTag.Replace(html, string.Empty);
        }

        /// <summary>
        /// Every img tag of the content, in order, each as a WebString of the whole tag.
        /// </summary>
        public List<WebString> GetImageTags()
        {
            var tags = new List<WebString>();
            foreach (Match match in ImageTag.Matches(Content))
            {
                tags.Add(new WebString(match.Value));
            }
            return tags;
        }

        /// <summary>
        /// The value of the attribute named attribute in the content (quoted with " or ', or
        /// unquoted); an empty string when the content has no such attribute.
        /// </summary>
        public string GetPath(string attribute)
        {
            var value = new Regex(@"\b" + Regex.Escape(attribute) + @"\s*=\s*(?:""(?<v>[^""]*)""|'(?<v>[^']*)'|(?<v>[^\s>]+))", RegexOptions.IgnoreCase);
            Match match = value.Match(Content);
            return match.Success ? match.Groups["v"].Value : string.Empty;
        }
    }
}
