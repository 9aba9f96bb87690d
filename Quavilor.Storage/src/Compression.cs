/*
 * Extracts a zip archive into a destination folder while WOW64 file system redirection is switched
 * off for the calling thread, so system folder paths reach the native folders on 64-bit Windows.
 * Each entry's path is resolved and checked against the destination root, and entries that would
 * land outside it are logged and skipped. Failures are rethrown, and redirection is restored in
 * the finally block in every case.
 */
using System;
using System.IO.Compression;
using System.IO;
using System.Runtime.InteropServices;
using Quavilor.Foundation;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.Storage
{
	public class Compression
	{
		[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		protected static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);
		[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		protected static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

		public static string ProgramFilesX86Folder
		{
			get
			{
				return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
			}
		}

		public static void ExtractFile(string zipFilePath, string destFolderPath, bool overWrite)
		{
			// Receives the redirection state saved by the disable call; the revert in finally
			// hands it back.
			IntPtr oldValue = IntPtr.Zero;
			try
			{
				//64비트 머신에서 System폴더(ex. System32) 접근 정책으로 인한 리다이렉션 사용 중지
				Wow64DisableWow64FsRedirection(ref oldValue);

				if (!Directory.Exists(destFolderPath))
				{
					Directory.CreateDirectory(destFolderPath);
				}
				string destRoot = Path.GetFullPath(destFolderPath);
				// The trailing separator keeps the prefix check exact: with root C:\out, an entry
				// resolving to C:\outside\a.txt would match "C:\out" but not "C:\out\".
				if (!destRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
				{
					destRoot += Path.DirectorySeparatorChar;
				}
				using (ZipArchive archive = ZipFile.Open(zipFilePath, ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry entry in archive.Entries)
					{
						// GetFullPath collapses ".." segments, so an entry named ../a.txt resolves
						// above the root and fails the case-insensitive check below.
						string filePath = Path.GetFullPath(Path.Combine(destRoot, entry.FullName));
						if (!filePath.StartsWith(destRoot, StringComparison.OrdinalIgnoreCase))
						{
							LogManager.Instance.Write("ExtractFile skipped entry outside destination folder. " + entry.FullName);
							continue;
						}
						string parentDirectory = Path.GetDirectoryName(filePath);
						if (!Directory.Exists(parentDirectory))
						{
							Directory.CreateDirectory(parentDirectory);
						}
						// Directory entries such as "docs/" have an empty Name, so creating their
						// folder above is all they need.
						if (entry.Name != string.Empty)
						{
							// With overWrite false, an existing file makes ExtractToFile throw,
							// and the catch then stops the remaining entries.
							entry.ExtractToFile(filePath, overWrite);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and rethrown, so callers can tell a partial extraction
				// from a full one.
				LogManager.Instance.Write("ExtractFile Failed. " + ex.Message);
				LogManager.Instance.Write(ex.StackTrace);
				throw;
			}
			finally
			{
				//64비트 머신에서 System폴더(ex. System32) 접근 정책으로 인한 리다이렉션 사용 재개
				Wow64RevertWow64FsRedirection(oldValue);
			}
		}
	}
}
