/*
 * Turns one MMS content part into an MMSData record and, for parts with a file, writes that file
 * into the local folder. Parse fills the record in a fixed order: type, display name, text, then
 * file name. Subclasses supply the type and a fallback extension, and may replace GetText and
 * GetFileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.Storage;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification.MMS
{
    public abstract class MMSParser
    {
        protected MMSContentsDataContract source;
        protected long ticks;

        /// <summary>
        /// Created once in the constructor, so calling Parse twice returns the same, refilled
        /// instance.
        /// </summary>
        protected MMSData data;

        protected abstract int GetMMSType();

        protected abstract string GetNewExtension();

        public MMSParser(MMSContentsDataContract source, long ticks)
        {
            this.source = source;
            this.ticks = ticks;
            this.data = new MMSData();
        }

        /// <summary>
        /// GetFileName runs last and may write or copy a file as a side effect.
        /// </summary>
        public MMSData Parse()
        {
            data.Type = GetMMSType();
            data.DisplayFileName = source.FileName;
            data.Text = GetText();
            data.FileName = GetFileName();

            return data;
        }

        /// <summary>
        /// Non-text parts carry no text by default.
        /// </summary>
        protected virtual string GetText()
        {
            return String.Empty;
        }

        /// <summary>
        /// By default the file name comes from saving the part locally; overrides can skip the save
        /// entirely.
        /// </summary>
        protected virtual string GetFileName()
        {
            return GetMMSFile();
        }

        private string GetMMSFile()
        {
            string fileName = this.source.FileName;
            string base64 = this.source.String;
            int hashCode = this.source.HashCode;

            // Example: "photo.v1.png" yields "png", while "photo" has no dot and falls back to
            // GetNewExtension. FileName must not be null.
            string[] splittedFileName = fileName.Split('.');
            string extension = splittedFileName.Length > 1 ? splittedFileName.Last() : GetNewExtension();

            // A rejected extension yields an empty file name and nothing is written.
            if (!FileManager.IsValidExtension(extension))
            {
                return string.Empty;
            }

            // Example: hash 123 and ticks 5000 with "png" give "noti_123_5000.png"; a negative
            // hash keeps its minus sign.
            string localFileName = String.Format("noti_{0}_{1}.{2}", hashCode, ticks, extension);

            // The combined path is made absolute and must still lie inside the local flow folder;
            // otherwise nothing is written.
            string localFilePath = Path.GetFullPath(Path.Combine(FlowFolders.LocalFolder, localFileName));
            if (!FlowFolders.IsFlowLocalFolder(localFilePath))
            {
                return string.Empty;
            }

            // Inline Base64 content is decoded and written to the target path, replacing any file
            // already there; invalid Base64 throws FormatException.
            if (!String.IsNullOrEmpty(base64))
            {
                byte[] binary = Convert.FromBase64String(base64);
                File.WriteAllBytes(localFilePath, binary);

                return localFileName;
            }
            else
            {
                // With no inline data, a local file whose name contains the hash is looked for,
                // and the first match is copied. The new name is returned whether or not a match
                // was found.
                List<string> receviedFileName = FileManager.GetFilesContainKeyword(FlowFolders.LocalFolder, hashCode.ToString());
                if (receviedFileName?.Count > 0)
                {
                    FileManager.CopyFile(receviedFileName.FirstOrDefault(), localFilePath, false);
                }
                return localFileName;
            }
        }

        /// <summary>
        /// Throws if the source Type is null.
        /// </summary>
        protected string GetSourceLowerType()
        {
            return source.Type.ToLowerInvariant();
        }
    }
}
