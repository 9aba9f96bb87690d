/*
 * Marks vCard attachments with the contact type code and supplies "vcf" as the fallback extension
 * to the base parser, which saves the attachment file under a generated name.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification.MMS
{
    public sealed class ContactMMSParser : MMSParser
    {
        /// <summary>
        /// Used only when the received file name has no dot.
        /// </summary>
        private const string ContactFileExtension = "vcf";

        public ContactMMSParser(MMSContentsDataContract source, long ticks) : base(source, ticks) { }

        protected override int GetMMSType()
        {
            return (int)MMSContentsType.Contact;
        }

        protected override string GetNewExtension()
        {
            // A dotless name such as "card" thus becomes "noti_<hash>_<ticks>.vcf", if the file
            // manager accepts "vcf".
            return ContactFileExtension;
        }
    }
}
