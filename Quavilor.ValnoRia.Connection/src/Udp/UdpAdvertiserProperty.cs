/*
 * Holds advertiser settings that are read-only to callers and built only through two Create
 * overloads. One overload fills in the interval and count with defaults equal to UdpAdvertiser's
 * own initial values, 2 seconds and 15 rounds.
 */
using Windows.Networking;
using System;

namespace Quavilor.ValnoRia.Connection.Udp
{
    public class UdpAdvertiserProperty
    {
        static readonly TimeSpan DefaultAdvertisingInterval = TimeSpan.FromSeconds(2);

        static readonly int DefaultAdvertisingMaxCount = 15;

        public int AdvertiserPortNumber { get; private set; }

        public HostName RemoteHost { get; private set; }

        public TimeSpan AdvertisingInterval { get; private set; }

        public int AdvertisingMaxCount { get; private set; }

        /// <summary>
        /// Private, so instances come only from Create; no argument is checked.
        /// </summary>
        UdpAdvertiserProperty(int advertiserPortNumber, HostName remoteHost, TimeSpan advertisingInterval, int advertisingMaxCount)
        {
            AdvertiserPortNumber = advertiserPortNumber;
            RemoteHost = remoteHost;
            AdvertisingInterval = advertisingInterval;
            AdvertisingMaxCount = advertisingMaxCount;
        }

        public static UdpAdvertiserProperty Create(int advertiserPortNumber, HostName remoteHost)
        {
            return new UdpAdvertiserProperty(advertiserPortNumber, remoteHost, DefaultAdvertisingInterval, DefaultAdvertisingMaxCount);
        }

        /// <summary>
        /// Takes every value from the caller as given.
        /// </summary>
        public static UdpAdvertiserProperty Create(int advertiserPortNumber, HostName remoteHost, TimeSpan advertisingInterval, int advertisingMaxCount)
        {
            return new UdpAdvertiserProperty(advertiserPortNumber, remoteHost, advertisingInterval, advertisingMaxCount);
        }
    }
}
