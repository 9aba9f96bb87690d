/*
 * Carries the inputs of a share-start run: total size of the files, a temporary package id, a
 * resend flag and an optional list of files from an existing package.
 */
using Quavilor.ValnoRia.Notification.Data;
using System.Collections.Generic;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public class RunShareStartCommandData
    {
        public long TotalFileSizes { get; set; }
        public string TempPackageId { get; set; } = string.Empty;
        public bool IsResend { get; set; } = false;

        /// <summary>
        /// This list stays null unless the caller sets it.
        /// </summary>
        public List<FileData> ExistPackageFileDataList { get; set; } = null;
    }
}
