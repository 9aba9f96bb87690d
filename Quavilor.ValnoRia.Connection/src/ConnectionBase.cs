/*
 * Keeps a connection alive with a two-byte keep-alive marker and strips those markers from
 * incoming data. When IsKeepAlive is set, StartKeepAliveTimer runs a periodic sender that writes
 * FF FE every 15 seconds through the subclass's SendPacketAsync. It also starts a one-shot
 * 45-second watchdog that calls Dispose unless it is restarted first. Subclasses pass each
 * received buffer to IsPacketRemainedAfterRemoveKeepAlivePacket, which rearms the watchdog and
 * reports whether any real payload is left. Each Start method cancels the previous timer through
 * its Stop method before it creates a new one.
 */
using Quavilor.Foundation.Diagnostics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.System.Threading;

namespace Quavilor.ValnoRia.Connection
{
    public abstract class ConnectionBase : IDisposable
    {
        /// <summary>
        /// A keep-alive marker is FF followed by FD or FE; only FF FE is ever sent, but both forms
        /// are recognised on receipt.
        /// </summary>
        private const int FirstKeepAliveByte = 0xFF;
        private const int SecondKeepAliveByte1 = 0xFD;
        private const int SecondKeepAliveByte2 = 0xFE;

        /// <summary>
        /// Periodic timer; it is non-null from StartSendingKeepAliveTimer until
        /// StopSendingKeepAliveTimer.
        /// </summary>
        private ThreadPoolTimer sendingKeepAliveTimer;
        /// <summary>
        /// One-shot watchdog; each StartReceivingKeepAliveTimer call cancels it and begins a fresh
        /// 45-second countdown.
        /// </summary>
        private ThreadPoolTimer receivingKeepAliveTimer;

        public bool IsConnected { get; protected set; }
        public bool IsConnecting { get; protected set; }
        /// <summary>
        /// When false, StartKeepAliveTimer does nothing, and received buffers are passed on
        /// untouched without rearming the watchdog.
        /// </summary>
        public bool IsKeepAlive { get; protected set; }
        public abstract Task SendPacketAsync(byte[] packet);
        public abstract void Dispose();

        protected void StartSendingKeepAliveTimer()
        {
            StopSendingKeepAliveTimer();

            // The send is awaited only inside the timer callback, so a failing send surfaces on
            // the thread-pool thread and not to the caller of this method.
            sendingKeepAliveTimer = ThreadPoolTimer.CreatePeriodicTimer(
                async c =>
                {
                    await SendPacketAsync(new byte[] { FirstKeepAliveByte, SecondKeepAliveByte2 });
                },
                TimeSpan.FromSeconds(15));
        }

        protected void StopSendingKeepAliveTimer()
        {
            if (sendingKeepAliveTimer != null)
            {
                sendingKeepAliveTimer.Cancel();
                sendingKeepAliveTimer = null;
            }
        }

        protected void StartReceivingKeepAliveTimer()
        {
            StopReceivingKeepAliveTimer();

            // If no buffer arrives within 45 seconds, the connection disposes itself. Any received
            // buffer, keep-alive or payload, rearms the watchdog and keeps the connection open.
            receivingKeepAliveTimer = ThreadPoolTimer.CreateTimer(
                c =>
                {
                    LogManager.Instance.Write("Dispose");
                    Dispose();
                },
                TimeSpan.FromSeconds(45));
        }

        protected void StopReceivingKeepAliveTimer()
        {
            if (receivingKeepAliveTimer != null)
            {
                receivingKeepAliveTimer.Cancel();
                receivingKeepAliveTimer = null;
            }
        }

        /// <summary>
        /// Both timers start counting from zero, even if they were already running.
        /// </summary>
        protected void StartKeepAliveTimer()
        {
            if (IsKeepAlive)
            {
                StartSendingKeepAliveTimer();
                StartReceivingKeepAliveTimer();
            }
        }

        protected void StopKeepAliveTimer()
        {
            StopSendingKeepAliveTimer();
            StopReceivingKeepAliveTimer();
        }

