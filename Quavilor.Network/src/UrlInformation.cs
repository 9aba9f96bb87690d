/*
 * Describes a web page's metadata, with each field starting as the "NoData" marker until filled.
 */
namespace Quavilor.Network
{
    public class UrlInformation
    {
        private const string NoDataString = "NoData";

        public string Language { get; set; } = string.Empty;
        public string ImageFileName { get; set; } = string.Empty;
        public string ImageUrl { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;

        /// <summary>
        /// The constructor body runs after the property initializers, so "NoData", not the empty
        /// string, is the starting value of every field.
        /// </summary>
        public UrlInformation()
        {
            Language = NoDataString;
            ImageFileName = NoDataString;
            ImageUrl = NoDataString;
            Title = NoDataString;
            Description = NoDataString;
            Url = NoDataString;
        }
    }
}
