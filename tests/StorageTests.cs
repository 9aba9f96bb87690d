/*
 * Checks the file helpers on fresh folders under the test data folder. It covers naming copies
 * without clashes, copying, sizing and keyword search, and reusing an empty numbered file. It also
 * checks that extracting a zip keeps every entry inside the destination.
 */
using System;
using System.IO;
using System.IO.Compression;
using Quavilor.Storage;
using Xunit;

namespace Tests
{
    public class StorageTests
    {
        private static string NewFolder()
        {
            // A new folder per test keeps one test's files out of another's counts.
            var folder = Path.Combine(TestData.Folder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void FilesAreCopiedWithoutDuplicateNamesAndFound()
        {
            var folder = NewFolder();
            var source = Path.Combine(folder, "photo.jpg");
            File.WriteAllText(source, "image");

            var copy = FileManager.GetFilePathWithoutDuplication(source);
            // photo.jpg exists, so the first free name is photo (1).jpg.
            Assert.Equal(Path.Combine(folder, "photo (1).jpg"), copy);
            Assert.True(FileManager.CopyFile(source, copy));
            // File.WriteAllText writes UTF-8 without a byte-order mark, so the five characters of
            // "image" give 5 bytes.
            Assert.Equal(5, FileManager.GetFileSize(copy));
            Assert.Equal(2, FileManager.GetFilesContainKeyword(folder, "photo").Count);
            Assert.True(FileManager.CanCreate(folder));
            Assert.True(FileManager.GetFreeSpace(source) > 0);

            FileManager.RemoveFile(copy);
            Assert.False(FileManager.IsFileExist(copy));
            // A search with no match gives null, not an empty list.
            Assert.Null(FileManager.GetFilesContainKeyword(folder, "missing"));

            var album = Directory.CreateDirectory(Path.Combine(folder, "photo album")).FullName;
            File.WriteAllText(Path.Combine(album, "notes.txt"), "text");
            // The folder's own name holds the keyword but its only file doesn't, so the search
            // matches only the names of the files inside.
            Assert.Null(FileManager.GetFilesContainKeyword(album, "photo"));
        }

        [Fact]
        public void ZeroByteNumberedFileIsReusedWhenAsked()
        {
            var folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "a.txt"), "x");
            File.WriteAllText(Path.Combine(folder, "a (1).txt"), "");

            // a.txt and a (1).txt both exist, so the default gives a (2).txt. With true, the empty
            // a (1).txt is reused and deleted, leaving its name free.
            Assert.Equal(Path.Combine(folder, "a (2).txt"), FileManager.GetFilePathWithoutDuplication(Path.Combine(folder, "a.txt")));
            Assert.Equal(Path.Combine(folder, "a (1).txt"), FileManager.GetFilePathWithoutDuplication(Path.Combine(folder, "a.txt"), true));
            Assert.False(File.Exists(Path.Combine(folder, "a (1).txt")));
        }

        [Fact]
        public void ZipIsExtractedAndEntriesOutsideTheFolderAreSkipped()
        {
            var folder = NewFolder();
            var zipPath = Path.Combine(folder, "package.zip");
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("bin/helper.txt").Open()))
                {
                    writer.Write("helper");
                }

                using (var writer = new StreamWriter(archive.CreateEntry("../outside.txt").Open()))
                {
                    writer.Write("outside");
                }
            }

            var destination = Path.Combine(folder, "out");
            // The entry ../outside.txt would resolve to the parent of out, the test folder, and
            // must not be written there. bin/helper.txt must land in its own subfolder.
            Compression.ExtractFile(zipPath, destination, true);

            Assert.Equal("helper", File.ReadAllText(Path.Combine(destination, "bin", "helper.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "outside.txt")));
        }
    }
}
