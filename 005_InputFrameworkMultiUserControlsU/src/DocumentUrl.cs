/*
 * Parses, validates and builds document addresses made of a scheme, the document host and an id,
 * where the scheme is one of the lowercased Schemes names. Web addresses on the two recognised
 * https hosts are rewritten into that form. The scheme comes from the host's first label and the
 * id from the last path segment. The static Is... checks gate the constructor, Create and
 * TryParse, so every constructed DocumentUrl has a scheme that Enum.Parse accepts. The
 * single-argument TryParse needs DefaultApplicationScheme to be set first.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// Standard document url scheme
    /// 
    /// [scheme]://docs.example/[document id]
    /// </summary>
    public class DocumentUrl
    {
        public Schemes Scheme { get; private set; }
        public Uri Url { get; private set; }

        public string DocumentId 
        {
            // The segments of a path like /abc123 are the root slash and abc123, so index 1 is the
            // id; any trailing slash is stripped.
            get { return Url.Segments[1].Replace("/", ""); }
        }
        public string DocumentIdWithDashes
        {
            // Only a 9-digit id gains dashes; alphanumeric ids are returned as stored.
            get { return AddDashesIfNumericId(DocumentId); }
        }
        public string WebUrl
        {
            get { return string.Format($"https://{ ToString(Scheme) }.workspace.example/{DocumentId}"); }
        }
        /// <summary>
        /// Must be set before the single-argument TryParse is called, otherwise that overload
        /// throws instead of returning false.
        /// </summary>
        public static Schemes? DefaultApplicationScheme { get; set; }

        public DocumentUrl(string url)
        {
            if (IsValidWebUrl(url))
            {
                var u = new Uri(url);
                // The host's first label, e.g. sketch, becomes the scheme; IsValidWebUrl has
                // already checked that it names a Schemes member.
                var appName = u.Host.Split('.')[0];
                var docId = u.Segments.Last();
                Url = new Uri($"{appName}://docs.example/{docId}");
                // Parsing is case-insensitive because Uri reports its scheme in lowercase while
                // the enum names are capitalised.
                Scheme = (Schemes)Enum.Parse(typeof(Schemes), Url.Scheme, true);
            }
            else if (IsValidUrl(url))
            {
                Url = new Uri(url);
                Scheme = (Schemes)Enum.Parse(typeof(Schemes), Url.Scheme, true);
            }
            else
                throw new DocumentUrlException($"Invalid Document Url {url}");
        }

        /// <summary>
        /// throws DocumentUrl if invalid input
        /// </summary>
        /// <param name="scheme"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        /// 
        public static DocumentUrl Create(Schemes scheme, string documentId)
        {
            if (string.IsNullOrWhiteSpace(documentId))
                throw new DocumentUrlException("Document id cannot be empty");

            // A dashed numeric id such as 123-456-789 is normalised to 123456789. Text that
            // ParseDocumentId rejects is kept as given and then checked by IsValidDocumentId.
            documentId = ParseDocumentId(documentId) ?? documentId;
            if (!IsValidDocumentId(documentId))
                throw new DocumentUrlException($"Invalid document id {documentId}");

            return new DocumentUrl($"{ToString(scheme)}://docs.example/{documentId}");
        }

        public static bool TryParse(string input, out DocumentUrl output)
        {
            if (!DefaultApplicationScheme.HasValue)
                throw new DocumentUrlException($"{nameof(DefaultApplicationScheme)} has not been set yet");

            return TryParse(input, out output, DefaultApplicationScheme.Value);
        }

        public static bool TryParse(string input, out DocumentUrl output, Schemes targetScheme)
        {
            // A full address is accepted only if its scheme matches targetScheme, whereas a bare
            // id is given targetScheme.
            if (IsValidUrl(input, targetScheme) || IsValidWebUrl(input, targetScheme))
            {
                output = new DocumentUrl(input);
                return true;
            }
            else if (IsValidDocumentId(input))
            {
                output = Create(targetScheme, input);
                return true;
            }
            
            output = null;
            return false;
        }

        public static bool IsValidWebUrl(string url, Schemes? mustBeScheme = null)
        {
            try
            {
                var uri = new Uri(url);

                if (uri.Segments.Length < 2)
                    return false;

                if (uri.Scheme != "https")
                    return false;

                // Only these two hosts are accepted, so a web address can never yield the Paper
                // scheme.
                if (uri.Host != "sketch.workspace.example" && uri.Host != "flow.workspace.example")
                    return false;

                var appName = uri.Host.Split('.')[0];

                if (mustBeScheme.HasValue && appName != mustBeScheme.ToString().ToLowerInvariant())
                    return false;

                //No appname with this name
                if (Enum.GetNames(typeof(Schemes)).All(p => p.ToLowerInvariant() != appName))
                    return false;

                if (!IsValidDocumentId(uri.Segments.Last()))
                    return false;

                return true;
            }
            catch
            {
                // Any exception, such as the Uri constructor rejecting a malformed or null string,
                // counts as invalid.
                return false;
            }
        }

        public static bool IsValidUrl(string url, Schemes? mustBeScheme = null)
        {
            if (url == null) return false;

            try
            {
                var uri = new Uri(url);

                //Can't completely eliminate this, there are scenarios where it can get through that we don't expect
                //for example, "http:/docs.example" with one /
                if (url.EndsWith("/"))
                    return false;

                if (uri.Segments.Length < 2)
                    return false;

                // Uri.Scheme is lowercase, so it is compared with the lowercased enum name.
                if (mustBeScheme != null)
                {
                    if (!uri.Scheme.Equals(ToString(mustBeScheme.Value)))
                        return false;
                }

                //No appname with this name
                if (Enum.GetNames(typeof(Schemes)).All(p => p.ToLowerInvariant() != uri.Scheme))
                    return false;

                // The id is the first path segment with its slash trimmed; later segments are
                // ignored.
                return IsValidDocumentId(uri.Segments[1].Trim('/'));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts six alphanumeric characters, or more than eight characters made of digits, dots,
        /// underscores and dashes, e.g. 123-456-789 with length 11. The input must not be null,
        /// since its Length is read first.
        /// </summary>
        public static bool IsValidDocumentId(string documentId)
        {
            //Document id can be alphanumeric, or it can be a 9 digit number (with or without dashes)
            return (documentId.Length == 6 && Regex.IsMatch(documentId, "^[a-zA-Z0-9]{1,}$")) ||
                   (documentId.Length > 8 && Regex.IsMatch(documentId, "^[0-9\\._-]{1,}$"));
        }

        public override string ToString() {  return Url.ToString(); }

        /// <summary>
        /// Returns a six-character id that is not all digits unchanged, or a number with exactly
        /// nine digits once its dashes are removed. Anything else, including a six-digit number,
        /// gives null.
        /// </summary>
        public static string ParseDocumentId(string text)
        {
            //try to parse as string
            if (Regex.IsMatch(text, "^[a-zA-Z0-9]{6}$") && !Regex.IsMatch(text, "^[0-9]{6}$"))
                return text;

            //try to parse as number id
            text = text.Replace("-", "");
            if (Regex.IsMatch(text, "^[0-9]{9}$"))
                return text;

            return null;
        }

        public static string TryRemoveDashesFromDocumentId(string documentIdWithDashes)
        {
            // Dashes are removed only from text that passes IsValidDocumentId; any other input
            // comes back unchanged.
            if (IsValidDocumentId(documentIdWithDashes))
                return documentIdWithDashes.Replace("-", "");
            return documentIdWithDashes;
        }
        
        private static string AddDashesIfNumericId(string text)
        {
            // Inserting at 6 before 3 keeps the second index valid: 123456789 becomes 123456-789,
            // then 123-456-789.
            if (Regex.IsMatch(text, "^[0-9]{9}$"))
                return text.Insert(6, "-").Insert(3, "-");
            return text;
        }

        private static string ToString(Schemes scheme)
        {
            return scheme.ToString().ToLowerInvariant();
        }

        public static bool IsValidDocumentIdentifier(string docIdOrUrl)
        {
            //if its already a valid id, return true
            if (IsValidDocumentId(docIdOrUrl))
                return true;

            //return true if its either a valid web url or a valid document url
            return IsValidWebUrl(docIdOrUrl) || IsValidUrl(docIdOrUrl);
        }

        public static string GetId(string documentIdOrUrl)
        {
            if (!IsValidDocumentIdentifier(documentIdOrUrl))
                throw new DocumentUrlException($"'{documentIdOrUrl}' is not a valid document Id or document url");

            //is the doc id, so return
            if(IsValidDocumentId(documentIdOrUrl))
                return documentIdOrUrl;

            //not a doc id, must be a document url, so parse and return doc id
            var url = new DocumentUrl(documentIdOrUrl);
            // An id is returned exactly as given, dashes included, while an address is reduced to
            // its first path segment.
            return url.DocumentId;
        }

        /// <summary>
        /// Each name, lowercased, is the URL scheme, e.g. Sketch maps to sketch.
        /// </summary>
        public enum Schemes
        {
            Sketch,
            Flow,
            Paper
        }
    }

    public class DocumentUrlException : ApplicationException
    {
        public DocumentUrlException(string message) : base(message) { }
    }
}
