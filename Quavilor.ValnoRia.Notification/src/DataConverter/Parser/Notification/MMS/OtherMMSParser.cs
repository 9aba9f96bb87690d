/*
 * Handles attachments whose type matched no specific parser, tagging them with the Others type
 * code and supplying "txt" as the fallback extension for the base parser's file step.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification.MMS
{
    public sealed class OtherMMSParser : MMSParser
    {
        /// <summary>
        /// Used only when the received file name has no dot.
        /// </summary>
        private const string TextFileExtension = "txt";

        public OtherMMSParser(MMSContentsDataContract source, long ticks) : base(source, ticks) { }

        protected override int GetMMSType()
        {
            return (int)MMSContentsType.Others;
        }

        protected override string GetNewExtension()
        {
            // Any unmatched type, binary ones included, gets this extension when its name has no
            // dot.
            return TextFileExtension;
        }
    }
}
