/*
 * Finds the folder a drag-and-drop ended in by watching every drive for a temporary marker file.
 * RegisterFileWatcher puts one recursive watcher on each drive root for a file name. Each Created
 * or Changed event passes through CheckSmartViewDropTempFile, which accepts only the marker
 * outside the local folder, deletes it and records its folder as the drop folder; only then does
 * FileSystemChanged fire on a pool thread. DeregisterFileWatcher removes the watchers for one name
 * or all of them, and the shared list is rebuilt on the next registration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Quavilor.Storage;

namespace Quavilor.ValnoRia.Notification.Managers.DragAndDrop
{
    public class DragAndDropFileWatcher
    {
        private static readonly string tempFileName = "~ValnoRia.tmp";
        /// <summary>
        /// Created on the first read of Instance and reused afterwards.
        /// </summary>
        private static DragAndDropFileWatcher instance = null;
        /// <summary>
        /// Null until the first registration, and set back to null when all watchers are removed.
        /// </summary>
        private List<FileSystemWatcher> fileWatchers;

        public static DragAndDropFileWatcher Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DragAndDropFileWatcher();
                }
                return instance;
            }
        }

        #region " Event Handlers "

        /// <summary>
        /// Event handler throwing at the moment that the file is created or changed in the dragging drop folder
        /// </summary>
        public event EventHandler<FileSystemEventArgs> FileSystemChanged;

        #endregion

        #region " Methods "

        /// <summary>
        /// To register Monitoring Targets And File Information
        /// </summary>
        /// <param name="fileName"> File name to register </param>
        public void RegisterFileWatcher(string fileName)
        {
            try
            {
                if (fileWatchers == null)
                {
                    fileWatchers = new List<FileSystemWatcher>();
                }

                // Removes watchers left by an earlier call with the same name, so calling this
                // twice does not watch each drive twice.
                DeregisterFileWatcher(false, fileName);

                //Register watchers for temp file in each drives folders
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    // drive.Name is the drive root, so with IncludeSubdirectories the watcher
                    // covers the whole drive. Drives where setup throws return null and are
                    // skipped.
                    FileSystemWatcher watcher = RegisterFileWatcherForPath(fileName, drive.Name);
                    if (watcher != null)
                    {
                        fileWatchers.Add(watcher);
                    }
                }
            }
            catch (Exception ex)
            {
                Foundation.Diagnostics.LogManager.Instance.Write("Exception : " + ex.Message + " " );
            }
        }

        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        private FileSystemWatcher RegisterFileWatcherForPath(string fileName, string path)
        {
            Foundation.Diagnostics.LogManager.Instance.Write("fileName : " + fileName + ", path : " + path);
            FileSystemWatcher fileWatcher = new FileSystemWatcher();
            try
            {
                fileWatcher.Path = path;
                fileWatcher.IncludeSubdirectories = true;
                fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
                fileWatcher.Filter = fileName;
                fileWatcher.Created += OnFileSystemChanged;
                fileWatcher.Changed += OnFileSystemChanged;
                fileWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                Foundation.Diagnostics.LogManager.Instance.Write("Exception : " + ex.Message + " ");
                // Disposing here means a drive that cannot be watched holds no watcher. The null
                // return tells the caller to skip it.
                if (fileWatcher != null)
                {
                    fileWatcher.Dispose();
                    fileWatcher = null;
                }
            }
            return fileWatcher;
        }

        private void OnFileSystemChanged(object sender, FileSystemEventArgs e)
        {
            Foundation.Diagnostics.LogManager.Instance.Write("(+)");
            if (!CheckSmartViewDropTempFile(e.FullPath))
            {
                return;
            }

            // Raised on a pool thread so subscriber work does not hold up the watcher's event
            // thread.
            Task.Run(() => FileSystemChanged?.Invoke(sender, e));
        }

        private bool CheckSmartViewDropTempFile(string fullPath)
        {
            var dropTargetPath = Path.GetDirectoryName(fullPath);
            Foundation.Diagnostics.LogManager.Instance.Write("dropTargetPath : " + dropTargetPath + ", FlowFolders.DropFolder : " + Configuration.FlowFolders.DropFolder);
            // Events from the local folder are ignored, since RemoveTempFiles treats that folder
            // as holding a copy of the marker.
            if (dropTargetPath.Equals(Configuration.FlowFolders.LocalFolder))
            {
                return false;
            }

            // The watcher filter is whatever name the caller registered, so the marker name is
            // checked again here.
            if (!Path.GetFileName(fullPath).Equals(tempFileName))
            {
                return false;
            }

            // Once a first event deletes the marker, later Created or Changed events for it find
            // no file and stop here.
            if (!File.Exists(fullPath))
            {
                return false;
            }

            RemoveTempFiles(fullPath);

            ShareManager.Instance.SetDropProcessInformation();

            // Set only after the marker is deleted and ShareManager is told. The log line above
            // still shows the previous drop folder.
            Configuration.FlowFolders.DropFolder = dropTargetPath;
            Foundation.Diagnostics.LogManager.Instance.Write("Drop target folder : " + Configuration.FlowFolders.DropFolder);
            return true;
        }

        /// <summary>
        /// Delete Temp File In Drop Folder And Local Folder
        /// </summary>
        private void RemoveTempFiles(string fullPath)
        {
            FileManager.RemoveFile(fullPath);
            FileManager.RemoveFile(Path.Combine(Configuration.FlowFolders.LocalFolder, tempFileName));
        }

        public void DeregisterFileWatcher(bool isAll, string fileName)
        {
            try
            {
                Foundation.Diagnostics.LogManager.Instance.Write($"isAll : {isAll}, fileName : {fileName}");
                if (fileWatchers == null)
                {
                    return;
                }

                if (isAll)
                {
                    // Also sets the list to null, so a later RegisterFileWatcher starts a new one.
                    DeregisterAllFileWatcher();
                }
                else
                {
                    if (string.IsNullOrEmpty(fileName))
                    {
                        return;
                    }

                    DeregisterFileWatcherByFileName(fileName);
                }
            }
            catch (Exception ex)
            {
                Foundation.Diagnostics.LogManager.Instance.Write("Exception : " + ex.Message + " ");
            }
        }

        private void DeregisterAllFileWatcher()
        {
            Foundation.Diagnostics.LogManager.Instance.Write($"_fileWatchers count : {fileWatchers.Count}");
            foreach (FileSystemWatcher watcher in fileWatchers)
            {
                if (watcher != null)
                {
                    watcher.Changed -= OnFileSystemChanged;
                    watcher.Created -= OnFileSystemChanged;
                    watcher.EnableRaisingEvents = false;
                    watcher.Dispose();
                }
            }
            fileWatchers.Clear();
            fileWatchers = null;
        }

        private void DeregisterFileWatcherByFileName(string fileName)
        {
            // The query is deferred and runs again for the count, the loop and inside RemoveAll.
            // Disposing leaves Filter unchanged, so each run finds the same watchers.
            var sameFileNameWatchers = fileWatchers.Where(f => f.Filter == fileName);
            if (sameFileNameWatchers.Any())
            {
                Foundation.Diagnostics.LogManager.Instance.Write($"sameFileNameWatchers count : {sameFileNameWatchers.Count()}");
                foreach (FileSystemWatcher watcher in sameFileNameWatchers)
                {
                    watcher.Changed -= OnFileSystemChanged;
                    watcher.Created -= OnFileSystemChanged;
                    watcher.EnableRaisingEvents = false;
                    watcher.Dispose();
                }

                fileWatchers.RemoveAll(w => sameFileNameWatchers.Contains(w));
            }
        }
        #endregion
    }
}
