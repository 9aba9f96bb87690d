/*
 * Handles the start of a drag from the phone. The optional base64 thumbnail is saved as a PNG
 * named after the current tick count, and the file list plus that file name go to ShareManager. An
 * empty thumbnail means no file is written and an empty name is passed on.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.Media.Imaging;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Notification.Configuration;
using System;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvDragStartCommand : RecvFlowCommand
    {
        public RecvDragStartCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            LogManager.Instance.Write();
            DragStartDataContract dragStartMessage = Message.Body.DragStart;
            // The tick count makes each drag's thumbnail name distinct, e.g. ticks
            // 638000000000000000 give "drag_638000000000000000.png".
            string thumbnailFile = GetThumbnailFile(dragStartMessage.Thumbnail, DateTime.Now.Ticks);
            ShareManager.Instance.ProgressDragStart(dragStartMessage.FileList, thumbnailFile);
        }

        #region private functions
        private string GetThumbnailFile(string imageString, long ticks)
        {
            string filename = string.Format("drag_{0}.png", ticks);

            if (string.IsNullOrEmpty(imageString) == false)
            {
                var buffer = Convert.FromBase64String(imageString);
                string thumbnailFilePath = FlowFolders.LocalFolder + "\\" + filename;
                ImageUtility.SaveImageFile(buffer, thumbnailFilePath);

                return filename;
            }
            // Without a thumbnail the formatted name is discarded and an empty string is returned
            // instead.
            return string.Empty;
        }
        #endregion
    }
}