        /// <summary>
        /// Works on a copy, so the caller's array is left unchanged. Markers are stripped only from
        /// the head and the tail. For example, [FF FD 01 02] leaves [01 02], and the log reports
        /// length 2.
        /// </summary>
        protected byte[] RemoveKeepAlivePacket(byte[] bytes)
        {
            List<byte> newBytes = new List<byte>(bytes);

            if (IsKeepAlivePacketReceived(newBytes))
            {
                if (newBytes.Count > 0)
                {
                    LogManager.Instance.Write("Keep alive packet is in the packet. Length = " + newBytes.Count);
                }
            }

            return newBytes.ToArray();
        }

        private bool IsKeepAlivePacketReceived(List<byte> newBytes)
        {
            // Both checks always run, head first, so the tail check sees what the head check left.
            // Example: [FF FD 01 02 FF FE] becomes [01 02 FF FE], then [01 02].
            bool isKeepAlivePacketReceivedFromHeader = IsKeepAlivePacketReceivedFromHeader(newBytes);
            bool isKeepAlivePacketReceivedFromTail = IsKeepAlivePacketReceivedFromTail(newBytes);
            return isKeepAlivePacketReceivedFromHeader || isKeepAlivePacketReceivedFromTail;
        }

        private bool IsKeepAlivePacketReceivedFromHeader(List<byte> newBytes)
        {
            // Fewer than two bytes cannot hold a marker; this also keeps the indexing in
            // HasKeepAlivePacketOnHeader in range.
            if (newBytes.Count < 2)
            {
                return false;
            }

            if (HasKeepAlivePacketOnHeader(newBytes))
            {
                LogManager.Instance.Write("Keep alive packet is received.");
                newBytes.RemoveRange(0, 2);

                // At most two consecutive markers are stripped from the head. For [FF FE FF FE FF
                // FE], the third marker is left, and the tail check then removes it.
                if (newBytes.Count < 2)
                {
                    return true;
                }

                // Continuous keep alive packet. consecutively two keep alive packet case
                if (HasKeepAlivePacketOnHeader(newBytes))
                {
                    LogManager.Instance.Write("Second keep alive packet is received.");
                    newBytes.RemoveRange(0, 2);
                }

                return true;
            }

            return false;
        }

        private bool HasKeepAlivePacketOnHeader(List<byte> newBytes)
        {
            // The caller must guarantee at least two bytes.
            return (newBytes[0] == FirstKeepAliveByte) && ((newBytes[1] == SecondKeepAliveByte1) || (newBytes[1] == SecondKeepAliveByte2));
        }

        private bool IsKeepAlivePacketReceivedFromTail(List<byte> newBytes)
        {
            if (newBytes.Count < 2)
            {
                return false;
            }

            if (HasKeepAlivePacketOnTail(newBytes))
            {
                LogManager.Instance.Write("Keep alive packet is received.");
                // Drops the last two bytes, which form the marker just matched.
                newBytes.RemoveRange(newBytes.Count - 2, 2);

                if (newBytes.Count < 2)
                {
                    return true;
                }

                // Continuous keep alive packet. consecutively two keep alive packet case
                if (HasKeepAlivePacketOnTail(newBytes))
                {
                    LogManager.Instance.Write("Second keep alive packet is received.");
                    newBytes.RemoveRange(newBytes.Count - 2, 2);
                }

                return true;
            }

            return false;
        }

        private bool HasKeepAlivePacketOnTail(List<byte> newBytes)
        {
            // The caller must guarantee at least two bytes; only the final pair is examined.
            return (newBytes[newBytes.Count - 2] == FirstKeepAliveByte) && ((newBytes[newBytes.Count - 1] == SecondKeepAliveByte1) || (newBytes[newBytes.Count - 1] == SecondKeepAliveByte2));
        }

        /// <summary>
        /// Returns true when keep-alive is off. Otherwise it rearms the watchdog, strips the
        /// markers from a copy, and returns true only if payload bytes remain. The stripped bytes
        /// are not handed back, and the caller's array is unchanged.
        /// </summary>
        protected bool IsPacketRemainedAfterRemoveKeepAlivePacket(byte[] bytes)
        {
            if (!IsKeepAlive)
            {
                return true;
            }

            StartReceivingKeepAliveTimer();

            bytes = RemoveKeepAlivePacket(bytes);

            // A pure keep-alive buffer such as [FF FE] or [FF FE FF FD] becomes empty here, so the
            // method returns false.
            if (bytes.Length == 0)
            {
                return false;
            }

            return true;
        }
    }
}
