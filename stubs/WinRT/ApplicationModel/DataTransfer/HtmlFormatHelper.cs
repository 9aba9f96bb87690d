// Stand-in for Windows.ApplicationModel.DataTransfer.HtmlFormatHelper: builds the clipboard's
// HTML format (CF_HTML), a header of byte offsets into the UTF-8 text followed by the fragment
// wrapped in a document, and takes the fragment out of it again, without its scripts.
using System.Text;
using System.Text.RegularExpressions;

namespace Windows.ApplicationModel.DataTransfer
{
    public static class HtmlFormatHelper
    {
        private const string HeaderFormat = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
        private const string DocumentStart = "<html><body>\r\n<!--StartFragment-->";
        private const string DocumentEnd = "<!--EndFragment-->\r\n</body></html>";

        public static string CreateHtmlFormat(string htmlFragment)
        {
            int startHtml = string.Format(HeaderFormat, 0, 0, 0, 0).Length;
            int startFragment = startHtml + Encoding.UTF8.GetByteCount(DocumentStart);
            int endFragment = startFragment + Encoding.UTF8.GetByteCount(htmlFragment);
            int endHtml = endFragment + Encoding.UTF8.GetByteCount(DocumentEnd);
            return string.Format(HeaderFormat, startHtml, endHtml, startFragment, endFragment) + DocumentStart + htmlFragment + DocumentEnd;
        }

        // Text without the header's fragment offsets has no fragment: the result is empty.
        public static string GetStaticFragment(string htmlFormat)
        {
            var start = Regex.Match(htmlFormat, @"^StartFragment:(\d+)", RegexOptions.Multiline);
            var end = Regex.Match(htmlFormat, @"^EndFragment:(\d+)", RegexOptions.Multiline);
            if (!start.Success || !end.Success)
            {
                return string.Empty;
            }

            var bytes = Encoding.UTF8.GetBytes(htmlFormat);
            var startFragment = int.Parse(start.Groups[1].Value);
            var fragment = Encoding.UTF8.GetString(bytes, startFragment, int.Parse(end.Groups[1].Value) - startFragment);
            return Regex.Replace(fragment, @"<script\b.*?</script\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
