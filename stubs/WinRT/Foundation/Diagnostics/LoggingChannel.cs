// Stand-in for the Windows logging channel: each message becomes a line of <channel name>.log
// in the app data folder.
using System;
using System.IO;
using Windows.Storage;

namespace Windows.Foundation.Diagnostics
{
    public sealed class LoggingChannelOptions
    {
    }

    public sealed class LoggingChannel : IDisposable
    {
        private static readonly object fileLock = new object();
        private readonly string path;

        /// <summary>
        /// The options are ignored in this stub, unlike Windows, which takes the channel's group
        /// from them.
        /// </summary>
        public LoggingChannel(string name, LoggingChannelOptions options)
        {
            path = Path.Combine(AppDataFolder.Get(), name + ".log");
        }

        public void LogMessage(string eventString)
        {
            lock (fileLock)
            {
                using (var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (var writer = new StreamWriter(stream))
                {
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + eventString);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
