using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Windows.Storage;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.Storage
{
    /// <summary>
    /// File/Folder 생성, 삭제, 존재여부 등을 관리한다.
    /// </summary>
    public class FileManager
    {        
        /// <summary>
        /// 파일이 이미 존재하는 경우 강제로 파일명을 변경한 경로를 리턴한다.
        /// removeIfZeroByte를 true로 설정하는 경우 파일명 변경 이전에 경로에 0byte 파일이 존재하는지 검사한 후 파일을 삭제한다.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="removeIfZeroByte"></param>
        /// <returns></returns>
        public static string GetFilePathWithoutDuplication(string fullPath, bool removeIfZeroByte = false)
        {
            // 상대 경로의 경우 절대경로로 바꿔줌
            if (!Path.IsPathRooted(fullPath))
            {
                // Relative paths resolve against the process's current directory, so the same
                // input can name different files if that directory changes. The directory split
                // below works on this rooted form.
                fullPath = Path.GetFullPath(fullPath);
            }
            if (File.Exists(fullPath))
            {
                var fileName = Path.GetFileName(fullPath);
                // The directory keeps its trailing separator. For example, "C:\a\b.txt" minus
                // "b.txt" gives "C:\a\", so Path.Combine adds no second separator.
                var directory = fullPath.Substring(0, fullPath.Length - fileName.Length);
                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fullPath);
                var extension = Path.GetExtension(fullPath);
                // Numbering starts at 1 and counts up until a free name is found. Once the
                // original name exists, it is never returned.
                var itemIndex = 1;

                // Example: with "a.txt" and "a (1).txt" present, the loop tries "a (1).txt", finds
                // it taken, and returns "a (2).txt".
                do
                {
                    // filename.txt -> filename (1).txt -> filename (2).txt
                    fullPath = Path.Combine(directory, $"{fileNameWithoutExtension} ({itemIndex++}){extension}");

                    // Only numbered candidates are checked for zero bytes, never the original
                    // path. When an empty candidate is deleted, the File.Exists test below fails
                    // and that freed name is returned.
                    if (removeIfZeroByte)
                    {
                        RemoveZeroByteFile(fullPath);
                    }
                } while (File.Exists(fullPath));
            }
            return fullPath;
        }
         

        #region [+ File/Folder Path ]
        /// <summary>
        /// 파일이 존재하는 폴더의 파일 경로를 제외한 폴더의 경로를 리턴한다.
        /// 해당 폴더의 파일 경로가 D:/test/test.txt인 경우, D:/test/ 를 출력한다.
        /// </summary>
        public static string GetFolderPathOfFile(string fullPath)
        {
            // When the file does not exist, the result is an empty string rather than null.
            var folderPath = string.Empty;

            if (File.Exists(fullPath))
            {
                var fileName = Path.GetFileName(fullPath);
                // Same split as in GetFilePathWithoutDuplication, so the result ends in the
                // separator, e.g. "D:\test\".
                folderPath = fullPath.Substring(0, fullPath.Length - fileName.Length);
            }

            return folderPath;
        }
        #endregion

        /// <summary>
        /// 입력된 경로의 파일을 삭제한다.
        /// </summary>
        /// <param name="fullPath"></param>
        public static void RemoveFile(string fullPath)
        {
            // Every failure is logged and swallowed, so the caller gets no signal whether the file
            // is still there. An absent file is silently skipped.
            try
            {
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }
            }
            catch (Exception ex)
            {
                if (ex is IOException)
                {
                    LogManager.Instance.Write("IOException : " + ex.Message);
                }
                else
                {
                    LogManager.Instance.Write("Exception : " + ex.Message);
                }
            }
        }

        #region [+ Is File/Directory Exist ]
        /// <summary>
        /// 해당 경로에 파일이 존재하는지 여부를 리턴한다.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static bool IsFileExist(string fullPath)
        {
            // Any exception, such as an invalid path, gives false, the same answer as an absent
            // file.
            try
            {
                if (File.Exists(fullPath))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// 해당 경로에 폴더가 존재하는지 여부를 리턴한다.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static bool IsFolderExist(string fullPath)
        {
            try
            {
                // Any exception is logged and treated as "no folder".
                if (Directory.Exists(fullPath))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return false;
        }
        #endregion

        /// <summary>
        /// sourcePath 경로의 파일을 destPath로 복사후 true를 리턴한다.
        /// source path에 파일이 존재하지 않거나 파일 복사 동작에 실패한 경우 false를 리턴한다.
        /// </summary>
        /// <param name="sourceFilePath"></param>
        /// <param name="destFilePath"></param>
        /// <param name="overwrite">true인 경우 같은 명칭의 파일이 존재해도 파일을 덮어씀, false인 경우 dest파일이 이미 존재하면 실패로 간주함</param>
        public static bool CopyFile(string sourceFilePath, string destFilePath, bool overwrite = true)
        {
            try
            {
                // A missing source returns false without logging.
                if (!IsFileExist(sourceFilePath))
                {
                    return false;
                }

                // With overwrite false and an existing destination, nothing is copied and false is
                // returned without logging. If the destination appears between this check and the
                // copy, File.Copy throws, and the error is logged with a false result.
                if (overwrite || !IsFileExist(destFilePath))
                {
                    File.Copy(sourceFilePath, destFilePath, overwrite);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// search keyword가 포함된 파일명을 가진 파일을 검색
        /// </summary>
        /// <param name="keyword"></param>
        public static List<string> GetFilesContainKeyword(string folderPath, string keyword)
        {
            try
            {
                // The keyword is matched case-sensitively against the file name only, so the
                // folder path itself does not affect the result.
                // Only the top level of the folder is searched.
                var files = from filePath in Directory.GetFiles(folderPath).ToList()
                            where Path.GetFileName(filePath).Contains(keyword)
                            select filePath;

                // This returns null, not an empty list, both when nothing matches and when the
                // search fails. Callers must check for null.
                if (files != null && files.Count() > 0)
                {
                    return files.ToList();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// 입력된 경로의 파일명 byte 용량을 return한다.
        /// </summary>
        public static long GetFileSize(string fullPath)
        {
            try
            {
                // For a missing file, Length throws; the error is logged and 0 is returned, the
                // same value as an empty file.
                var fi = new FileInfo(fullPath);
                return fi.Length;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// 0byte 파일을 삭제한다.
        /// </summary>
        public static bool RemoveZeroByteFile(string fullPath)
        {
            try
            {
                // Existence is tested first because GetFileSize also returns 0 for a missing file.
                if (IsFileExist(fullPath) && GetFileSize(fullPath) == 0)
                {
                    RemoveFile(fullPath);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// 파일이 위치한 드라이브의 사용 가능한 여유 공간을 리턴한다.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static long GetFreeSpace(string filePath)
        {
            try
            {
                // Null or empty input gives 0, the same value as a full disk or an unmatched
                // drive.
                if (string.IsNullOrEmpty(filePath))
                    return 0;

                // The root, e.g. "C:\", is compared with DriveInfo.Name, which has the same "C:\"
                // form for lettered drives. A root no drive reports, such as a network share root,
                // falls through to 0.
                string pathRoot = Path.GetPathRoot(new FileInfo(filePath).FullName);

                foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
                {
                    if (driveInfo.Name == pathRoot)
                        return driveInfo.AvailableFreeSpace;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// 해당 경로에 파일 생성이 가능한지 여부 확인
        /// </summary>
        /// <param name="path"></param>
        public static bool CanCreate(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // A fresh GUID name keeps the probe from overwriting an existing file in the
                    // folder.
                    Guid tempGuid = System.Guid.NewGuid();
                    var filePath = path + "\\" + tempGuid.ToString() + ".txt";

                    // Creating an empty file and closing it proves write access. The handle must
                    // be closed before RemoveFile, or the delete would fail.
                    using (FileStream fs = new FileStream(filePath, FileMode.Create))
                    { }

                    // A failed delete is only logged inside RemoveFile, so true is still returned
                    // and the probe file may remain.
                    RemoveFile(filePath);
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Access denial is logged with the path. Any other failure falls to the general
                // handler; both give false.
                LogManager.Instance.Write("Can't create files in '" + path + "' ");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// 입력된 파일명을 가진 파일을 삭제한다.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="fileNames"></param>
        public static async void RemoveFilesFromFolder(StorageFolder folder, List<string> fileNames)
        {
            try
            {
            }
            finally
            {
                folder = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// 입력된 확장자를 검증한다.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static bool IsValidExtension(string extension)
        {
            // An empty string returns true, because All is true for an empty sequence. Non-ASCII
            // letters and digits also pass. A null argument throws.
            return extension.All(char.IsLetterOrDigit);
        }

        /// <summary>
        /// 입력된 파일 경로에서 파일명을 제외한 확장자 명칭을 리턴한다.(ex. jpg)
        /// </summary>
        public static string GetExtensionWithoutDot(string filePath)
        {
            // Every dot is removed, e.g. ".jpg" becomes "jpg". A path with no extension gives an
            // empty string.
            return Path.GetExtension(filePath).Replace(".", "");
        }

        public static string GetFileNameWithoutExtension(string filePath)
        {
            return Path.GetFileNameWithoutExtension(filePath);
        }
    }
}
