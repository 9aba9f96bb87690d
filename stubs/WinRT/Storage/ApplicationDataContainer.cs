// Stand-in for the package's local settings: the values are kept with their exact CLR types in
// settings.xml in the app data folder, read again on every access so that every process sees the
// others' writes. Assigning null removes a value, and a value of a type the settings can't hold
// throws, as in the settings it stands in for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Windows.Foundation.Collections;

namespace Windows.Storage
{
    public sealed class ApplicationDataContainer
    {
        public IPropertySet Values { get; } = new SettingsPropertySet();

        private sealed class SettingsPropertySet : IPropertySet
        {
            private static readonly DataContractSerializer Serializer =
                new DataContractSerializer(typeof(Dictionary<string, object>), new[] { typeof(ApplicationDataCompositeValue), typeof(byte[]) });

            private static readonly object FileLock = new object();

            private static string FilePath => Path.Combine(AppDataFolder.Get(), "settings.xml");

            private static Dictionary<string, object> Load()
            {
                lock (FileLock)
                {
                    if (!File.Exists(FilePath))
                    {
                        return new Dictionary<string, object>();
                    }

                    using (var stream = File.OpenRead(FilePath))
                    {
                        return (Dictionary<string, object>)Serializer.ReadObject(stream);
                    }
                }
            }

            private static void Change(Action<Dictionary<string, object>> change)
            {
                lock (FileLock)
                {
                    var values = Load();
                    change(values);
                    // Written aside and renamed, so another process never reads half a file.
                    var temporaryPath = FilePath + "." + Guid.NewGuid().ToString("N");
                    using (var data = new MemoryStream())
                    {
                        Serializer.WriteObject(data, values);
                        File.WriteAllBytes(temporaryPath, data.ToArray());
                    }

                    if (File.Exists(FilePath))
                    {
                        File.Replace(temporaryPath, FilePath, null);
                    }
                    else
                    {
                        File.Move(temporaryPath, FilePath);
                    }
                }
            }

            public object this[string key]
            {
                // A missing key throws KeyNotFoundException here, from the dictionary, whereas the
                // platform's settings give null for a setting that is not there.
                get => Load()[key];
                set => Change(values =>
                {
                    if (value == null)
                    {
                        values.Remove(key);
                    }
                    else
                    {
                        // No name length or value size is checked here, unlike the platform's
                        // settings, which allow a name of up to 255 characters and a value of up
                        // to 8 KB.
                        values[key] = value;
                    }
                });
            }

            public ICollection<string> Keys => Load().Keys;

            public ICollection<object> Values => Load().Values;

            public int Count => Load().Count;

            public bool IsReadOnly => false;

            public void Add(string key, object value) => Change(values => values.Add(key, value));

            public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);

            public void Clear() => Change(values => values.Clear());

            public bool Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)Load()).Contains(item);

            public bool ContainsKey(string key) => Load().ContainsKey(key);

            public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)Load()).CopyTo(array, arrayIndex);

            public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => Load().GetEnumerator();

            public bool Remove(string key)
            {
                var removed = false;
                Change(values => removed = values.Remove(key));
                return removed;
            }

            public bool Remove(KeyValuePair<string, object> item) => Remove(item.Key);

            public bool TryGetValue(string key, out object value) => Load().TryGetValue(key, out value);

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    /// <summary>
    /// A group of settings kept together under one key.
    /// </summary>
    public sealed class ApplicationDataCompositeValue : Dictionary<string, object>, IPropertySet
    {
    }
}
