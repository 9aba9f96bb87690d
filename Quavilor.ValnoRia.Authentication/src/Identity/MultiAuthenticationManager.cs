/*
 * Keeps a list of running AuthenticationManager objects behind one lazily created Instance and
 * relays each one's completion through its own AuthenticationCompleted event. A start creates a
 * manager for the device, subscribes to it, lists it and starts it. Completions return through the
 * handler, which removes that manager or, on Success, stops and clears the whole list. Each add,
 * remove and clear happens under a lock on this object, shared by the start, stop and completion
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.System;
using Quavilor.Security;
using Quavilor.Foundation;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Devices;
using Quavilor.Data;
using Quavilor.ValnoRia.Settings.Authentication;
using Windows.Foundation;

namespace Quavilor.ValnoRia.Authentication.Identity
{
    /// <summary>
    /// Runs one AuthenticationManager per companion device at once and forwards their results; the
    /// first Success stops all others.
    /// </summary>
    public class MultiAuthenticationManager
    {
        private static MultiAuthenticationManager instance;
        private List<AuthenticationManager> Authentications { get; set; }

        public event TypedEventHandler<AuthenticationManager, AuthenticationCompletedEventArgs> AuthenticationCompleted;
       

        public static MultiAuthenticationManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MultiAuthenticationManager();
                }
                return instance;
            }
        }

        private MultiAuthenticationManager()
        {
            this.Authentications = new List<AuthenticationManager>();
        }

        /// <summary>
        /// An unknown id, or no stored device list, passes null on, and the other overload then
        /// only logs.
        /// </summary>
        public void StartAuthentication(string deviceId, AuthenticationKind authenticationKind)
        {
            List<CompanionDeviceInfo> companionDevices = AuthenticationLocalSettings.FindCompanionDevices();
            CompanionDeviceInfo device = companionDevices?.FirstOrDefault(x => x.DeviceId == deviceId);
            StartAuthentication(device, authenticationKind);
        }

        public async void StartAuthentication(CompanionDeviceInfo device, AuthenticationKind authenticationKind)
        {
            LogManager.Instance.Write("authenticationKind : " + authenticationKind.ToString());

            try
            {
                if (device != null)
                {
                    AuthenticationManager am = AuthenticationManager.Create(device, authenticationKind);
                    // Subscribing and listing before the start lets even an immediate completion
                    // reach the handler and find the manager in the list.
                    am.AuthenticationCompleted += AuthenticationManager_AuthenticationCompleted;

                    lock (this)
                    {
                        this.Authentications.Add(am);
                    }

                    am.StartAuthentication();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.WriteException(ex);
            }
        }

        public void StopAuthentication()
        {
            LogManager.Instance.Write("(+)");

            lock (this)
            {
                if (this.Authentications.Any())
                {
                    // Unsubscribing first keeps completions raised by stopping out of the handler,
                    // whose Remove would change the list inside this loop; the lock is re-entrant
                    // on the same thread, so it would not block that.
                    foreach (var am in Authentications)
                    {
                        am.AuthenticationCompleted -= AuthenticationManager_AuthenticationCompleted;
                        am.StopAuthentication();
                    }
                    this.Authentications.Clear();
                }
            }
        }

        /// <summary>
        /// Unsubscribes first so each manager reports once; a Success result stops every remaining
        /// run, any other result drops only this one.
        /// </summary>
        internal void AuthenticationManager_AuthenticationCompleted(AuthenticationManager sender, AuthenticationCompletedEventArgs args)
        {
            if (sender == null)
                return;

            sender.AuthenticationCompleted -= AuthenticationManager_AuthenticationCompleted;

            if (args == null)
                return;

            LogManager.Instance.Write("ErrorCode : " + args.ErrorCode);
            // forward event
            AuthenticationCompleted?.Invoke(sender, args);

            if (args.ErrorCode == CompanionDeviceErrorCode.Success)
            {
                // The sender is still listed, so it also receives StopAuthentication before the
                // list is cleared.
                this.StopAuthentication();
            }
            else
            {
                lock (this)
                {
                    this.Authentications.Remove(sender);
                }
            }
        }
    }
}
