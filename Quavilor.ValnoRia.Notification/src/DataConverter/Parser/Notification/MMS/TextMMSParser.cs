/*
 * Parses a plain-text MMS part: the text goes into the record, and no file is saved.
 */
using System;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification.MMS
{
    public sealed class TextMMSParser : MMSParser
    {
        private const string TextFileExtension = "txt";

        public TextMMSParser(MMSContentsDataContract source, long ticks) : base(source, ticks) { }

        protected override int GetMMSType()
        {
            return (int)MMSContentsType.Text;
        }

        protected override string GetNewExtension()
        {
            return TextFileExtension;
        }

        /// <summary>
        /// The content string is returned as is, with no Base64 decoding.
        /// </summary>
        protected override string GetText()
        {
            return source.String;
        }


        /// <summary>
        /// Returning an empty name bypasses the base GetMMSFile, so text parts never write or copy
        /// a file.
        /// </summary>
        protected override String GetFileName()
        {
            return string.Empty;
        }
    }
}
