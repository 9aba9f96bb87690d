/*
 * Runs one shared UDP discovery session and filters what it reports. StartSpecificDeviceWatcher
 * stops any earlier session, records the requested device id and creates a UdpWatcher. That
 * watcher's Added and EnumerationCompleted events are re-raised here as DeviceFound and
 * EnumerationCompleted. The list of queried ids is shared state: a found device is forwarded only
 * when its id is in the list, unless the target is the loopback address, and the per-device stop
 * tears the watcher down once the list is empty. Exceptions during start and stop are logged and
 * not thrown.
 */
using Quavilor.Foundation.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;

namespace Quavilor.ValnoRia.Connection.Udp
{
    public class UdpConnection
    {
        #region "++ event ++"
        public event EventHandler<ConnectionInformation> DeviceFound;
        public event EventHandler<object> EnumerationCompleted;
        #endregion

        #region "++ private variable ++"
        private IConnectionWatcher udpWatcher;
        /// <summary>
        /// Holds the ids whose replies are forwarded. Add does not check for duplicates, and
        /// List.Remove drops only one occurrence per call.
        /// </summary>
        private List<string> QueringDeviceIds = new List<string>();
        #endregion

        #region "++ Public Properties ++"
        /// <summary>
        /// Set on each start and read by udpWatcher_Added to choose between forwarding every reply
        /// (loopback) or only the queried ids.
        /// </summary>
        public string TargetIp { get; private set; } = null;
        #endregion

        #region "++ instance ++"
        private static UdpConnection instance;
        /// <summary>
        /// The instance is created on first access, and later accesses return the same object.
        /// </summary>
        public static UdpConnection Instance
        {
            get
            {
                if (instance == null)
                    instance = new UdpConnection();

                return instance;
            }
        }
        #endregion

        #region "++ Public Function ++"
        /// <summary>
        /// 장치 검색 시작
        /// </summary>
        public void StartSpecificDeviceWatcher(string deviceId, string targetIp, int advertisingIntervalSeconds, int advertisingMaxCount)
        {
            LogManager.Instance.WriteDeviceIdAndTargetIp(deviceId, targetIp);

            try
            {
                this.TargetIp = targetIp;

                // 이전에 시작된 검색 중지
                this.StopSpecificDeviceWatcher();

                // The stop just before this clears the id list and nulls the watcher, so after a
                // start only this deviceId is queried and the null check below normally creates a
                // new watcher. A null or empty deviceId leaves discovery stopped.
                lock (this)
                {
                    if (!String.IsNullOrEmpty(deviceId))
                    {
                        this.QueringDeviceIds.Add(deviceId);

                        if (this.udpWatcher == null)
                        {
                            // The arguments follow CreateWatcher's order: 45920 is the receiving
                            // port and 45919 is the advertising port.
                            this.udpWatcher = UdpWatcher.CreateWatcher(
                                45920,
                                45919, 
                                targetIp,
                                deviceId, 
                                advertisingIntervalSeconds, 
                                advertisingMaxCount);

                            // Handlers are attached before StartWatcher so that replies and the
                            // completion signal raised after the start reach this class.
                            this.udpWatcher.Added += udpWatcher_Added;
                            this.udpWatcher.EnumerationCompleted += udpWatcher_EnumerationCompleted;
                            this.udpWatcher.StartWatcher();
                        }
                    }                  
                }                
            }
            catch(Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
        }

        /// <summary>
        /// 장치 검색 중지
        /// </summary>
        public void StopSpecificDeviceWatcher()
        {
            LogManager.Instance.Write("(+)");

            try
            {
                lock (this)
                {
                    // watcher가 nuull 아닐 경우, 중지
                    if (this.udpWatcher != null)
                    {
                        // Detaching first keeps a watcher that is being stopped from raising
                        // DeviceFound or EnumerationCompleted through this instance.
                        this.udpWatcher.Added -= udpWatcher_Added;
                        this.udpWatcher.EnumerationCompleted -= udpWatcher_EnumerationCompleted;
                        this.udpWatcher.StopWatcher();
                        this.udpWatcher = null;
                    }

                    this.QueringDeviceIds.Clear();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
        }        

        /// <summary>
        /// 장치검색 중지
        /// </summary>
        /// <param name="deviceId">디바이스 아이디</param>
        public void StopSpecificDeviceWatcher(string deviceId)
        {
            LogManager.Instance.WriteDeviceId(deviceId);

            // Removes one occurrence, so an id added twice keeps the watcher running until it has
            // been removed twice. A null or empty id changes nothing.
            if (!String.IsNullOrEmpty(deviceId))
            {
                this.QueringDeviceIds.Remove(deviceId);
                
                if(!this.QueringDeviceIds.Any())
                {
                    this.StopSpecificDeviceWatcher();
                }
            }
        }        

        #endregion

        #region "++ Internal Function ++"
        /// <summary>
        /// 장치검색 이벤트
        /// </summary>
        /// <param name="sender">이벤트 발생자 표시</param>
        /// <param name="e">장치정보</param>
        internal void udpWatcher_Added(object sender, ConnectionInformation e)
        {
            if (e == null)
                return;

            LogManager.Instance.WriteDeviceIdAndRemoteAddressAndTargetIp(e.DeviceId, e.RemoteAddress, this.TargetIp);

            // With a loopback target, every parsed reply is forwarded whatever its id.
            if (this.TargetIp == "127.0.0.1")
            {
                this.DeviceFound?.Invoke(this, e);
            }
            else
            {
                // For example, with queried ids {"A"}, a reply carrying "B" is dropped and one
                // carrying "A" raises DeviceFound.
                if (this.QueringDeviceIds.Any() && this.QueringDeviceIds.Any(x => x == e.DeviceId))
                {
                    this.DeviceFound?.Invoke(this, e);
                }
            }
        }

        /// <summary>
        /// 장치 검색 완료 Event
        /// </summary>
        internal void udpWatcher_EnumerationCompleted(IConnectionWatcher sender, object e)
        {
            // After the watcher stops itself on completion, the udpWatcher field still refers to
            // it until the next start or stop.
            this.EnumerationCompleted?.Invoke(this, e);
        }

        internal void AddQueringDeviceId(string deviceId)
        {
            // Adds the id without taking the lock and without starting a watcher, so it only
            // affects filtering while a watcher is running.
            this.QueringDeviceIds.Add(deviceId);
        }

        #endregion
    }
}
