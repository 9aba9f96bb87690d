// Stand-in for Windows.ApplicationModel.DataTransfer.HtmlFormatHelper: builds the clipboard's
// HTML format (CF_HTML), a header of byte offsets into the UTF-8 text followed by the fragment
// wrapped in a document.
using System.Text;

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
    }
}
