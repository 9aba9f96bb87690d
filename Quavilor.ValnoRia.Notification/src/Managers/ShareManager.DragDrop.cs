/*
 * Handles drag and drop between the peer and this PC. ProgressDragStart raises DragStart with the
 * peer's file list, and ReturnDragStart sends a drag start command back to the peer.
 * SetDropProcessInformation records the foreground process and window at drop time.
 * InsertFileInOffice later reads that record to add a received drop file to the recorded window,
 * but only when the process name is one of three office process names and that process is still
 * alive. ResetDropProcessInformation clears the record.
 */
using Quavilor.Collections.Generic;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Microsoft;
using Quavilor.Microsoft.Office;
using Quavilor.Network;
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Version;
using Quavilor.Storage;
using Quavilor.Interop;
using Quavilor.Threading;
using Quavilor.Toast;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ShareManager
    {
        public event EventHandler<DragStartEventArgs> DragStart;

        private long GetFreeSpaceFromDropFolder()
        {
            return FileManager.GetFreeSpace(FlowFolders.DropFolder);
        }

        /// <summary>
        /// A null list raises no event. An empty list still raises DragStart.
        /// </summary>
        public void ProgressDragStart(List<FileDataContract> fileList, string thumbnailFileName)
        {
            LogManager.Instance.Write(string.Format("File List Count : {0}", fileList?.Count()));

            if (fileList != null)
            {
                var eventArgs = new DragStartEventArgs();
                eventArgs.FileList = fileList;
                eventArgs.ThumbnailFileName = thumbnailFileName;

                DragStart?.Invoke(this, eventArgs);
            }
        }

        public async Task ReturnDragStart(DragStartEventArgs dragStartEventArgs)
        {
            LogManager.Instance.Write("(+)");

            if (dragStartEventArgs != null)
            {
                await FlowSessionManager.Instance.SendFlowMessage(new SendDragStartCommand(dragStartEventArgs.FileList));
            }
        }

        /// <summary>
        /// Must run at drop time, before the dropped file arrives, because InsertFileInOffice reads
        /// these three fields when the file has been received.
        /// </summary>
        public void SetDropProcessInformation()
        {
            droppedProcessName = WindowManager.GetForegroundProcessName();
            droppedProcessId = WindowManager.GetForegroundProcessId();
            droppedWindowTitle = WindowManager.GetForegroundWindowTitle();

            LogManager.Instance.Write(string.Format("{0}|{1}|{2}", droppedProcessName, droppedProcessId, droppedWindowTitle));
        }

        public void ResetDropProcessInformation()
        {
            LogManager.Instance.Write("(+)");

            droppedProcessName = string.Empty;
            // -1 marks "no process recorded".
            droppedProcessId = -1;
            droppedWindowTitle = string.Empty;
        }

        /// <summary>
        /// Acts only on a file that is fully Received and has the drop content type. The work runs
        /// on a thread pool task, so the progress path does not wait for the office insert. Any
        /// other process name is ignored.
        /// </summary>
        private void InsertFileInOffice(SocketProgressChangedEventArgs args)
        {
            if (args.FileProgressData.Status == (int)FileShareStatus.Received && args.ContentType == DropFileContentType)
            {
                Task.Run(() =>
                {
                    LogManager.Instance.Write("Drop check");
                    // Both the name and the id must match a live process, so the insert is skipped
                    // once the recorded window's process has exited.
                    if (WindowManager.IsAliveProcess(droppedProcessName, droppedProcessId))
                    {
                        switch (droppedProcessName)
                        {
                            case WordProcessName:
                                var wordWorker = OfficeWorker.Create(new WordShaper());
                                wordWorker.AddFile(args.FilePath, droppedWindowTitle);
                                break;
                            case ExcelProcessName:
                                var excelWorker = OfficeWorker.Create(new ExcelShaper());
                                excelWorker.AddFile(args.FilePath, droppedWindowTitle);
                                break;
                            case PowerPointProcessName:
                                var powerPointWorker = OfficeWorker.Create(new PowerPointShaper());
                                powerPointWorker.AddFile(args.FilePath, droppedWindowTitle);
                                break;
                            default:
                                break;
                        }
                    }
                });
            }
        }
    }
}
