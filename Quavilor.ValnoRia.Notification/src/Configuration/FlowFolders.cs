/*
 * Keeps track of the folder where incoming files are placed. It stores that folder's path and a
 * FutureAccessList token in local settings so the app can reopen the folder later. GetFlowFolder
 * first tries to resolve the saved token. If that fails, it falls back to
 * SetDefaultFlowFolderData, which creates or opens a folder in the Pictures library's save folder
 * and registers it. SetFlowFolder registers a caller-chosen folder the same way, and
 * AddFutureAccessListItem is the shared registration step for both. Most methods log and swallow
 * exceptions, then return an empty string, null, false or an error code.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.Storage;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.AccessCache;

namespace Quavilor.ValnoRia.Notification.Configuration
{
    /// <summary>
    /// Result of a folder lookup. ErrorCode stays 0 on success; when SetDefaultFlowFolderData fails
    /// it holds the exception's HResult, and Folder and Token stay null.
    /// </summary>
    public class FlowFolderData
    {
        public StorageFolder Folder { get; set; }
        public string Token { get; set; }
        public int ErrorCode { get; set; }
    }

    public class FlowFolders
    {
        /// <summary>
        /// Last path read successfully from ApplicationData. LocalFolder returns it unchanged when
        /// a later read throws, so it stays empty until the first successful read.
        /// </summary>
        private static string _localFolder = string.Empty;

        /// <summary>
        /// Persisted path of the incoming folder, or an empty string when the setting has never
        /// been written. The folder itself is reopened through IncomingFolderToken, and this path
        /// is refreshed from the resolved folder.
        /// </summary>
        public static string IncomingFolder
        {
            get
            {
                var folder = LocalSettings.GetLocalSettings("IncomingFolder");
                if (folder != null)
                {
                    return (string)folder;
                }

                return string.Empty;
            }
            set
            {
                LocalSettings.SetLocalSettings("IncomingFolder", value);
            }
        }

        /// <summary>
        /// FutureAccessList token for the incoming folder. AddFutureAccessListItem also reads it,
        /// so that freeing a slot in a full list does not drop this folder's entry.
        /// </summary>
        public static string IncomingFolderToken
        {
            get
            {
                var token = LocalSettings.GetLocalSettings("IncomingFolderToken");
                if (token != null)
                {
                    return (string)token;
                }

                return string.Empty;
            }
            set
            {
                LocalSettings.SetLocalSettings("IncomingFolderToken", value);
            }
        }

        /// <summary>
        /// Persisted drop folder path, or an empty string when unset.
        /// </summary>
        public static string DropFolder
        {
            get
            {
                var folder = LocalSettings.GetLocalSettings("DropFolder");
                if (folder != null)
                {
                    return (string)folder;
                }

                return string.Empty;
            }
            set
            {
                LocalSettings.SetLocalSettings("DropFolder", value);
            }
        }

        public static string LocalFolder
        {
            get
            {
                try
                {
                    _localFolder = ApplicationData.Current.LocalFolder.Path;
                }
                catch (Exception e)
                {
                    LogManager.Instance.Write($@"Exception: {e}");
                }

                return _localFolder;
            }
        }

        /// <summary>
        /// Adds item to the FutureAccessList and returns its token together with the entry count
        /// after the add. When the list is already full, one entry is removed first: the first
        /// entry, or the second one if the first holds the incoming folder's token. For example, at
        /// 1000 of 1000 entries with the incoming folder's entry first, entry [1] is removed, and
        /// the count is back at 1000 after the add. On any exception the token stays empty and the
        /// count is whatever was last read.
        /// </summary>
        public static (string token, int entriesCount) AddFutureAccessListItem(IStorageItem item)
        {
            string token = "";
            int entriesCount = 0;

            try
            {
                entriesCount = StorageApplicationPermissions.FutureAccessList.Entries.Count;
                uint max = StorageApplicationPermissions.FutureAccessList.MaximumItemsAllowed;

                if (entriesCount >= max)
                {
                    var entry = StorageApplicationPermissions.FutureAccessList.Entries.FirstOrDefault();
                    if (entry.Token != IncomingFolderToken)
                    {
                        StorageApplicationPermissions.FutureAccessList.Remove(entry.Token);
                    }
                    else
                    {
                        var entry2 = StorageApplicationPermissions.FutureAccessList.Entries[1];
                        StorageApplicationPermissions.FutureAccessList.Remove(entry2.Token);
                    }
                }

                token = StorageApplicationPermissions.FutureAccessList.Add(item);
                entriesCount = StorageApplicationPermissions.FutureAccessList.Entries.Count;
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($@"Exception : { e.Message }");
            }

            return (token, entriesCount);
        }

        public static async Task<FlowFolderData> SetDefaultFlowFolderData()
        {
          var result = new FlowFolderData();
          try
          {
              var onedriveLibrary = await Windows.Storage.StorageLibrary.GetLibraryAsync(KnownLibraryId.Pictures);
              // A zh-CN UI culture gets its own localized folder name; every other culture uses
              // the fixed name.
              string folderName = System.Globalization.CultureInfo.CurrentUICulture.Name.Equals( "zh-CN" ) ? "三星多屏联动" : "ValnoRia";

              // OpenIfExists makes repeated calls reuse the same folder instead of failing.
              StorageFolder incomingFolder = await onedriveLibrary.SaveFolder.CreateFolderAsync(folderName, CreationCollisionOption.OpenIfExists);
              // The folder is registered before its path and token are saved. A failed add returns
              // an empty token, which is stored as is.
              var addResult = AddFutureAccessListItem(incomingFolder);

              IncomingFolder = incomingFolder.Path;
              IncomingFolderToken = addResult.token;

              LogManager.Instance.Write($@"Folder Path : {IncomingFolder}, Token : {IncomingFolderToken}");
              LogManager.Instance.Write($@"FutureAccessList Entries Count : {addResult.entriesCount}");

              result.Folder = incomingFolder;
              result.Token = addResult.token;
          }
          catch (Exception e)
          {
              // This HResult becomes the caller-visible ErrorCode. GetFlowFolder treats any
              // nonzero value as a failure.
              result.ErrorCode = e.HResult;

              LogManager.Instance.Write($@"Exception: {e.Message}" +
                  $@"({string.Format("0x{0:x8}", result.ErrorCode)})");

              LogManager.Instance.Write(e.StackTrace);
          }

          return result;
        }

        /// <summary>
        /// Registers a user-chosen folder as the incoming folder and persists its path and token.
        /// AddFutureAccessListItem catches its own exceptions, so a failed add still leads here to
        /// an empty token being saved and true being returned.
        /// </summary>
        public static bool SetFlowFolder(StorageFolder folder)
        {
            try
            {
                var addResult = AddFutureAccessListItem(folder);
                IncomingFolder = folder.Path;
                IncomingFolderToken = addResult.token;
                LogManager.Instance.Write($@"Folder Path : { IncomingFolder}, Token : { IncomingFolderToken}");
                LogManager.Instance.Write($@"FutureAccessList Entries Count : { addResult.entriesCount}");

                return true;
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($@"Exception: {e.Message}");
                LogManager.Instance.Write(e.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Resolves the incoming folder in two stages: the saved token first, then the default
        /// Pictures folder. Whenever a resolved folder's path differs from the saved path,
        /// IncomingFolder is updated. If both stages fail, the result has a null Folder and carries
        /// the fallback's ErrorCode, or 0 if the fallback itself threw.
        /// </summary>
        public static async Task<FlowFolderData> GetFlowFolder()
        {
            var incomingFolderData = new FlowFolderData();

            try
            {
                if (string.IsNullOrEmpty(IncomingFolderToken) == false)
                {
                    var folder = await GetStorageFolderAsyncByToken(IncomingFolderToken);
                    if (folder != null)
                    {
                        incomingFolderData.Folder = folder;
                        incomingFolderData.Token = IncomingFolderToken;

                        if (incomingFolderData.Folder.Path != IncomingFolder)
                        {
                            IncomingFolder = incomingFolderData.Folder.Path;
                            LogManager.Instance.Write($@"Changed - Folder Path : { IncomingFolder}, Token : {IncomingFolderToken}");
                        }

                        // Returning here skips the default-folder fallback below.
                        return incomingFolderData;
                    }
                    else
                    {
                        LogManager.Instance.Write($@"CurrentFlowFolder is null");
                    }
                }
                else
                {
                    LogManager.Instance.Write($@"CurrentFlowFolderToken is not exist");
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($@"Exception: {e.Message})");
                LogManager.Instance.Write(e.StackTrace);
            }

            // Reached when the token is empty, cannot be resolved, or resolving it threw.
            try
            {                
                var folderData = await SetDefaultFlowFolderData();

                if (folderData.ErrorCode == 0)
                {
                    incomingFolderData.Folder = folderData.Folder;
                    incomingFolderData.Token = folderData.Token;

                    if (incomingFolderData.Folder.Path != IncomingFolder)
                    {
                        IncomingFolder = incomingFolderData.Folder.Path;
                        LogManager.Instance.Write($@"Changed - Folder Path : { folderData.Folder.Path}, Token : { folderData.Token}");
                    }
                }
                else
                {
                    incomingFolderData.ErrorCode = folderData.ErrorCode;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($@"Exception 2: {e.Message})");
                LogManager.Instance.Write(e.StackTrace);
            }

            return incomingFolderData;
        }

        /// <summary>
        /// Calls GetFlowFolder only for its side effect of refreshing the IncomingFolder setting,
        /// then returns that setting. After a total failure, this is whatever path was saved
        /// before, possibly an empty string.
        /// </summary>
        public static async Task<string> GetFlowFolderPath()
        {
            await FlowFolders.GetFlowFolder();

            return IncomingFolder;
        }

        /// <summary>
        /// Returns null instead of throwing when the token is unknown or the folder cannot be
        /// opened.
        /// </summary>
        public static async Task<StorageFolder> GetStorageFolderAsyncByToken(string token)
        {
            try
            {
                return await StorageApplicationPermissions.FutureAccessList.GetFolderAsync(token);
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($@"Exception : { e.Message }");
            }

            return null;
        }

        /// <summary>
        /// Same pattern as GetStorageFolderAsyncByToken, but returns any storage item rather than
        /// only a folder.
        /// </summary>
        public static async Task<IStorageItem> GetStorageItemAsyncByToken(string token)
        {
            try
            {
                return await StorageApplicationPermissions.FutureAccessList.GetItemAsync(token);
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($@"Exception : { e.Message }");
            }

            return null;
        }

        /// <summary>
        /// Returns false both when the token is absent and when the check throws.
        /// </summary>
        public static bool IsExistToken(string token)
        {
            try
            {
                return StorageApplicationPermissions.FutureAccessList.ContainsItem(token);
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($@"Exception : { e.Message }");
            }

            return false;
        }

        /// <summary>
        /// True only when the file sits directly in the app's local folder, because the parent
        /// directory string must equal LocalFolder exactly. Files in subfolders, and paths that
        /// differ in case or in a trailing separator, give false.
        /// </summary>
        public static bool IsFlowLocalFolder(string filePath)
        {
            string path = System.IO.Path.GetDirectoryName(filePath);

            return (path == LocalFolder);
        }
    }
}
