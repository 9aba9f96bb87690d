using System;
using System.Text.RegularExpressions;

namespace Quavilor.Data.RegularExpression
{
    /// <summary>
    /// Finds a web address in a text: the first one that starts with http://, https:// or www. and
    /// runs to the next blank, quote or angle bracket.
    /// </summary>
    public sealed class UrlExpression
    {
        private static readonly Regex httpUrlExpression = new Regex(@"(https?://|www\.)[^\s""'<>]+", RegexOptions.IgnoreCase);

        /// <summary>
        /// Returns the first address in text, or an empty string when there is none. With addScheme,
        /// an address found without a scheme (www.) is given "http://" so it can be opened. A null
        /// text throws ArgumentNullException.
        /// </summary>
        public static string GetHttpUrl(string text, bool addScheme)
        {
            string url = httpUrlExpression.Match(text).Value;
            if (addScheme && url.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
            {
                return "http://" + url;
            }
            return url;
        }
    }
}
