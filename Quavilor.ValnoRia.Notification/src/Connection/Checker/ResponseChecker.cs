/*
 * Watches for a reply after a request. StartResponseCheck clears IsResponseReceived and arms a
 * one-shot five-second timer, and StopResponseCheck marks the reply as received and cancels the
 * timer. If the timer fires while the flag is still false, the authenticated device is cleared and
 * the notification session is stopped. Starting again cancels any earlier timer first, so only one
 * is pending.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Settings.Authentication;
using System;
using Windows.System.Threading;

namespace Quavilor.ValnoRia.Notification.Connection.Checker
{
    public class ResponseChecker
    {
        private static ThreadPoolTimer checkResponseTimer;

        public static bool IsResponseReceived { get; set; } = false;

        public static void StopResponseCheck()
        {
            // The flag is set before cancelling, so a timer callback that is already running sees
            // the reply as received.
            IsResponseReceived = true;
            StopResponseCheckTimer();
        }

        public static void StartResponseCheck()
        {
            IsResponseReceived = false;

            StartResponseCheckTimer();
        }

        private static void StartResponseCheckTimer()
        {
            StopResponseCheckTimer();

            LogManager.Instance.Write("(+)");
            
            checkResponseTimer = ThreadPoolTimer.CreateTimer(async (c) => 
            {
                LogManager.Instance.Write($"IsResponseReceived = { IsResponseReceived}");

                if (IsResponseReceived == false)
                {
                    AuthenticationLocalSettings.AuthenticatedDevice = null;
                    await FlowSessionManager.Instance.StopNotificationSession();
                }
            }, TimeSpan.FromSeconds(5));
        }

        private static void StopResponseCheckTimer()
        {
            if (checkResponseTimer != null)
            {
                LogManager.Instance.Write("(+)");
                checkResponseTimer.Cancel();
                checkResponseTimer = null;
            }
        }
    }
}
