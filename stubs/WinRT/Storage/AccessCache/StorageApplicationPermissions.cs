// Stand-in for Windows.Storage.AccessCache: the future-access list keeps a token for each item
// added, one "token|path" a line in FutureAccessList.txt in the app data folder, read again on
// every access, so every process using the folder shares it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.AccessCache
{
    public static class StorageApplicationPermissions
    {
        public static StorageItemAccessList FutureAccessList { get; } = new StorageItemAccessList();
    }

    public struct AccessListEntry
    {
        public string Token;
    }

    public sealed class AccessListEntryView : ReadOnlyCollection<AccessListEntry>
    {
        internal AccessListEntryView(IList<AccessListEntry> list)
            : base(list)
        {
        }
    }

    /// <summary>
    /// Adding past MaximumItemsAllowed is not checked in this stub; the system list refuses new
    /// items once it holds that many.
    /// </summary>
    public sealed class StorageItemAccessList
    {
        private const string FileName = "FutureAccessList.txt";
        private readonly object fileLock = new object();

        internal StorageItemAccessList()
        {
        }

        public uint MaximumItemsAllowed => 1000;

        public AccessListEntryView Entries => new AccessListEntryView(Read().Select(item => new AccessListEntry { Token = item.Key }).ToList());

        public string Add(IStorageItem file)
        {
            var token = Guid.NewGuid().ToString("B").ToUpperInvariant();
            lock (fileLock)
            {
                File.AppendAllLines(GetFilePath(), new[] { token + "|" + file.Path });
            }

            return token;
        }

        public void Remove(string token)
        {
            lock (fileLock)
            {
                var lines = Read().Where(item => item.Key != token).Select(item => item.Key + "|" + item.Value);
                File.WriteAllLines(GetFilePath(), lines);
            }
        }

        public bool ContainsItem(string token)
        {
            return Read().Any(item => item.Key == token);
        }

        // An unknown token fails the operation with ArgumentException, a folder that is gone with
        // FileNotFoundException.
        public IAsyncOperation<StorageFolder> GetFolderAsync(string token)
        {
            return AsyncInfo.Run(cancellation => Task.Run(() =>
            {
                var path = GetPath(token);
                if (!Directory.Exists(path))
                {
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                }

                return new StorageFolder(path);
            }));
        }

        public IAsyncOperation<IStorageItem> GetItemAsync(string token)
        {
            return AsyncInfo.Run(cancellation => Task.Run<IStorageItem>(() =>
            {
                var path = GetPath(token);
                if (Directory.Exists(path))
                {
                    return new StorageFolder(path);
                }

                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                }

                return new StorageFile(path);
            }));
        }

        private static string GetFilePath()
        {
            return Path.Combine(AppDataFolder.Get(), FileName);
        }

        private string GetPath(string token)
        {
            var item = Read().FirstOrDefault(entry => entry.Key == token);
            if (item.Key == null)
            {
                throw new ArgumentException("The parameter is incorrect.", nameof(token));
            }

            return item.Value;
        }

        private List<KeyValuePair<string, string>> Read()
        {
            lock (fileLock)
            {
                var path = GetFilePath();
                if (!File.Exists(path))
                {
                    return new List<KeyValuePair<string, string>>();
                }

                return File.ReadAllLines(path)
                    .Select(line => line.Split(new[] { '|' }, 2))
                    .Where(parts => parts.Length == 2)
                    .Select(parts => new KeyValuePair<string, string>(parts[0], parts[1]))
                    .ToList();
            }
        }
    }
}
