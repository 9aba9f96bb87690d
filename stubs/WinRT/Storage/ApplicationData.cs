// Stand-in for the package's app data: the local folder is the app data folder (AppDataFolder),
// local settings persist in a file there and are shared by every process that uses the folder,
// and SignalDataChanged reaches the DataChanged handlers of those processes through a signal file.
using System;
using System.IO;
using System.Threading;
using Windows.Foundation;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        private const string SignalFileName = "settings.signal";
        private readonly object signalLock = new object();
        private TypedEventHandler<ApplicationData, object> dataChanged;
        private Timer signalTimer;
        private string lastSignal;

        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder => new StorageFolder(AppDataFolder.Get());

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();

        public event TypedEventHandler<ApplicationData, object> DataChanged
        {
            add
            {
                lock (signalLock)
                {
                    if (signalTimer == null)
                    {
                        lastSignal = ReadSignal();
                        signalTimer = new Timer(state => CheckSignal(), null, 100, 100);
                    }

                    dataChanged += value;
                }
            }
            remove
            {
                lock (signalLock)
                {
                    dataChanged -= value;
                }
            }
        }

        public void SignalDataChanged()
        {
            lock (signalLock)
            {
                lastSignal = Guid.NewGuid().ToString();
                File.WriteAllText(Path.Combine(AppDataFolder.Get(), SignalFileName), lastSignal);
            }

            dataChanged?.Invoke(this, null);
        }

        private static string ReadSignal()
        {
            var path = Path.Combine(AppDataFolder.Get(), SignalFileName);
            try
            {
                if (!File.Exists(path))
                {
                    return string.Empty;
                }

                // Read without holding off a writer of the same process, which Mono would refuse.
                using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (IOException)
            {
                return null;
            }
        }

        private void CheckSignal()
        {
            var signal = ReadSignal();
            lock (signalLock)
            {
                if (signal == null || signal == lastSignal)
                {
                    return;
                }

                lastSignal = signal;
            }

            dataChanged?.Invoke(this, null);
        }
    }
}
