using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Quavilor.Interop
{
    /// <summary>
    /// The desktop's foreground window and the process that owns it, through user32.
    /// </summary>
    public static class WindowManager
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        public static void MoveToForeground(IntPtr hwnd)
        {
            SetForegroundWindow(hwnd);
        }

        /// <summary>
        /// Zero when no window is in the foreground.
        /// </summary>
        public static int GetForegroundProcessId()
        {
            GetWindowThreadProcessId(GetForegroundWindow(), out int processId);
            return processId;
        }

        /// <summary>
        /// The process name without its extension; empty when no window is in the foreground.
        /// </summary>
        public static string GetForegroundProcessName()
        {
            var processId = GetForegroundProcessId();
            if (processId == 0)
            {
                return string.Empty;
            }

            return Process.GetProcessById(processId).ProcessName;
        }

        public static string GetForegroundWindowTitle()
        {
            var hwnd = GetForegroundWindow();
            var title = new StringBuilder(GetWindowTextLength(hwnd) + 1);
            GetWindowText(hwnd, title, title.Capacity);
            return title.ToString();
        }

        /// <summary>
        /// True while a process of that name runs with that id.
        /// </summary>
        public static bool IsAliveProcess(string name, int pid)
        {
            return Process.GetProcessesByName(name).Any(process => process.Id == pid);
        }
    }
}
