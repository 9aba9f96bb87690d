/*
 * Parses a video MMS part: the type is fixed to Video, and the fallback extension is taken from
 * the MIME subtype.
 */
using System.Linq;

using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification.MMS
{
    public sealed class VideoMMSParser : MMSParser
    {
        public VideoMMSParser(MMSContentsDataContract source, long ticks) : base(source, ticks) { }

        protected override int GetMMSType()
        {
            return (int)MMSContentsType.Video;
        }

        /// <summary>
        /// Example: "video/MP4" becomes "mp4", used only when the file name has no dot.
        /// </summary>
        protected override string GetNewExtension()
        {
            return GetSourceLowerType().Split('/').Last();
        }
    }
}
