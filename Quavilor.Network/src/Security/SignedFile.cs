/*
 * Asks WinVerifyTrust whether a file's signature checks out. The path and the two structures are
 * copied into unmanaged memory, the call gets pointers to them, and all three buffers are freed
 * afterwards. Only a result of 0 counts as valid.
 */
using System;
using System.Runtime.InteropServices;

namespace Quavilor.Security
{
    /// <summary>
    /// Checks the Authenticode signature of a file through WinVerifyTrust.
    /// </summary>
    public static class SignedFile
    {
        [StructLayout(LayoutKind.Sequential)]
        private class WinTrustFileInfo
        {
            /// <summary>
            /// cbStruct starts as the marshalled size of its own class, which the API reads as the
            /// structure's size.
            /// </summary>
            public int cbStruct = Marshal.SizeOf(typeof(WinTrustFileInfo));
            public IntPtr pcwszFilePath = IntPtr.Zero;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class WinTrustData
        {
            public int cbStruct = Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public int dwUIChoice = 2;
            public int fdwRevocationChecks = 0;
            public int dwUnionChoice = 1;
            public IntPtr pFile = IntPtr.Zero;
            public int dwStateAction = 0;
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public int dwProvFlags = 0;
            public int dwUIContext = 0;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, IntPtr pWVTData);

        public static bool IsSignatureValid(string filePath)
        {
            Guid action = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
            WinTrustFileInfo fileInfo = new WinTrustFileInfo();
            // Allocated before the try, yet freed in the finally, so it is released even when a
            // later allocation throws.
            fileInfo.pcwszFilePath = Marshal.StringToHGlobalUni(filePath);
            IntPtr pFile = IntPtr.Zero;
            IntPtr pData = IntPtr.Zero;
            try
            {
                pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
                // false because the buffer is fresh and holds no earlier structure to release.
                Marshal.StructureToPtr(fileInfo, pFile, false);
                WinTrustData data = new WinTrustData();
                // pFile must point to the already-copied file structure, so fileInfo is marshalled
                // first.
                data.pFile = pFile;
                pData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustData)));
                Marshal.StructureToPtr(data, pData, false);
                // Any non-zero result, whether an error or an untrusted file, yields false.
                return WinVerifyTrust(IntPtr.Zero, action, pData) == 0;
            }
            finally
            {
                // Pointers still zero because allocation failed before them are not freed.
                if (pData != IntPtr.Zero) Marshal.FreeHGlobal(pData);
                if (pFile != IntPtr.Zero) Marshal.FreeHGlobal(pFile);
                Marshal.FreeHGlobal(fileInfo.pcwszFilePath);
            }
        }
    }
}
