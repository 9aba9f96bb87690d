/*
 * Answers yes/no questions about the machine's network state through static methods. Each method
 * queries Windows afresh and keeps no state, so they can be called in any order. Most read the
 * profile Windows marks as the internet connection and return false when there is none. One probes
 * all interfaces, one looks for any connected profile, and two read or stop mobile hotspot
 * tethering on the internet profile. Failures in the async and hotspot methods are logged and
 * reported as false.
 */
using Quavilor.Foundation.Diagnostics;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;
using Windows.Networking.NetworkOperators;

namespace Quavilor.Network
{
    public sealed class InternetConnectivity
    {
        /// <summary>
        /// True only when an internet profile exists and its connectivity level reaches
        /// InternetAccess, the highest level. A profile with only local or constrained access
        /// yields false.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            LogManager.Instance.Write("(+)");
            var InternetConnectionProfile = NetworkInformation.GetInternetConnectionProfile();
            bool isConnectedToInternet = (InternetConnectionProfile != null &&
                                          InternetConnectionProfile.GetNetworkConnectivityLevel() >=
                                          NetworkConnectivityLevel.InternetAccess);

            return isConnectedToInternet;
        }

        /// <summary>
        /// Unlike the profile checks, this asks whether any network interface is up, so a LAN with
        /// no route to the internet still returns true.
        /// </summary>
        public static bool IsInternetConnected()
        {
            LogManager.Instance.Write("(+)");
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Checks only the interface type of the current internet profile, so Wi-Fi that is up but
        /// not carrying internet traffic returns false.
        /// </summary>
        public static bool IsInternetConnectedViaWiFi()
        {
            LogManager.Instance.Write("(+)");
            var InternetConnectionProfile = NetworkInformation.GetInternetConnectionProfile();
            bool isWiFiConnected = (InternetConnectionProfile != null &&
                                    InternetConnectionProfile.IsWlanConnectionProfile);

            return isWiFiConnected;
        }

        public static bool IsInternetConnectedViaEthernet()
        {
            LogManager.Instance.Write("(+)");
            var InternetConnectionProfile = NetworkInformation.GetInternetConnectionProfile();
            if ((InternetConnectionProfile != null) &&
                (InternetConnectionProfile.NetworkAdapter.IanaInterfaceType == 6)) // 6 = Ethernet
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality, so the name must match exactly. A missing
        /// internet profile gives false whatever name is passed.
        /// </summary>
        public static bool IsInternetConnectedFromProfileName(string profileName)
        {
            LogManager.Instance.Write("(+)");
            var InternetConnectionProfile = NetworkInformation.GetInternetConnectionProfile();
            bool isConnectedFromProfileName = (InternetConnectionProfile != null &&
                                               InternetConnectionProfile.ProfileName == profileName);

            return isConnectedFromProfileName;
        }

        /// <summary>
        /// Counts every connected profile, not just the internet one, so a local-only link is
        /// enough for true. An exception from the query is logged and the method falls through to
        /// false.
        /// </summary>
        public static async Task<bool> ExistConnectedNetwork()
        {
            try
            {
                ConnectionProfileFilter filter = new ConnectionProfileFilter();
                filter.IsConnected = true;
                IReadOnlyList<ConnectionProfile> profiles = await NetworkInformation.FindConnectionProfilesAsync(filter);
                if (profiles.Count > 0)
                {
                    LogManager.Instance.Write("True");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write($"Exception : {ex.Message}");
            }

            LogManager.Instance.Write("False");
            return false;
        }

        /// <summary>
        /// Reads the tethering state of the adapter behind the internet profile. No profile, no
        /// manager or an exception all give false.
        /// </summary>
        public static bool IsMobileHotspotOn()
        {
            LogManager.Instance.Write("(+)");
            try
            {
                var InternetConnectionProfile = NetworkInformation.GetInternetConnectionProfile();
                if (InternetConnectionProfile != null)
                {
                    var manager = NetworkOperatorTetheringManager.CreateFromConnectionProfile(InternetConnectionProfile);
                    if (manager != null)
                    {
                        var state = manager.TetheringOperationalState;
                        // A hotspot that is starting or stopping counts as on here.
                        if (state == TetheringOperationalState.On || state == TetheringOperationalState.InTransition)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.Message);
                LogManager.Instance.Write(ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Returns true when the hotspot ends up off, and returns at once without a stop call if it
        /// is already off. Only the On state triggers StopTetheringAsync, so InTransition or
        /// Unknown fall through to false without any attempt.
        /// </summary>
        public static async Task<bool> StopMobileHotspot()
        {
            LogManager.Instance.Write("(+)");

            try
            {
                var InternetConnectionProfile = NetworkInformation.GetInternetConnectionProfile();
                if (InternetConnectionProfile != null)
                {
                    var manager = NetworkOperatorTetheringManager.CreateFromConnectionProfile(InternetConnectionProfile);
                    if (manager != null)
                    {
                        var state = manager.TetheringOperationalState;
                        if (state == TetheringOperationalState.Off)
                        {
                            return true;
                        }
                        else if (state == TetheringOperationalState.On)
                        {
                            var result = await manager.StopTetheringAsync();
                            if (result.Status == TetheringOperationStatus.Success)
                            {
                                return true;
                            }
                            else
                            {
                                // The failure status and the platform's extra message go to the
                                // log, while the caller sees only false.
                                LogManager.Instance.Write(string.Format("Result: {0}, Message: {1}", result.Status, result.AdditionalErrorMessage));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.Message);
                LogManager.Instance.Write(ex.StackTrace);
            }

            return false;
        }
    }
}
