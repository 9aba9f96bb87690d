/*
 * Coordinates the transfer loops with the start and completed commands that arrive from the remote
 * side. The Set methods are called from outside to record what arrived (a flag, the remote
 * remaining file count, a resume offset) and to signal one of two AutoResetEvents. The transfer
 * code calls ResetEventHandle before each file, then blocks in WaitStartCommand or
 * WaitCompletedCommand for at most 20 seconds. The flags exist because a command can arrive before
 * the wait begins, so callers check the flag first and only wait while it is still false.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Settings;
using System;
using System.Threading;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public partial class SocketController
    {
        /// <summary>
        /// Markers written to the log around each blocking wait and each queued socket call.
        /// </summary>
        private readonly string LOG_IN = "IN";
        private readonly string LOG_OUT = "OUT";

        private bool startCommandReceived;
        private bool completedCommandReceived;

        /// <summary>
        /// Both events start unsignaled, and each successful WaitOne consumes the signal, so one
        /// Set releases one wait.
        /// </summary>
        private AutoResetEvent startEventHandle = new AutoResetEvent(false);
        private AutoResetEvent completedEventHandle = new AutoResetEvent(false);

        private bool WaitStartCommand()
        {
            LogManager.Instance.Write(LOG_IN);
            // Blocks the calling thread for up to 20 seconds; false means a timeout, which callers
            // turn into a start-failed reason.
            bool result = startEventHandle.WaitOne(TimeSpan.FromSeconds(20));
            LogManager.Instance.Write(LOG_OUT);

            return result;
        }

        private bool WaitCompletedCommand()
        {
            LogManager.Instance.Write(LOG_IN);
            bool result = completedEventHandle.WaitOne(TimeSpan.FromSeconds(20));
            LogManager.Instance.Write(LOG_OUT);

            return result;
        }

        /// <summary>
        /// Clears signals left from a previous file so a stale Set cannot release the next wait;
        /// the received flags are not touched here.
        /// </summary>
        private void ResetEventHandle()
        {
            startEventHandle.Reset();
            completedEventHandle.Reset();
        }

        /// <summary>
        /// Signals both events with both flags cleared, so a pending wait returns true, but the
        /// code that checks the flags after waking finds no received command. The returned value is
        /// the result of whichever Set ran last.
        /// </summary>
        public bool SetEventHandle()
        {
            bool result = false;

            try
            {
                startCommandReceived = false;
                completedCommandReceived = false;
                remainFileCount = 0;

                if (startEventHandle != null)
                {
                    result = startEventHandle.Set();
                    if (result == false)
                    {
                        LogManager.Instance.Write("_startEventHandle AutoResetEvent Set failed");
                    }
                }
                if (completedEventHandle != null)
                {
                    result = completedEventHandle.Set();
                    if (result == false)
                    {
                        LogManager.Instance.Write("_completedEventHandle AutoResetEvent Set failed");
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($"Exception : {e.Message}");
            }

            return result;
        }

        // non - the local device is sender
        public bool SetStartEventHandle(long offset, int remainCount)
        {
            bool result = false;

            try
            {
                // A zero offset leaves fileOffset as IsReadyToSendFile set it (0), so only a
                // non-zero resume point from the receiver replaces it.
                if(offset != 0)
                {
                    fileOffset = offset;
                }

                startCommandReceived = true;
                remainFileCount = remainCount;

                if (startEventHandle != null)
                {
                    result = startEventHandle.Set();
                    if (result == false)
                    {
                        LogManager.Instance.Write("_startEventHandle AutoResetEvent Set failed");
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($"Exception : {e.Message}");
            }

            return result;
        }

        public bool SetCompletedEventHandle(bool isSuccess, string shareId, bool isSend, int remainCount)
        {
            bool result = false;

            try
            {
                // The flag is set only when isSend is true; otherwise the event is still signaled,
                // so a waiting thread wakes but finds the flag unchanged.
                if (isSend)
                {
                    completedCommandReceived = true;
                }

                remainFileCount = remainCount;

                if (completedEventHandle != null)
                {
                    result = completedEventHandle.Set();
                    if (result == false)
                    {
                        LogManager.Instance.Write("_completedEventHandle AutoResetEvent Set failed");
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($"Exception : {e.Message}");
            }

            return result;
        }
    }
}
