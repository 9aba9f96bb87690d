/*
 * Holds fetched document text together with a redirect Uri built from a scheme and host. The Uri's
 * absolute form is logged when the object is built.
 */
using Quavilor.Foundation.Diagnostics;
using System;

namespace Quavilor.Network
{
    public class HttpResponse
    {
        public string DocumentContent { get; set; } = string.Empty;

        public HttpResponse(string documentContent, string scheme, string host)
        {
            DocumentContent = documentContent;
            RedirectUrl = new Uri(scheme + "://" + host);
            LogManager.Instance.Write("AbsoluteUri: " + RedirectUrl.AbsoluteUri);
        }

        public Uri RedirectUrl { get; set; }
    }
}
