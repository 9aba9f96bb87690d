/*
 * Base for handlers that carry a message of type T between processes by persisting it as a UTF-8
 * text file in the app's local folder. Derived classes supply the file name, the serialized text
 * and the parsing through the three protected virtual hooks. SaveDataToStorage writes the file,
 * and LoadDataFromStorage reads it, rebuilds Message and deletes it. Handle is implemented by each
 * derived class and may set Toast for GetToast.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Quavilor.ValnoRia.Notification.Messages
{
    public abstract class InterProcessMessageHandler<T>
    {
        public T Message { get; protected set; }

        protected ToastData Toast = null;

        /// <summary>
        /// Ignores id and leaves Message unset; derived constructors must assign it.
        /// </summary>
        public InterProcessMessageHandler(String id)
        {
        }

        public InterProcessMessageHandler(T Message)
        {
            this.Message = Message;
        }

        public virtual async Task SaveDataToStorage()
        {
            LogManager.Instance.Write("(+)");
            String str = GetDataForSaving();
            // CreateFileAsync without a collision option fails when the file already exists, so a
            // second save under the same name throws.
            StorageFile storageFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(GetTransferInfoFileName());

            using (var writeStream = await storageFile.OpenAsync(FileAccessMode.ReadWrite))
            {
                Byte[] dataInfo = System.Text.Encoding.UTF8.GetBytes(str);

                await writeStream.WriteAsync(dataInfo.AsBuffer());
                await writeStream.FlushAsync();
            }

        }

        /// <summary>
        /// Returns false and logs, instead of throwing, when the file is missing or when reading or
        /// LoadMessage fails. The file is deleted only after LoadMessage succeeds, so after a
        /// failure it remains in place.
        /// </summary>
        public virtual async Task<Boolean> LoadDataFromStorage()
        {
            LogManager.Instance.Write("(+)");
            Boolean isSuccess = false;

            try
            {
                StorageFile storageFile = await ApplicationData.Current.LocalFolder.GetFileAsync(GetTransferInfoFileName());
                using (IRandomAccessStream stream = await storageFile.OpenAsync(FileAccessMode.ReadWrite))
                {
                    var buffer = new Windows.Storage.Streams.Buffer((UInt32)stream.Size);
                    await stream.ReadAsync(buffer, (UInt32)stream.Size, InputStreamOptions.None);
                    String str = System.Text.Encoding.UTF8.GetString(buffer.ToArray());
                    LoadMessage(str);
                    buffer = null;
                }
                await storageFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
                isSuccess = true;
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($"Exception : {e.Message}");
            }

            return isSuccess;
        }

        public abstract Task Handle();

        protected virtual String GetTransferInfoFileName()
        {
            return String.Empty;
        }

        protected virtual String GetDataForSaving()
        {
            return String.Empty;
        }

        protected virtual void LoadMessage(String str)
        {
        }

        internal ToastData GetToast() => Toast;
    }
}
