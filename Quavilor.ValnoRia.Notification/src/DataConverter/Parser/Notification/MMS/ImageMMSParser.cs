/*
 * Parses an image MMS part: the type is fixed to Image, and the fallback file extension is taken
 * from the MIME subtype.
 */
using System.Linq;

using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification.MMS
{
    public sealed class ImageMMSParser : MMSParser
    {
        public ImageMMSParser(MMSContentsDataContract source, long ticks) : base(source, ticks) { }

        protected override int GetMMSType()
        {
            return (int)MMSContentsType.Image;
        }

        /// <summary>
        /// Example: the type "image/JPEG" becomes "jpeg". This is used only when the part's file
        /// name has no dot.
        /// </summary>
        protected override string GetNewExtension()
        {
            return GetSourceLowerType().Split('/').Last();
        }
    }
}
