using Quavilor.Data.Json;
using Quavilor.ValnoRia.Notification.Messages;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;

namespace Quavilor.ValnoRia.Notification.Test
{
    /// <summary>
    /// ValnoRia File Transfer Test Class
    /// Time can be get with this class
    /// </summary>
    public class FileTransferTestLogger
    {
        /// <summary>
        /// Lazily created singleton with no locking; simultaneous first calls from two threads can
        /// each make an instance.
        /// </summary>
        private static FileTransferTestLogger instance = null;

        public static FileTransferTestLogger Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FileTransferTestLogger();
                }
                return instance;
            }
        }

        private Stopwatch _connectionStopwatch;
        private Stopwatch _transferStopwatch;
        private string _statusDescription = "";

        public FileTransferTestLogger()
        {
        }

        public void AddTestLog(string log)
        {
            var currentTime = DateTime.Now.ToString("HH:mm:ss.fff");
            var addingLog = currentTime + " " + log + "\r\n";
            // The log only grows, once per call, and is never cleared, so one instance gathers
            // entries from every test run.
            _statusDescription += addingLog;
        }

        /// <summary>
        /// Write All Test Data in file
        /// </summary>
        /// <param name="status"> File Transfer Process finished State</param>
        /// <param name="id"> Test task ID </param>
        /// <param name="totalSize"> Total file transfer size </param>
        /// <param name="retryCount"> Flow Retry Count</param>
        /// <param name="retryByPhone"> Retry count reported by the phone </param>
        public async Task WriteTestResult(string status, long id, double totalSize, int retryCount, int retryByPhone)
        {
            // One file per test id; CreateFileAsync with no collision option fails when a result
            // for that id already exists.
            string fileName = "TestResult_" + id.ToString() + ".txt";

            StorageFile TestLogFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(fileName);
            FileTransferResult testResult = new FileTransferResult();

            // A stopwatch that was never set leaves that time at its default value instead of
            // throwing.
            if(_connectionStopwatch != null)
            {
                testResult.ConnectionTime = _connectionStopwatch.Elapsed.TotalSeconds;
            }
            if(_transferStopwatch != null)
            {
                testResult.TransferTime = _transferStopwatch.Elapsed.TotalSeconds;
            }

            // The size is truncated to a whole number when cast; the field is unsigned, so a
            // negative value wraps around.
            testResult.TotalSize = (uint)totalSize;
            // The stored count is the sum of the desktop's retries and the retries the phone
            // reported.
            testResult.RetryCount = retryCount + retryByPhone;     // Retry count means file transfer in ValnoRia retry count
            testResult.Status = status;
            testResult.Id = id;
            testResult.Description = _statusDescription;

            var content = JsonDataSerializer.Serialize<FileTransferResult>(testResult);

            using (var stream = await TestLogFile.OpenAsync(FileAccessMode.ReadWrite))
            {
                byte[] contentBytes = Encoding.UTF8.GetBytes(content);
                await stream.WriteAsync(contentBytes.AsBuffer());
                await stream.FlushAsync();
            }
        }
    }
}
