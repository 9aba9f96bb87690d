/*
 * Queues clipboard items, both outgoing and received, and runs them one at a time.
 * ProcessClipboardData adds an item under a lock, then WaitAndProcessClipboardQueue schedules
 * ProcessClipboardQueue on transmissionTaskQueue. That run takes one item, makes it current, and
 * sends or receives it. While an item is current, or while _internalClipboardStatus is Connecting,
 * Ready or Sharing, later runs return without taking anything. ContinueClipboard releases the hold
 * and schedules the next run if items remain. It is called right after a send that returns true,
 * or later from the socket handlers.
 */
using System;
using System.Threading.Tasks;
using Quavilor.Collections.Generic;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.Threading;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ClipboardManager
    {
        /// <summary>
        /// True while the link is being set up or a file transfer is running. The Wi-Fi Direct
        /// Connected handler sets Ready and ReadyFileTransfer sets Sharing, and either state holds
        /// the queue.
        /// </summary>
        private bool IsConnectingOrSharing()
        {
            return _internalClipboardStatus == ClipboardStatus.Connecting ||
                   _internalClipboardStatus == ClipboardStatus.Ready ||
                   _internalClipboardStatus == ClipboardStatus.Sharing;
        }

        /// <summary>
        /// Releases the queue: with no current item and status None, IsPossibleToProcessClipboard
        /// is true again. Called from ContinueClipboard, Reset and the socket failure path.
        /// </summary>
        private void ResetCurrentClipboard()
        {
            _internalClipboardStatus = ClipboardStatus.None;

            currentClipboardData = null;
        }

        /// <summary>
        /// Every access to clipboardQueue takes this lock, because items arrive from thread-pool
        /// tasks and socket handlers while queue runs remove them.
        /// </summary>
        private static readonly object clipboardQueueLock = new object();

        private DualQueue<ClipboardData> clipboardQueue = new DualQueue<ClipboardData>();

        private TaskQueue transmissionTaskQueue = new TaskQueue(1);

        private void EnqueueClipboard(ClipboardData clipboardData)
        {
            lock (clipboardQueueLock)
            {
                clipboardQueue.Enqueue(clipboardData);

                LogManager.Instance.Write($"Count : {clipboardQueue.Count}");
            }
        }

        private ClipboardData DequeueClipboard()
        {
            LogManager.Instance.Write("(+)");

            lock (clipboardQueueLock)
            {
                // Logs the count the queue will have after this dequeue: 3 items logs 2, and an
                // empty queue logs 0 rather than -1.
                var count = clipboardQueue.Count > 0 ? clipboardQueue.Count - 1 : 0;
                LogManager.Instance.Write($"Count : {count}");

                return clipboardQueue.Dequeue();
            }
        }

        private void ClearClipboardQueue()
        {
            lock (clipboardQueueLock)
            {
                clipboardQueue.Clear();
                LogManager.Instance.Write("(+)");
            }
        }

        private int GetClipboardQueueCount()
        {
            var count = 0;

            lock (clipboardQueueLock)
            {
                count = clipboardQueue.Count;
                LogManager.Instance.Write($"Count : {count}");
            }

            return count;
        }

        public async Task ProcessClipboardData(ClipboardData clipboardData)
        {
            EnqueueClipboard(clipboardData);

            await WaitAndProcessClipboardQueue();
        }

        public async Task WaitAndProcessClipboardQueue()
        {
            LogManager.Instance.Write("In");

            // With an item already current or the link busy, nothing is scheduled. The item waits
            // in the queue until ContinueClipboard calls back here.
            if (IsPossibleToProcessClipboard())
            {
                await transmissionTaskQueue.Enqueue(ProcessClipboardQueue);
            }

            LogManager.Instance.Write("Out");
        }

        private bool IsPossibleToProcessClipboard()
        {
            return currentClipboardData == null && !IsConnectingOrSharing();
        }

        public async Task ProcessClipboardQueue()
        {
            LogManager.Instance.Write("(+)");

            // Runs are serialized by transmissionTaskQueue, so checking here keeps an item in
            // progress from being replaced; ContinueClipboard starts the next one later.
            if (!IsPossibleToProcessClipboard())
                return;

            ClipboardData clipboardData = DequeueClipboard();

            // When the dequeue yields no item, the run ends and nothing is made current.
            if (clipboardData == null)
                return;

            // Set before the send or receive, so any run scheduled meanwhile sees an item in
            // progress and returns.
            currentClipboardData = clipboardData;

            bool canContinue = false;

            if (currentClipboardData.IsForSending)
            {
                canContinue = await SendClipboard(clipboardData);
            }
            else
            {
                await ReceiveClipboard(clipboardData);
            }

            // Only a send that finished without a file transfer returns true. File sends and all
            // receives leave the item current; for file sends, the socket Completed handler
            // releases it.
            if (canContinue)
                await ContinueClipboard();
        }

        public async Task ContinueClipboard()
        {
            LogManager.Instance.Write("(+)");

            ResetCurrentClipboard();

            // Not awaited, so ContinueClipboard can return before the next item has been
            // processed.
            if (GetClipboardQueueCount() > 0)
                WaitAndProcessClipboardQueue();
        }
    }
}
