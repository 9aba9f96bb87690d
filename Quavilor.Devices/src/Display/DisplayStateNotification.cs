/*
 * Tracks whether the console display is on by subscribing, through powrprof.dll, to power-setting
 * notifications for the display-state GUID and republishing them as a static bool event. The
 * native registration follows the subscriber count: adding the first handler to
 * DisplayStateChanged registers, and removing the last one unregisters. Native calls arrive in
 * DisplayStateCallback, which reads the setting's data byte, updates IsDisplayOn and invokes the
 * handlers. All state is static, so the process shares one registration handle, and exceptions in
 * these paths are only logged.
 */
using Quavilor.Foundation.Diagnostics;
using System;
using System.Runtime.InteropServices;

namespace Quavilor.Devices.Display
{
    /// <summary>
    /// Class to manage Display State
    /// </summary>
    public class DisplayStateNotification
    {
        private const uint DEVICE_NOTIFY_CALLBACK = 2;
        static Guid GUID_CONSOLE_DISPLAY_STATE = new Guid("{6fe69556-704a-47a0-8f24-c28d936fda47}");

        /// <summary>
        /// Handle returned by the native registration; zero means no registration is held, which
        /// UnregisterDisplayStateNotification relies on to skip the native call.
        /// </summary>
        static IntPtr _displayHandle = IntPtr.Zero;
        private const uint PBT_POWERSETTINGCHANGE = 0x8013;

        /// <summary>
        /// Gets IsDisplayOn
        /// </summary>
        public static bool IsDisplayOn { get; private set; } = true;

        /// <summary>
        /// Display Changed for each changed SV
        /// </summary>
        static event EventHandler<bool> _displayStateChanged = null;


        public delegate uint DEVICE_NOTIFY_CALLBACK_ROUTINE(IntPtr Context, uint Type, IntPtr Setting);
        [StructLayout(LayoutKind.Sequential)]
        public struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
        {
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public DEVICE_NOTIFY_CALLBACK_ROUTINE Callback;
            public IntPtr Context;
        }
        /// <summary>
        /// Held in a static field so the callback delegate inside stays referenced while native
        /// code may still call it.
        /// </summary>
        static DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS _parameters;


        /// <summary>
        /// Pack = 1 with a single Data byte means only the first byte of the setting's data is
        /// read, and Data sits directly after DataLength.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public Byte Data;
        }

        [DllImport("powrprof.dll")]
        private static extern UInt32 PowerSettingRegisterNotification(ref Guid SettingGuid, UInt32 Flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS Recipient, out IntPtr RegistrationHandle);

        [DllImport("powrprof.dll")]
        private static extern UInt32 PowerSettingUnregisterNotification(IntPtr RegistrationHandle);

        /// <summary>
        /// Add for Display Changed for each changed SV
        /// </summary>
        public static event EventHandler<bool> DisplayStateChanged
        {
            add
            {
                // Registers only when there are no handlers yet. Adding A then B registers once,
                // on A.
                if (_displayStateChanged == null || _displayStateChanged?.GetInvocationList().Length == 0)
                {
                    RegisterDisplayStateNotification();
                }

                _displayStateChanged += value;
            }
            remove
            {
                _displayStateChanged -= value;

                // With handlers A and B, removing A leaves one and keeps the registration;
                // removing B leaves null and unregisters.
                if (_displayStateChanged == null || _displayStateChanged?.GetInvocationList().Length == 0)
                {
                    UnregisterDisplayStateNotification();
                }
            }
        }

        internal static int GetDisplayChangedInvocationListLength()
        {
            if(_displayStateChanged == null)
            {
                return 0;
            }

            // Returns the handler count, or 0 when none are attached.
            return _displayStateChanged.GetInvocationList()?.Length ?? -1;
        }

        private static void RegisterDisplayStateNotification()
        {
            try
            {
                LogManager.Instance.Write("In");
                // Releases any earlier handle first, so the new one written to _displayHandle does
                // not leave an older registration behind.
                UnregisterDisplayStateNotification();
                _parameters = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS();
                _parameters.Callback = DisplayStateCallback;
                _parameters.Context = IntPtr.Zero;

                // The native result code is not examined, so a failed registration leaves
                // _displayHandle as the call wrote it and is not logged.
                PowerSettingRegisterNotification(ref GUID_CONSOLE_DISPLAY_STATE, DEVICE_NOTIFY_CALLBACK, ref _parameters, out _displayHandle);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }
        }
        private static void UnregisterDisplayStateNotification()
        {
            try
            {
                LogManager.Instance.Write("In");

                if (_displayHandle != IntPtr.Zero)
                {
                    PowerSettingUnregisterNotification(_displayHandle);
                    // Cleared so a repeated call skips the native unregister.
                    _displayHandle = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }
        }

        private static uint DisplayStateCallback(IntPtr Context, uint Type, IntPtr Setting)
        {
            try
            {
                LogManager.Instance.Write("Type : " + Type.ToString("X"));
                // Other message types are logged and ignored, with IsDisplayOn unchanged.
                if (Type == PBT_POWERSETTINGCHANGE)
                {
                    POWERBROADCAST_SETTING pb = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(Setting, typeof(POWERBROADCAST_SETTING));
                    LogManager.Instance.Write("Data : " + pb.Data.ToString());
                    // Any nonzero byte counts as on: Data 0 sets false, Data 1 sets true.
                    if (pb.Data == 0)
                    {
                        IsDisplayOn = false;
                    }
                    else
                    {
                        IsDisplayOn = true;
                    }

                    // Raised with a null sender because the class is static, and only for
                    // setting-change messages.
                    _displayStateChanged?.Invoke(null, IsDisplayOn);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }
            // Returns 0 in every case, including after a caught exception.
            return 0;
        }
    }
}
