/*
 * Reads and changes the Windows network-isolation loopback exempt list for app containers through
 * Firewallapi.dll. The current list is read with NetworkIsolationGetAppContainerConfig and copied
 * entry by entry into SID_AND_ATTRIBUTES. Both the check and the setter turn each listed SID into
 * string form and compare it with the caller's string. The setter writes the full list back with
 * the new SID put first. App containers can also be enumerated with their package details. That
 * native buffer is kept in a field and released in Dispose. Errors are logged and swallowed, so
 * callers get an empty list or false instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Quavilor.Foundation.Diagnostics;

namespace Quavilor.Network
{
    public class LoopbackExemption : IDisposable
    {
        /// <summary>
        /// Native counted array: count entries at the pointer. It is not walked here; it is
        /// declared so the container struct has the right size and field offsets.
        /// </summary>
        internal struct INET_FIREWALL_AC_BINARIES
        {
            public UInt32 count;
            public IntPtr binaries;
        }

        internal struct INET_FIREWALL_AC_CAPABILITIES
        {
            public UInt32 count;
            public IntPtr capabilities;
        }

        /// <summary>
        /// Mirrors the native app container record field for field. Field order matters because
        /// EnumNetworkIsolationApps steps through the native buffer by Marshal.SizeOf of this
        /// struct. The LPWStr fields become managed strings when each record is read.
        /// </summary>
        internal struct INET_FIREWALL_APP_CONTAINER
        {
            internal IntPtr appContainerSid;
            internal IntPtr userSid;

            [MarshalAs(UnmanagedType.LPWStr)]
            public String appContainerName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public String displayName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public String description;

            internal INET_FIREWALL_AC_CAPABILITIES capabilities;
            internal INET_FIREWALL_AC_BINARIES binaries;

            [MarshalAs(UnmanagedType.LPWStr)]
            public String workingDirectory;

            [MarshalAs(UnmanagedType.LPWStr)]
            public String packageFullName;
        }

        /// <summary>
        /// One exempt-list entry: a pointer to a native SID plus attribute flags. This class sets
        /// the flags to 0 on every entry it writes.
        /// </summary>
        internal struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public UInt32 Attributes;
        }

        public struct LOOPBACK_APP
        {
            public string strSID;

            public uint Attributes;

            public string appContainerName;

            public string appDisplayName;
        }

        [DllImport("Firewallapi.dll")]
        private static extern uint NetworkIsolationSetAppContainerConfig(
            uint pdwCntACs,
            SID_AND_ATTRIBUTES[] appContainerSids
        );

        [DllImport("Firewallapi.dll")]
        private static extern uint NetworkIsolationGetAppContainerConfig(
            out uint pdwCntACs,
            out IntPtr ppContainerSids
        );

        [DllImport("Firewallapi.dll")]
        private static extern uint NetworkIsolationEnumAppContainers(
            uint Flags,
            out uint pdwCntPublicACs,
            out IntPtr ppACs
        );

        [DllImport("Firewallapi.dll")]
        private static extern void NetworkIsolationFreeAppContainers(
            IntPtr pACs
        );

        [DllImport("kernel32.dll")]
        private static extern uint GetLastError();

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool ConvertStringSidToSid(string strSid, out IntPtr pSid);

        /// <summary>
        /// Buffer returned by the last EnumNetworkIsolationApps call. Dispose passes it to
        /// NetworkIsolationFreeAppContainers.
        /// </summary>
        IntPtr _enumAppsPointer = IntPtr.Zero;

        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool ConvertSidToStringSid([MarshalAs(UnmanagedType.LPArray)] Byte[] pSID, out IntPtr ptrSid);

        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool ConvertSidToStringSid(IntPtr pSid, out String strSid);

        /// <summary>
        /// Flag values passed to NetworkIsolationEnumAppContainers.
        /// </summary>
        private enum NETISO_FLAG
        {
            NETISO_FLAG_FORCE_COMPUTE_BINARIES = 0x1,
            NETISO_FLAG_MAX = 0x2
        }

        public LoopbackExemption()
        {
        }

        public void Dispose()
        {
            NetworkIsolationFreeAppContainers(_enumAppsPointer);
            _enumAppsPointer = IntPtr.Zero;
        }

        /// <summary>
        /// Adds sid, given in string form, to the exempt list unless it is already there. A null or
        /// empty sid does nothing. A lock on this instance covers the whole read, compare and
        /// write, so two calls on the same object do not interleave.
        /// </summary>
        public void SetLoopbackExemption(string sid)
        {
            lock (this)
            {
                try
                {

                    LogManager.Instance.Write("In");

                    bool bExempted = false;

                    List<SID_AND_ATTRIBUTES> appContainers = GetNetworkIsolationAppContainerConfig();

                    if (!string.IsNullOrEmpty(sid))
                    {
                        foreach (SID_AND_ATTRIBUTES app in appContainers)
                        {
                            string resultstring = String.Empty;

                            // Turns each listed native SID into string form so it can be compared
                            // with the caller's string using exact, case-sensitive equality.
                            ConvertSidToStringSid(app.Sid, out resultstring);

                            if (sid == resultstring)
                            {
                                bExempted = true;
                                break;
                            }
                        }

                        LogManager.Instance.Write("isLoopbackExempted = " + bExempted.ToString());

                        if (bExempted == false)
                        {
                            // The set call takes the whole list, so the array is one entry longer
                            // than the current list. The new SID goes in slot 0 and the existing
                            // entries follow it. For example, 3 exempt apps give a 4-entry array
                            // with the old ones in slots 1 to 3.
                            SID_AND_ATTRIBUTES[] pSids = new SID_AND_ATTRIBUTES[appContainers.Count + 1];

                            pSids[0].Attributes = 0;
                            // Parses the caller's string into a native SID and writes it straight
                            // into slot 0.
                            ConvertStringSidToSid(sid, out pSids[0].Sid);

                            for (int i = 0; i < appContainers.Count; i++)
                            {
                                pSids[i + 1].Attributes = 0;
                                pSids[i + 1].Sid = appContainers[i].Sid;
                            }

                            // The result code is only logged, not returned to the caller.
                            uint result = NetworkIsolationSetAppContainerConfig((UInt32)pSids.Length, pSids);

                            LogManager.Instance.Write("Set loopback exemption result = " + result.ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged and swallowed, so the caller gets no signal that the
                    // call failed.
                    LogManager.Instance.WriteException(e);
                }
            }
        }

        // user can determine if loopback exemption has been achieved for one app
        public bool IsLoopbackExempted(string sid)
        {
            // Stays false for a null or empty sid, an empty exempt list, or any exception.
            bool bExempted = false;

            try
            {
                LogManager.Instance.Write("In");

                List<SID_AND_ATTRIBUTES> appContainers = GetNetworkIsolationAppContainerConfig();

                if (!string.IsNullOrEmpty(sid))
                {
                    foreach (SID_AND_ATTRIBUTES app in appContainers)
                    {
                        string resultstring = String.Empty;

                        ConvertSidToStringSid(app.Sid, out resultstring);

                        if (sid == resultstring)
                        {
                            bExempted = true;
                            break;
                        }
                    }

                    LogManager.Instance.Write("isLoopbackExempted = " + bExempted.ToString());
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.WriteException(e);
            }

            return bExempted;
        }

        // utility for getting app package information
        internal List<INET_FIREWALL_APP_CONTAINER> EnumNetworkIsolationApps()
        {
            List<INET_FIREWALL_APP_CONTAINER> pResultAppContainers = new List<INET_FIREWALL_APP_CONTAINER>();
            IntPtr refSize = IntPtr.Zero;

            UInt32 cntACs = 0;
            UInt32 Result = 0;
            int size = 0;

            try
            {
                GCHandle pinnedArray = GCHandle.Alloc(cntACs, GCHandleType.Pinned);
                GCHandle pinnedArray1 = GCHandle.Alloc(refSize, GCHandleType.Pinned);

                // First asks with flag value 2. If that call fails or finds no containers, it asks
                // again with 1 (FORCE_COMPUTE_BINARIES).
                Result = NetworkIsolationEnumAppContainers((uint)NETISO_FLAG.NETISO_FLAG_MAX, out cntACs, out refSize);
                LogManager.Instance.Write("Installed app count1 = " + cntACs.ToString() + ", result = " + Result.ToString());

                if ((0 != Result) || 0 == cntACs)
                {
                    Result = NetworkIsolationEnumAppContainers(1, out cntACs, out refSize);
                    LogManager.Instance.Write("Installed app count2 = " + cntACs.ToString() + ", result = " + Result.ToString());
                }

                // save pointer for dispose later
                _enumAppsPointer = refSize;

                // Records sit back to back in the buffer, so the read pointer moves forward by
                // this size for each record.
                size = Marshal.SizeOf(typeof(INET_FIREWALL_APP_CONTAINER));

                // getting results
                for (int i = 0; i < cntACs; i++)
                {
                    INET_FIREWALL_APP_CONTAINER result = (INET_FIREWALL_APP_CONTAINER)Marshal.PtrToStructure(refSize, typeof(INET_FIREWALL_APP_CONTAINER));
                    pResultAppContainers.Add(result);

                    // Moves to the next record. On 64-bit the struct is 88 bytes: two pointers
                    // (16), five string pointers (40) and two count-plus-pointer pairs padded to
                    // 16 each (32). So the third record starts at base + 176.
                    refSize = new IntPtr(refSize.ToInt64() + size);
                }

                if (pinnedArray.IsAllocated)
                    pinnedArray.Free();

                if (pinnedArray1.IsAllocated)
                    pinnedArray1.Free();
            }
            catch (Exception e)
            {
                LogManager.Instance.WriteException(e);
            }

            // Holds whatever records were read before any exception.
            return pResultAppContainers;
        }

        /// <summary>
        /// Reads the current exempt list. Entries are copied out of the native array, but their Sid
        /// fields are still pointer values into native memory.
        /// </summary>
        private List<SID_AND_ATTRIBUTES> GetNetworkIsolationAppContainerConfig()
        {
            List<SID_AND_ATTRIBUTES> listSids = new List<SID_AND_ATTRIBUTES>();
            IntPtr refSize = IntPtr.Zero;
            UInt32 cntACs = 0;

            try
            {
                GCHandle pinnedArray = GCHandle.Alloc(cntACs, GCHandleType.Pinned);
                GCHandle pinnedArray1 = GCHandle.Alloc(refSize, GCHandleType.Pinned);

                UInt32 result = NetworkIsolationGetAppContainerConfig(out cntACs, out refSize);

                int size = Marshal.SizeOf(typeof(SID_AND_ATTRIBUTES));

                LogManager.Instance.Write("size = " + cntACs.ToString() + ", result = " + result.ToString());

                // Entries are read only when the call returns 0. Otherwise the list stays empty,
                // which callers treat as nothing being exempted.
                if (result == 0)
                {
                    for (int i = 0; i < cntACs; i++)
                    {
                        SID_AND_ATTRIBUTES r = (SID_AND_ATTRIBUTES)Marshal.PtrToStructure(refSize, typeof(SID_AND_ATTRIBUTES));
                        listSids.Add(r);

                        // Moves to the next entry. SID_AND_ATTRIBUTES is 16 bytes on 64-bit (an
                        // 8-byte pointer, 4-byte flags and 4 bytes of padding), so entry 2 starts
                        // at base + 32.
                        refSize = new IntPtr(refSize.ToInt64() + size);
                    }
                }

                if (pinnedArray.IsAllocated)
                    pinnedArray.Free();

                if (pinnedArray1.IsAllocated)
                    pinnedArray1.Free();
            }
            catch (Exception e)
            {
                LogManager.Instance.WriteException(e);
            }

            return listSids;
        }
    }
}
