/*
 * Fetches a web page over HTTP and pulls link-preview data out of its raw markup: language, title,
 * description, a preview image and a favicon, with images saved as files in the app's local
 * folder. Pages are fetched with HttpWebRequest and accepted only when the Content-Type contains
 * text/html and no declared length exceeds 5 MB. The text is decoded with the header charset or a
 * meta-declared one, then split on '<' so each array entry begins at a tag name. Extraction is
 * plain substring search over those fragments, tried in fixed priority lists, with
 * GetAttributeValue reading the first quoted value after an attribute name. LoadUrlInformation and
 * LoadFavicon first reuse a saved file younger than 30 days and check connectivity before any
 * request, and GetHtmlFormat wraps the results in an HTML clipboard fragment.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using Windows.Storage;
using Quavilor.Data.RegularExpression;
using System.Net.Http;
using Quavilor.Foundation.Diagnostics;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using Windows.System.UserProfile;
using Windows.ApplicationModel.DataTransfer;

namespace Quavilor.Network
{
    /// <summary>
    /// Defineds HtmlParser class, which is parsing HTML page to get required information like page title, favicon etc.
    /// </summary>
    public class HtmlParser
    {
        #region Constants
        /// <summary>
        /// Marker compared against UrlInformation fields in GetHtmlFormat, where a field equal to
        /// it is replaced with a default; nothing in this class assigns it.
        /// </summary>
        public static readonly string NoDataTag = "NoData";
        /// <summary>
        /// These search markers are lowercase and include the trailing '='. Plain Contains lookups
        /// on raw fragments are case-sensitive, while GetAttributeValue lowercases the fragment
        /// before searching.
        /// </summary>
        private static readonly string languageTag = "lang=";
        private static readonly string charSetTag = "charset=";
        private static readonly string contentTag = "content=";

        //5MB size , can be change after analysis
        private static readonly long maxContentLengthSize = 5242880;
        /// <summary>
        /// Matched as a substring of the response Content-Type in IsValidContentType, so a value
        /// such as text/html; charset=utf-8 also passes.
        /// </summary>
        private const string textHtmlContentType = "text/html";
        /// <summary>
        /// Before Encoding.GetEncoding is called, a charset that lowercases to ms949 is swapped for
        /// the name below; see GetLowCharSetTag.
        /// </summary>
        private const string ms949LowCharSet = "ms949";
        private const string kscLowCharSet = "ks_c_5601-1987";
        /// <summary>
        /// Found with a case-sensitive Contains over raw fragments, so a meta tag written as
        /// Content-Type does not match here and the charset= fallback is used instead.
        /// </summary>
        private const string contentTypeDocumentContentName = "content-type";

        #region httpRequestHeader
        /// <summary>
        /// Headers sent by BuildRequest on every page fetch; SaveThumbnail downloads with
        /// HttpClient and does not send them.
        /// </summary>
        private const string httpRequestHeaderUserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; rv:11.0) like Gecko";
        private const string httpRequestHeaderAccept = "application/xml,application/xhtml+xml,application/json,text/html;q=0.9,text/plain;q=0.8,image/png,*/*;q=0.5";
        /// <summary>
        /// identity asks the server not to compress the body, because response streams are read
        /// straight into text with no decompression step.
        /// </summary>
        private const string httpRequestHeaderAcceptEncoding = "identity";
        #endregion
        #region UrlInformation
        /// <summary>
        /// Specifies priority of element attribute for page image.
        /// From Higher To Lower.
        /// 1. 'property="og:image"'      - image URL
        /// 2. 'property='og:image''      - image URL
        /// 3. 'name="twitter:image"'     - image URL
        /// 4. 'rel="image_src"'          - image URL
        /// 5. 'name="thumbnail"'         - image URL
        /// 6. 'alt="Cover art"'          - image URL
        /// 7. 'itemprop="image"'         - image URL
        /// 8. 'id="landingImage"'        - image URL (data-old-hires)
        /// 9. 'id="landingImage"'        - image URL (src)
        /// 10. 'hidefocus="true"'        - image URL
        /// 11. 'rel="apple-touch-icon"'  - image URL
        /// 12. 'rel="icon"'              - image URL
        /// 13. 'rel="shortcut icon"'     - image URL
        /// 14. 'id="favicon"'            - image URL
        /// 15. 'img src'                 - image URL
        /// </summary>
        private static readonly List<HtmlElement> imageSet = new List<HtmlElement>
        {
            new HtmlElement("property=\"og:image\"", contentTag),
            new HtmlElement("property='og:image'", contentTag),
            new HtmlElement("name=\"twitter:image\"", contentTag),
            new HtmlElement("rel=\"image_src\"", "href="),
            new HtmlElement("name=\"thumbnail\"", contentTag),
            new HtmlElement("alt=\"Cover art\"", "src="),
            new HtmlElement("itemprop=\"image\"", contentTag),
            new HtmlElement("id=\"landingImage\"", "data-old-hires="),
            new HtmlElement("id=\"landingImage\"", "src="),
            new HtmlElement("hidefocus=\"true\"", "src="),
            new HtmlElement("rel=\"apple-touch-icon\"", "href="),
            new HtmlElement("rel=\"icon\"", "href="),
            new HtmlElement("rel=\"shortcut icon\"", "href="),
            new HtmlElement("id=\"favicon\"", "href="),
            new HtmlElement("img src=", "img src=")
        };

        /// <summary>
        /// Specifies priority of element attribute for page title.
        /// From Higher To Lower.
        /// 1. 'name="title"'         - title
        /// 2. 'property="og:title"'  - title
        /// 3. 'name="twitter:title"' - title
        /// </summary>
        private static readonly List<HtmlElement> titleSet = new List<HtmlElement>
        {
            new HtmlElement("name=\"title\"", contentTag),
            new HtmlElement("property=\"og:title\"", contentTag),
            new HtmlElement("name=\"twitter:title\"", contentTag)
        };

        /// <summary>
        /// Specifies priority of element attribute for page description.
        /// From Higher To Lower.
        /// 1. 'name="description"'         - description
        /// 2. 'property="og:description"'  - description
        /// 3. 'name="twitter:description"' - description
        /// </summary>
        private static readonly List<HtmlElement> descriptionSet = new List<HtmlElement>
        {
            new HtmlElement("name=\"description\"", contentTag),
            new HtmlElement("property=\"og:description\"", contentTag),
            new HtmlElement("name=\"twitter:description\"", contentTag)
        };
        #endregion

        #region Faviocn
        private const string FaviconIcoFileName = "favicon.ico";
        private const string BloggerDotCom = "blogger.com";
        /// <summary>
        /// The only attribute read from img fragments in the last-resort image scan.
        /// </summary>
        private const string absSrcTag = "abs:src=";
        private const string ImageName = "img";
        private const string HrefAttribute = "href";
        private const string SlashAndfaviconIcoFileName = "/favicon.ico";
        /// <summary>
        /// Has no closing quote, so it also matches longer rel values that begin with
        /// apple-touch-icon, such as apple-touch-icon-precomposed.
        /// </summary>
        private const string relAppleTouchIcon = "rel=\"apple-touch-icon";
        /// <summary>
        /// Three casings are listed because matching uses case-sensitive Contains; other mixes such
        /// as Shortcut icon are not recognized.
        /// </summary>
        private const string relLowShortcutIcon= "rel=\"shortcut icon\"";
        private const string relFirstUpperShortcutIcon = "rel=\"Shortcut Icon\"";
        private const string relUpperShortcutIcon = "rel=\"SHORTCUT ICON\"";
        /// <summary>
        /// Matches only when icon directly follows rel=", so it does not match inside rel="shortcut
        /// icon".
        /// </summary>
        private const string relIcon = "rel=\"icon\"";
        #endregion
        #endregion

        #region Building and getting HTTP Response
        /// <summary>
        /// Sets initial information to build web request.
        /// </summary>
        public static WebRequest BuildRequest(string requestUrl, string method = "")
        {
            // Creating URI to web resource
            WebRequest request = WebRequest.Create(requestUrl);
            // Setting request headers
            ((HttpWebRequest)request).UserAgent = httpRequestHeaderUserAgent;
            ((HttpWebRequest)request).Accept = httpRequestHeaderAccept;
            // Uses the user's first preferred language; FirstOrDefault gives null when the list is
            // empty.
            request.Headers.Add("accept-language", GlobalizationPreferences.Languages.FirstOrDefault());
            request.Headers.Add("accept-encoding", httpRequestHeaderAcceptEncoding);

            // An empty method leaves the request at its default, which is GET for HttpWebRequest;
            // every caller in this class passes an empty string.
            if (string.IsNullOrEmpty(method) == false)
            {
                request.Method = method;
            }
            return request;
        }

        /// <summary>
        /// Sends HTTP request to url & gets response
        /// </summary>
        private static async Task<HttpResponse> GetHttpResponse(string requestUrl)
        {
            // Stays null when the response is not HTML or is over the size limit, and callers
            // treat null as no page.
            HttpResponse httpResponse = null;

            // Network failures and error statuses surface as WebException from GetResponseAsync
            // and are not caught here; both callers wrap this call in their own try blocks.
            using (WebResponse response = await BuildRequest(requestUrl, "").GetResponseAsync())
            {
                // ContentLength is -1 when the server sends no length, and -1 passes the size
                // check, so only a declared length above the limit is rejected.
                if (IsValidContentType(response.ContentType, response.ContentLength, textHtmlContentType))
                {
                    string content = await GetResponseDocumentContent(response, requestUrl);
                    // ResponseUri is the address reached after any redirects; its scheme and host
                    // are what the HttpResponse receives, not those of requestUrl.
                    httpResponse = new HttpResponse(content, response.ResponseUri.Scheme, response.ResponseUri.Host);
                }
            }
            return httpResponse;
        }

        #region Converting response to document content
        /// <summary>
        /// Converts response to document content if response has charset tag else catch <meta content= > tag and converts response to document content
        /// </summary>
        private static async Task<string> GetResponseDocumentContent(WebResponse response, string requestUrl)
        {
            string documentContent;
            // The check is case-sensitive, so a header written with Charset= takes the meta-tag
            // path instead.
            if (response.ContentType.Contains(charSetTag))
            {
                documentContent = GetDocumentContentWithCharSetTag(response);
            }
            else
            {
                // Without a header charset, the body is read once to look for a meta declaration
                // and may then be fetched a second time.
                documentContent = await GetDocumentContentWithoutCharSetTag(response, requestUrl);
            }
            return documentContent;
        }

        /// <summary>
        /// Converts response to document content
        /// </summary>
        private static string GetDocumentContentWithCharSetTag(WebResponse response)
        {
            // Keeps everything after charset=. For example, text/html; charset=EUC-KR; x=1 gives
            // EUC-KR; x=1, and the next step cuts at ';' to leave EUC-KR.
            string charSet = response.ContentType.Substring(response.ContentType.IndexOf(charSetTag) + charSetTag.Length);
            if (charSet.Contains(';'))
            {
                charSet = charSet.Substring(0, charSet.IndexOf(';'));
            }
            return GetDocumentContentFromWebResponse(charSet, response);
        }

        /// <summary>
        /// Catches <meta content= > tag and converts response to document content
        /// </summary>
        private static async Task<string> GetDocumentContentWithoutCharSetTag(WebResponse response, string requestUrl)
        {
            string documentContent = string.Empty;
            // Gets page head from html
            using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
            {
                // The first read uses StreamReader's default UTF-8 decoding, and this text is
                // returned as is when no usable meta charset is found.
                documentContent = streamReader.ReadToEnd();
                // Splitting on '<' makes each entry start at a tag name, e.g. meta
                // http-equiv="content-type" content="text/html; charset=euc-kr">.
                string[] documentContentSplit = documentContent.Split('<');
                // Selects sub element <content-type>
                string detectedElement = documentContentSplit.FirstOrDefault(s => s.Contains(contentTypeDocumentContentName));
                // Fallback for pages that declare a charset without a lowercase content-type
                // marker, including meta tags whose http-equiv is capitalized.
                if (string.IsNullOrEmpty(detectedElement))
                {
                    detectedElement = documentContentSplit.FirstOrDefault(s => s.Contains(charSetTag));
                }
                // A null detectedElement makes GetAttributeValue fail internally and return empty,
                // which skips the re-decoding step.
                string metaContent = GetAttributeValue(detectedElement, contentTag);
                if (!string.IsNullOrEmpty(metaContent)) // isNotEmpty
                {
                    // From text/html; charset=euc-kr this yields euc-kr; a value without charset=
                    // is used whole as the charset name.
                    string charSet = metaContent.Contains(charSetTag) ? metaContent.Substring(metaContent.IndexOf(charSetTag) + charSetTag.Length) : metaContent;
                    if (!string.IsNullOrEmpty(charSet))
                    {
                        // Sends HTTP request to url
                        using (WebResponse secondResponse = await BuildRequest(requestUrl, "").GetResponseAsync())
                        {
                            // The first response stream has already been consumed, so the page is
                            // requested again and the new body is decoded with the detected
                            // charset.
                            documentContent = GetDocumentContentFromWebResponse(charSet, secondResponse);
                        }
                    }
                }
            }
            return documentContent;
        }

        /// <summary>
        /// Read the response to the end of the document
        /// </summary>
        private static string GetDocumentContentFromWebResponse(string charSet, WebResponse response)
        {
            string documentContent;
            // The name is lowercased and ms949 is mapped before lookup; Encoding.GetEncoding
            // throws ArgumentException for a name it does not know, and that exception leaves this
            // method.
            Encoding encoding = Encoding.GetEncoding(GetLowCharSetTag(charSet));
            using (StreamReader streamReader = new StreamReader(response.GetResponseStream(), encoding))
            {
                documentContent = streamReader.ReadToEnd();
            }
            return documentContent;
        }

        /// <summary>
        /// Returns lower case the characterset tag if characterset tag is 'ms949'
        /// </summary>
        private static string GetLowCharSetTag(string charSet)
        {
            string tempCharSet = charSet.ToLowerInvariant();
            // Example: MS949 becomes ms949 and is then replaced with ks_c_5601-1987, while UTF-8
            // only becomes utf-8.
            tempCharSet = tempCharSet == ms949LowCharSet ? kscLowCharSet : tempCharSet;
            return tempCharSet;
        }
        #endregion
        /// <summary>
        /// Check the content type is valid 
        /// </summary>
        internal static bool IsValidContentType(string contentType, long contentLength, string validContentType)
        {
            // A null or empty type is rejected without logging.
            if (string.IsNullOrEmpty(contentType))
            {
                return false;
            }

            // maxContentLengthSize is 5,242,880 bytes (5 × 1024 × 1024), so a body declared at
            // exactly that size is still accepted.
            if (!contentType.Contains(validContentType) || contentLength > maxContentLengthSize)
            {
                // Only rejections of a non-empty type are logged, with both header values.
                LogManager.Instance.Write(string.Format("ContentType: {0}, ContentLength: {1}", contentType, contentLength));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns image url by protocol from image path
        /// </summary>
        internal static string GetImageUrl(string imagePath, string protocol, string host)
        {
            if (imagePath.StartsWith("//"))
            {
                return protocol + ":" + imagePath;
            }
            // Image path is exact URL(start with http or https), then return this URL
            if (imagePath.StartsWith("http"))
            {
                // Any path starting with http, https included, is treated as absolute and
                // normalized through UrlExpression.GetHttpUrl.
                return UrlExpression.GetHttpUrl(imagePath, true);
            }
            // Relative paths are resolved against the site root built from protocol and host, not
            // against the page's directory: img/a.png on a page under /b/c.html still ends up at
            // the root.
            string urlHeader = protocol + "://" + host;
            // Custom root URL case, ex) <img src="/test.png" alt="test page">
            if (imagePath.StartsWith("/"))
            {
                return urlHeader + imagePath;
            }
            //Temp workaround for blogger urls
            if (urlHeader.EndsWith(BloggerDotCom))
            {
                return urlHeader + "/about/" + imagePath;
            }
            return urlHeader + "/" + imagePath;
        }
        #endregion
        #region Element's attributes
        #region Get attribute value from html element
        /// <summary>
        /// Divides string and returns value inside of double quotation mark
        /// </summary>
        private static string GetAttributeValue(string element, string attribute)
        {
            // Returned unchanged whenever anything below throws, so every failure comes back as an
            // empty string.
            string detectedString = string.Empty;
            try
            {
                // Get position of the start and the end of attribute value in "element(HTML tag)"
                string lowerCaseElement = element.ToLowerInvariant();
                // Both positions stay -1 until quotes are found, and leftover -1 values make
                // Substring throw, which the catch turns into an empty result. When the attribute
                // is absent, IndexOf gives -1 and the scan starts at attribute.Length - 1. Only
                // the search uses the lowercased copy; the value is cut from the original text, so
                // its case is kept.
                int attributeValuePositionStart = -1;
                int attributeValuePositionEnd = -1;
                // Find value of attribute 
                for (int index = lowerCaseElement.IndexOf(attribute) + attribute.Length; index < element.Length; index++)
                {
                    // The first quote of either kind opens the value, and only the same kind
                    // closes it, so content='say "hi"' yields say "hi".
                    if (element[index] == '\"' || element[index] == '\'')
                    {
                        if (attributeValuePositionStart == -1)
                        {
                            // Start points just past the opening quote; the opening character is
                            // read back at attributeValuePositionStart - 1 to find its closing
                            // match.
                            attributeValuePositionStart = index + 1;
                        }
                        else if (element[index] == element[attributeValuePositionStart - 1])
                        {
                            // Example: in meta name="description" content="Hi" with attribute
                            // content=, the scan reaches the quote after content=, start moves one
                            // past it, the next double quote ends the value, and the substring is
                            // Hi.
                            attributeValuePositionEnd = index;
                            break;
                        }
                    }
                }
                // Get value by substring
                detectedString = element.Substring(attributeValuePositionStart, attributeValuePositionEnd - attributeValuePositionStart);
            }
            catch (Exception ex)
            {
                // Also catches a null element, which fails at ToLowerInvariant, and a value with
                // no closing quote.
                LogManager.Instance.Write("exception: " + ex.Message);
            }
            return detectedString;

        }

        /// <summary>
        /// Gets value from element
        /// Ex) '<meta name="description" content="value" />'
        /// </summary>
        private static string ExtractHtmlAttributeValue(string[] parsedHtml, List<HtmlElement> elementSet, UrlInformationType tagType)
        {
            // Handling Title case
            if (tagType == UrlInformationType.Title)
            {
                // For titles, the text inside the title tag outranks every meta entry in titleSet;
                // the meta tags are used only when that text is missing or empty.
                string attributeValue = GetAttributeValueFromTitleTag(parsedHtml);
                if (!string.IsNullOrEmpty(attributeValue))
                {
                    return attributeValue;
                }
            }

            // Entries are tried in list order. For each entry only the first fragment whose
            // lowercased text contains the marker is read, and an empty value moves on to the next
            // entry.
            foreach (HtmlElement element in elementSet)
            {
                string detectedElement = parsedHtml.FirstOrDefault(s => s.ToLowerInvariant().Contains(element.Tag));
                if (!string.IsNullOrEmpty(detectedElement))
                {
                    string value = GetAttributeValue(detectedElement, element.Attribute);
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
            }
            // Only images get a last-resort scan, which never returns empty, so for images this
            // method always yields a non-empty string.
            return tagType == UrlInformationType.Image ? GetAttributeValueForImageType(parsedHtml) : string.Empty;
        }

        /// <summary>
        /// Reads the text after title&gt; in the first fragment that starts with it: title News
        /// /title in tags splits into title&gt;News, which gives News. Title tags with attributes,
        /// or with a space before &gt;, are not matched.
        /// </summary>
        private static string GetAttributeValueFromTitleTag(string[] parsedHtml)
        {
            string titleTag = "title>";
            string detectedString = parsedHtml.FirstOrDefault(s => s.ToLowerInvariant().StartsWith(titleTag));
            if (string.IsNullOrEmpty(detectedString))
            {
                return string.Empty;
            }
            int titleTagLength = titleTag.Length;
            return detectedString.Substring(titleTagLength);
        }

        /// <summary>
        /// Last-resort image search over fragments containing img, matched case-sensitively
        /// anywhere in the fragment. It returns the first non-empty abs:src= value, or favicon.ico.
        /// </summary>
        private static string GetAttributeValueForImageType(string[] parsedHtml)
        {
            IEnumerable<string> htmlElements = parsedHtml.Where(s => s.Contains(ImageName));
            // With no candidate fragments, the favicon name is returned at once.
            if (htmlElements != null && htmlElements.Count() <= 0)
            {
                return FaviconIcoFileName;
            }

            foreach (string detectedString in htmlElements)
            {
                // Only fragments carrying abs:src= are read here; ordinary src attributes are not
                // considered.
                if (detectedString.Contains(absSrcTag))
                {
                    string attribute = absSrcTag;
                    string value = GetAttributeValue(detectedString, attribute);
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
            }
            return FaviconIcoFileName;
        }

        private static string GetStartWithDotAndSlashFaviconUriString(string uriScheme, string faviconUrlStr, string[] splitPath, string startString)
        {
            string sub1 = "";
            for (int i = 2; i < splitPath.Length - 2; i++)
            {
                sub1 = sub1 + splitPath[i] + "/";
            }
            string sub2 = faviconUrlStr.Substring(startString.Length, faviconUrlStr.Length - startString.Length);
            return uriScheme + "://" + sub1 + sub2;
        }
        #endregion


        /// <summary>
        /// Saves image from source URL to the local folder. Returns the number of saved bytes, 0 when nothing was saved.
        /// </summary>
        private static async Task<int> SaveThumbnail(string sourcePath, string targetName)
        {
            LogManager.Instance.Write("(+)");
            // Stays 0 on a non-success status, and callers read 0 as failure. An empty body also
            // gives 0, even though an empty file has been created.
            int bufferLength = 0;
            using (var httpclient = new HttpClient())
            {
                // Network errors raised by GetAsync are not caught here and propagate to the
                // caller.
                var responseMessages = await httpclient.GetAsync(sourcePath);
                if (responseMessages != null && responseMessages.IsSuccessStatusCode == true)
                {
                    byte[] bufferBytes = await responseMessages.Content.ReadAsByteArrayAsync();
                    // ReplaceExisting means a refresh overwrites the earlier file of the same
                    // name.
                    StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync(targetName, CreationCollisionOption.ReplaceExisting);
                    using (IRandomAccessStream outputStream = await file.OpenAsync(FileAccessMode.ReadWrite))
                    {
                        await outputStream.WriteAsync(bufferBytes.AsBuffer());
                        await outputStream.FlushAsync();
                        LogManager.Instance.Write("Buffer length: " + bufferBytes.Length);
                        bufferLength = bufferBytes.Length;
                    }
                }
            }
            return bufferLength;
        }
        #endregion

        #region Load image
        /// <summary>
        /// Checks whether the saved image file exists and is less than 30 days old
        /// </summary>
        internal static async Task<bool> IsThumbnailSavedWithinMonth(string thumbnailFileName, StorageFolder folder = null)
        {
            try
            {
                // Callers pass no folder, so the app's local folder is checked, which is where
                // SaveThumbnail writes.
                if (folder == null)
                {
                    folder = ApplicationData.Current.LocalFolder;
                }
                // A missing file throws and is caught below, which gives false.
                StorageFile file = await folder.GetFileAsync(thumbnailFileName);
                DateTime now = DateTime.Now;
                Windows.Storage.FileProperties.BasicProperties properties = await file.GetBasicPropertiesAsync();
                // ItemDate.Date drops the time of day, so age is counted from midnight of the
                // file's day. A file dated to a given day counts as 30 days old at midnight 30
                // days later, even if it was written that afternoon.
                TimeSpan span = now - properties.ItemDate.Date;
                if (span.TotalDays < 30)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write(e.Message);
            }
            return false;
        }
        #endregion

        #region Favicon

        /// <summary>
        /// Check is possible to open url
        /// </summary>
        public static async Task<bool> IsPossibleToOpenURL(string url)
        {
            try
            {
                // Any response counts as success. HttpWebRequest raises WebException for error
                // statuses and failed connections, and those give false.
                await BuildRequest(url, "").GetResponseAsync();
                return true;
            }
            catch (Exception e)
            {
                LogManager.Instance.Write(e.Message);
                LogManager.Instance.Write(e.StackTrace);
                return false;
            }
        }


        /// <summary>
        /// Save given favicon image to the local folder
        /// </summary>
        /// <param name="requestUri" type="string">
        ///     <para>
        ///     Requested URL
        ///     </para>
        /// </param>
        /// <param name="uri" type="Uri">
        ///     <para>
        ///     Web URI
        ///     </para>
        /// </param>
        /// <param name="src" type="string">
        ///     <para>
        ///     Element holding the favicon link, or the favicon URL when isLowQuality is true
        ///     </para>
        /// </param>
        /// <returns>
        /// True : Save successfully,
        /// False : Save fail
        /// </returns>
        private static async Task<bool> SaveFavicon(string requestUri, Uri uri, string src, string faviconFileName, bool isLowQuality = false)
        {
            // In low-quality mode src already is the URL (root plus /favicon.ico); otherwise it is
            // a link fragment and its href value is extracted.
            string faviconUrlStr = src;
            if (!isLowQuality)
            {
                faviconUrlStr = GetAttributeValue(src, HrefAttribute);
            }

            LogManager.Instance.Write("Favicon Url : " + faviconUrlStr);
            // The extension test is exact and case-sensitive, so icon.PNG or favicon.ico?v=2 ends
            // the attempt here before any download.
            if (!HasFavicon(faviconUrlStr))
            {
                LogManager.Instance.Write("SaveFavicon Failed. Not found image file from " + faviconUrlStr);
                return false;
            }

            // Absolute URLs are used as is; anything else is rebuilt from the requested URL or the
            // final response URI.
            if (!Uri.IsWellFormedUriString(faviconUrlStr, UriKind.Absolute))
            {
                faviconUrlStr = GetFormedFaviconUriString(requestUri, uri, faviconUrlStr);
            }

            LogManager.Instance.Write("Completed Favicon Url : " + faviconUrlStr);

            // Zero saved bytes, from an error status or an empty body, counts as failure; network
            // exceptions from SaveThumbnail are not caught here.
            if(await SaveThumbnail(faviconUrlStr, faviconFileName) == 0)
            {
                return false;
            }

            return true;
        }

        private static bool HasFavicon(string faviconUrlStr)
        {
            return faviconUrlStr.EndsWith(".ico") || faviconUrlStr.EndsWith(".png") || faviconUrlStr.EndsWith(".jpg") || faviconUrlStr.EndsWith(".gif");
        }

        private static string GetFormedFaviconUriString(string requestUri, Uri uri, string faviconUrlStr)
        {
            // This split of the originally requested URL is used only by the dot-relative cases;
            // the other cases take scheme and host from uri.
            string[] splitPath = requestUri.Split(new char[] {'/'});

            if (faviconUrlStr.StartsWith("../"))
            {
                return GetStartWithDotAndSlashFaviconUriString(uri.Scheme, faviconUrlStr, splitPath, "../");
            }
            else if (faviconUrlStr.StartsWith("./"))
            {
                return GetStartWithDotAndSlashFaviconUriString(uri.Scheme, faviconUrlStr, splitPath, "./");
            }
            else if (faviconUrlStr.StartsWith("//"))
            {
                return uri.Scheme + ":" + faviconUrlStr;
            }
            else
            {
                return uri.Scheme + "://" + uri.Host + faviconUrlStr;
            }
        }

        /// <summary>
        /// Loads saved favicon image
        /// </summary>

        /// <exception cref="System.ArgumentNullException">
        /// Throws ArgumentNullException when 'requestUrl' is 'null'.
        /// </exception>
        public static async Task<string> LoadFavicon(string requestUrl, Guid id)
        {
            // Set just before each low-quality attempt, so the catch block does not retry that
            // fallback after the fallback itself has failed.
            bool tryGetLowQualityFavicon = false;
            requestUrl = UrlExpression.GetHttpUrl(requestUrl, true);
            // Runs before the try block, so a URL that Uri cannot parse throws to the caller.
            Uri uri = new Uri(requestUrl);
            // The name depends only on host and id, e.g. a.com plus the id gives
            // a.com_id_favicon.png, whatever format the icon is actually in.
            string iconFileName = GetFaviconFileName(uri.Host, id);
            // RootUrl starts from the requested host and is replaced by the response's host once
            // GetInfo runs.
            HtmlParser.LoadFaviconInfo loadFaviconInfo = new HtmlParser.LoadFaviconInfo(uri);
            HttpResponse httpResponse = null;

            // If icon is already saved, use it!
            if (await IsThumbnailSavedWithinMonth(iconFileName))
            {
                // A cached icon under 30 days old is returned without a connectivity check or any
                // request.
                return iconFileName;
            }

            try
            {
                if (!InternetConnectivity.IsInternetConnected())
                {
                    return string.Empty;
                }

                // A failed request throws into the catch with httpResponse still null, and that
                // path returns empty without trying the fallback.
                httpResponse = await GetHttpResponse(requestUrl);
                if (httpResponse == null)
                {
                    // Non-HTML or oversized pages give null and end with no favicon.
                    return string.Empty;
                }
                // Splits the page and records the first fragment with an icon rel. TrySaveFavicon
                // searches DocumentContentSplit itself; this value only decides whether it is
                // tried.
                loadFaviconInfo.GetInfo(httpResponse);
                if (string.IsNullOrEmpty(loadFaviconInfo.DetectedFaviconContent))
                {
                    loadFaviconInfo.GetInfo(httpResponse);

                    if (string.IsNullOrEmpty(loadFaviconInfo.DetectedFaviconContent))
                    {
                        tryGetLowQualityFavicon = true;
                        // Pages with no icon link go straight to /favicon.ico on the response's
                        // host.
                        return await GetLowQualityFaviconFileName(requestUrl, httpResponse.RedirectUrl, loadFaviconInfo.RootUrl, iconFileName);
                    }
                }

                // Tries the apple-touch-icon, shortcut icon and icon links in that order, and
                // falls back to /favicon.ico if none of them saves.
                if(!await TrySaveFavicon(loadFaviconInfo.DocumentContentSplit, requestUrl, httpResponse.RedirectUrl, iconFileName))
                {
                    tryGetLowQualityFavicon = true;
                    return await GetLowQualityFaviconFileName(requestUrl, httpResponse.RedirectUrl, loadFaviconInfo.RootUrl, iconFileName);
                }
                return iconFileName;
            }
            catch (Exception e)
            {
                LogManager.Instance.Write(e.Message);
                // If the exception came from the fallback itself, there is nothing left to try.
                if (tryGetLowQualityFavicon)
                {
                    return string.Empty;
                }
                else
                {
                    try
                    {
                        if (httpResponse == null)
                        {
                            return string.Empty;
                        }
                        // Exceptions from the link-based attempts, such as a failed download
                        // inside TrySaveFavicon, still get one try at /favicon.ico; a failure
                        // there is caught below and gives empty.
                        return await GetLowQualityFaviconFileName(requestUrl, httpResponse.RedirectUrl, loadFaviconInfo.RootUrl, iconFileName);
                    }
                    catch (Exception e2)
                    {
                        LogManager.Instance.Write("exception occured when getting low quality favicon");
                        LogManager.Instance.Write(e2.Message);
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the per-request favicon state shared by LoadFavicon and its fallbacks: the site
        /// root, the page split on '&lt;', and the first fragment with an icon rel.
        /// DocumentContentSplit is null until GetInfo runs.
        /// </summary>
        public class LoadFaviconInfo
        {
            public string RootUrl { get; set; } = string.Empty;
            public string[] DocumentContentSplit { get; set; }
            public string DetectedFaviconContent { get; set; } = string.Empty;

            public LoadFaviconInfo(Uri uri)
            {
                this.RootUrl = GetRootUrl(uri.Scheme, uri.Host);
            }

            private static string GetRootUrl(string scheme, string host)
            {
                return scheme + "://" + host;
            }

            public void GetInfo(HttpResponse httpResponse)
            {
                // Replaces the root with the scheme and host from the response's RedirectUrl, so
                // the fallback favicon.ico is requested from that host.
                this.RootUrl = GetRootUrl(httpResponse.RedirectUrl.Scheme, httpResponse.RedirectUrl.Host);
                DocumentContentSplit = GetDocumentContentSplit(httpResponse);
                this.DetectedFaviconContent = GetDetectedFaviconContent(DocumentContentSplit);
            }

            private static string[] GetDocumentContentSplit(HttpResponse httpResponse)
            {
                return httpResponse.DocumentContent.Split('<');
            }

            private static string GetDetectedFaviconContent(string[] sp)
            {
                // Gives null when no fragment matches; the caller checks the result with
                // IsNullOrEmpty.
                return sp.FirstOrDefault(s => ContentContainsIconInformation(s));
            }
        }

        private static string GetFaviconFileName(string uriHost, Guid id)
        {
            return string.Format("{0}_{1}_favicon.png", uriHost, id);
        }

        private static string GetFaviconUrl(string rootUrl)
        {
            return rootUrl + SlashAndfaviconIcoFileName;
        }

        private static bool ContentContainsIconInformation(string content)
        {
            return content.Contains(relAppleTouchIcon) || ContentContainsShortcutIconInformation(content) || content.Contains(relIcon);
        }

        private static bool ContentContainsShortcutIconInformation(string content)
        { 
            return content.Contains(relLowShortcutIcon) || content.Contains(relFirstUpperShortcutIcon) || content.Contains(relUpperShortcutIcon);
        }

        private static async Task<string> GetLowQualityFaviconFileName(string requestUrl, Uri redirectUrl, string rootUrl, string iconFileName)
        {
            // Saves rootUrl/favicon.ico under the usual icon name. isLowQuality makes SaveFavicon
            // use the URL directly, the .ico ending passes HasFavicon, and exceptions are left to
            // LoadFavicon's handler.
            if (!await SaveFavicon(requestUrl, redirectUrl, GetFaviconUrl(rootUrl), iconFileName, true))
            {
                LogManager.Instance.Write("No favicon");
                return string.Empty;
            }
            LogManager.Instance.Write("Saved low quality favicon");
            return iconFileName;
        }

        private static async Task<bool> TrySaveFavicon(string[] sp, string requestUrl, Uri redirectUrl, string iconFileName)
        {
            // Each rel kind is tried only on its first matching fragment. A failed save, such as
            // an href with an unsupported extension, moves on to the next kind.
            string detectedContent = sp.FirstOrDefault(s => s.Contains(relAppleTouchIcon));
            if (!string.IsNullOrEmpty(detectedContent))
            {
                if (await SaveFavicon(requestUrl, redirectUrl, detectedContent, iconFileName))
                {
                    return true;
                }
            }
            detectedContent = sp.FirstOrDefault(s => ContentContainsShortcutIconInformation(s));
            if (!string.IsNullOrEmpty(detectedContent))
            {
                if (await SaveFavicon(requestUrl, redirectUrl, detectedContent, iconFileName))
                {
                    return true;
                }
            }
            detectedContent = sp.FirstOrDefault(s => s.Contains(relIcon));
            if (!string.IsNullOrEmpty(detectedContent))
            {
                if (await SaveFavicon(requestUrl, redirectUrl, detectedContent, iconFileName))
                {
                    return true;
                }
            }
            // False sends LoadFavicon to the /favicon.ico fallback.
            return false;
        }
        #endregion

        #region HTML format supporting
        /// <summary>
        /// Gets HTML format from url
        /// </summary>
        public static async Task<string> GetHtmlFormat(string requestUrl)
        {
            string documentContent = string.Empty;

            // Guid.Empty gives an empty thumbnail name and isForShare blocks any image download,
            // so only the page text and the image URL are gathered.
            UrlInformation urlInfo = await LoadUrlInformation(requestUrl, Guid.Empty, false, true);
            // LoadUrlInformation returns null when offline, when the fetch fails or when the page
            // is not HTML; any of these ends here with an empty string.
            if (urlInfo != null)
            {
                // Fields equal to NoDataTag fall back to en for the language and to empty text for
                // the others.
                string language = urlInfo.Language != NoDataTag ? urlInfo.Language : "en";
                string url = urlInfo.ImageUrl != NoDataTag ? urlInfo.ImageUrl : "";
                string title = urlInfo.Title != NoDataTag ? urlInfo.Title : "";
                string descriptioon = urlInfo.Description != NoDataTag ? urlInfo.Description : "";

                // Each value is HTML-encoded before it goes into the template, and
                // HtmlFormatHelper.CreateHtmlFormat wraps the markup in the clipboard HTML format
                // used for data transfer.
                return HtmlFormatHelper.CreateHtmlFormat(string.Format(htmlfragmentFormat,
                    WebUtility.HtmlEncode(language),
                    WebUtility.HtmlEncode(url),
                    WebUtility.HtmlEncode(requestUrl),
                    WebUtility.HtmlEncode(title),
                    WebUtility.HtmlEncode(descriptioon)));
            }
            return string.Empty;
        }

        /// <summary>
        /// string.Format template: {0} is the language, {1} the image src, {2} the link href, {3}
        /// the title and {4} the description. CSS braces are doubled so that Format emits single
        /// braces, and any new literal brace must be doubled the same way.
        /// </summary>
        private static string htmlfragmentFormat = @"
                   <html dir=""ltr"" lang=""{0}"">
                        <head>
                          <style>
                            .snippet-div {{ width:575px; height:155px; overflow:auto; }}
                            .snippet-images-div {{ float:left; position:relative; width:200px; height:150px; }}
                            .snippet-image-main {{ margin-left:auto; max-width:200px; max-height:150px; }}
                            .snippet-image-secondary {{ display: none; }}
                            .snippet-spacer-div {{ float:left; position:relative; width:10px; height:150px; }}
                            .snippet-info-div {{ float:left; position:relative; width:360px; height:150px; }}
                            .snippet-info-title-div {{ direction:ltr; height:30px; white-space:nowrap; overflow:hidden; text-overflow:ellipsis; }}
                            .snippet-info-URL-div {{ direction:ltr; font:16pt ""Segoe UI""; text-decoration:none; color:#1975D1; }}
                            .snippet-info-description-div {{ padding-top:10px; direction:ltr; font:11pt ""Segoe UI Semilight""; }}
                          </style>
                        </head>
                        <body dir=""ltr"">
                           <div name = ""snippet"" class=""snippet-div"">
                            <!-- OPTIONAL: image(s) and spacer -->
            
                  <div name=""images"" class=""snippet-images-div"">
                    <img class=""snippet-image-main"" width=""200"" src=""{1}""/>
                  </div>

                  <div name=""spacer"" class=""snippet-spacer-div"">
                  </div>



                        <div name=""info"" class=""snippet-info-div"">
                          <!-- Title -->
                          <div name=""title"" class=""snippet-info-title-div"">
                            <a class=""snippet-info-URL-div"" href =""{2}""> {3} </a>
                          </div>

                          <!-- OPTIONAL: description -->
                          <div name=""description"" class=""snippet-info-description-div"">
                            {4}
                          </div>
                        </div>
                      </div>
                    </body>
                  </html>"
                    ;
        #endregion

        /// <summary>
        /// Loads url information (site title, description, image)
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        /// Throws ArgumentNullException when 'requestUrl' is 'null'.
        /// </exception>
        public static async Task<UrlInformation> LoadUrlInformation(string requestUrl, Guid id, bool hasResult = false, bool isForShare= false)
        {
            // Created up front so that partial results survive an exception caught below, and so
            // the finally block always has an object to log.
            UrlInformation urlInfo = new UrlInformation();
            var thumbnailFileName = "";
            try
            {
                // In case of URL is domainAddress Uri.AbsoluteUri add "/" at the end of the URL. Exception handling for this case.
                requestUrl = GetUrlInformationUrl(requestUrl);
                urlInfo.Url = requestUrl;
                // generate thumb file name
                thumbnailFileName = GetUriThumbnailFileName(requestUrl, id);
                // Null only when the URL cannot be parsed; an empty id gives an empty name
                // instead, and processing continues.
                if (thumbnailFileName == null)
                {
                    return null;
                }
                // If Thumbnail is already extracted, send that.
                if (await IsThumbnailSavedWithinMonth(thumbnailFileName))
                {
                    // With hasResult false the cached name is kept but the page is still fetched,
                    // and a new image download may then overwrite the file.
                    urlInfo.ImageFileName = thumbnailFileName;
                    // if this method needs to be finished here, return.
                    if (hasResult)
                    {
                        // This early return carries only Url and ImageFileName.
                        return urlInfo;
                    }
                }
                if (!InternetConnectivity.IsInternetConnected())
                {
                    // Being offline returns null even when a cached thumbnail name is already set.
                    return null;
                }
                HttpResponse httpResponse = null;
                try
                {
                    httpResponse = await GetHttpResponse(requestUrl);
                }catch(Exception ex)
                {
                    LogManager.Instance.Write("GetHttpResponse exception : " + ex.Message);
                    // Fetch errors end with null rather than with a partial result.
                    return null;
                }
                if (httpResponse == null)
                {
                    return null;
                }

                // Each extractor below scans this same fragment array on its own.
                string[] documentContentSplit = httpResponse.DocumentContent.Split('<');
                urlInfo.Language = GetUrlInformationLanguage(documentContentSplit);
                urlInfo.Title = GetUrlInformationTitle(documentContentSplit);
                urlInfo.Description = GetUrlInformationDescription(documentContentSplit);
                // Made absolute with the scheme and host of the response's RedirectUrl; for images
                // the value is never empty because of the favicon.ico fallback.
                urlInfo.ImageUrl = GetUrlInformationImageUrl(documentContentSplit, httpResponse);
                urlInfo.ImageFileName = await UpdateUrlInformationImageFileName(urlInfo, thumbnailFileName, isForShare);
                

            }
            catch (Exception e)
            {
                // Returns whatever fields were filled before the failure.
                LogManager.Instance.Write(e.Message);
            }
            finally
            {
                // Runs on every exit, including the early null returns, because urlInfo itself is
                // never reset.
                if (urlInfo != null)
                {
                    LogManager.Instance.Write("URL Information");
                    LogManager.Instance.WriteMessage("  └ Language: " + urlInfo.Language);
                    LogManager.Instance.WriteMessage("  └ ImageUrl: " + urlInfo.ImageUrl);
                    LogManager.Instance.WriteMessage("  └ ImageFileName: " + urlInfo.ImageFileName);
                    LogManager.Instance.WriteMessage("  └ Title: " + urlInfo.Title);
                    LogManager.Instance.WriteMessage("  └ Description: " + urlInfo.Description);
                    LogManager.Instance.WriteMessage("  └ Url: " + urlInfo.Url);
                }
            }
            return urlInfo;
        }

        private static string GetUrlInformationUrl(string baseUrl)
        {
            try
            {
                return UrlExpression.GetHttpUrl(baseUrl, true);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("URI Exception : " + ex.Message);
            }
            // On failure the input is returned unchanged.
            return baseUrl;
        }

        private static string GetUriThumbnailFileName(string requestUrl, Guid id)
        {
            try
            {
                var requestUri = new Uri(requestUrl);
                //get url information thumbnail with uri.host and id
                return id != Guid.Empty ? string.Format("{0}_{1}_thumb.png", requestUri.Host, id) : string.Empty;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("URI Exception : " + ex.Message);
            }
            return null;
        }


        private static string GetUrlInformationLanguage(string[] parsedDocument)
        {
            string attributeValue = string.Empty;

            // Takes the first fragment containing lang= on any element, usually html lang="ko",
            // which yields ko. The match is case-sensitive and also hits attributes such as
            // hreflang=.
            string detectedString = parsedDocument.FirstOrDefault(s => s.Contains(languageTag));
            if (string.IsNullOrEmpty(detectedString))
            {
                return string.Empty;
            }

            return GetAttributeValue(detectedString, languageTag);
        }


        private static string GetUrlInformationTitle(string[] parsedDocument)
        {
            // Decoding happens twice, here and below, so doubly encoded entities also resolve:
            // &amp;amp; becomes &amp; and then &.
            string title = WebUtility.HtmlDecode(ExtractHtmlAttributeValue(parsedDocument, titleSet, UrlInformationType.Title));

            if (!string.IsNullOrEmpty(title))
            {
                // Only \n is removed, so \r and tabs remain in the title.
                return WebUtility.HtmlDecode(title).Replace("\n", "");
            }
            return string.Empty;
        }


        private static string GetUrlInformationDescription(string[] parsedDocument)
        {
            // Same steps as the title: meta description entries in priority order, two rounds of
            // decoding, then removal of \n.
            string description = WebUtility.HtmlDecode(ExtractHtmlAttributeValue(parsedDocument, descriptionSet, UrlInformationType.Description));

            if (!string.IsNullOrEmpty(description))
            {
                return WebUtility.HtmlDecode(description).Replace("\n", "");
            }
            return string.Empty;
        }


        private static string GetUrlInformationImageUrl(string[] parsedDocument, HttpResponse httpResponse)
        {
            // Entities are decoded first, so a value such as a.png?x=1&amp;y=2 becomes a usable
            // URL before GetImageUrl makes it absolute.
            string imageUrl = WebUtility.HtmlDecode(ExtractHtmlAttributeValue(parsedDocument, imageSet, UrlInformationType.Image));
            if(!string.IsNullOrEmpty(imageUrl))
            {
                return GetImageUrl(imageUrl, httpResponse.RedirectUrl.Scheme, httpResponse.RedirectUrl.Host);
            }
            return string.Empty;
        }

        private static async Task<string>  UpdateUrlInformationImageFileName(UrlInformation urlInfo, string thumbnailFileName, bool isForShare)
        {
            // Without an image URL, the current name is kept, which is the cached thumbnail if one
            // was found.
            if(string.IsNullOrEmpty(urlInfo.ImageUrl))
            {
                return urlInfo.ImageFileName;
            }

            // Share requests never download, so ImageFileName stays as the cache check left it.
            if (isForShare)
            {
                return urlInfo.ImageFileName;
            }

            // A download that saves zero bytes keeps the previous name, so a cached thumbnail
            // stays in use when the refresh returns nothing.
            return await SaveThumbnail(urlInfo.ImageUrl, thumbnailFileName) != 0 ? thumbnailFileName : urlInfo.ImageFileName;
        }

    }
}
