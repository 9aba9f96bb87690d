/*
 * Watches a registry key and its whole subtree on a background thread and raises RegistryChanged
 * after each value change. Start records the hive and subkey, sets the running flag and launches
 * the thread. The thread arms RegNotifyChangeKeyValue against a shared event, waits on it, then
 * raises the event and re-arms. Stop clears the flag and signals that same event so the wait
 * returns and the loop ends. Starting again first stops and joins the previous thread, and errors
 * on either side are logged rather than thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Quavilor.Foundation.Diagnostics;
using Microsoft.Win32;

namespace Quavilor.Storage
{
	public class MonitorRegistry
	{
		/// <summary>
		/// Only LAST_SET is passed below, so only changes to values wake the thread, not added or
		/// removed subkeys.
		/// </summary>
		[Flags]
		public enum REG_NOTIFY_CHANGE : uint
		{
			NAME = 1,
			ATTRIBUTES = 2,
			LAST_SET = 4,
			SECURITY = 8
		}

		private Thread monitorThread;
		private AutoResetEvent changedEvent;
		private bool isStarted;
		public RegistryHive Hive { get; private set; }
		public string Subkey { get; private set; }

		public event EventHandler<EventArgs> RegistryChanged;

		public void StartMonitorRegistry(RegistryHive hive, string subkey)
		{
			try
			{
				lock (this)
				{
					if (monitorThread != null)
					{
						// Stop nulls the field, so the old thread is kept here for the join; a
						// start called from a RegistryChanged handler runs on that thread and must
						// not join itself.
						Thread previousThread = monitorThread;
						StopMonitorRegistry();
						if (previousThread != Thread.CurrentThread)
						{
							previousThread.Join();
						}
					}

					Hive = hive;
					Subkey = subkey;
					isStarted = true;
					monitorThread = new Thread(MonitorRegistryThread);
					monitorThread.IsBackground = true;
					monitorThread.Start();
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.Write(ex.Message);
			}
		}

		private void MonitorRegistryThread()
		{
			try
			{
				using (RegistryKey registry = OpenView(Hive))
				{
					using (RegistryKey regKey = registry.OpenSubKey(Subkey))
					{
						if (regKey != null)
						{
							changedEvent = new AutoResetEvent(false);

							while (isStarted)
							{
								// A registration fires once, so it is re-armed on every pass; a
								// nonzero Win32 error code ends the loop.
								if (RegNotifyChangeKeyValue(regKey.Handle, true, REG_NOTIFY_CHANGE.LAST_SET, changedEvent.SafeWaitHandle, true) != 0)
								{
									break;
								}
								changedEvent.WaitOne();

								// The wake may come from Stop's Set rather than a change, so the
								// flag is checked again before raising the event.
								if (isStarted)
								{
									// Handlers run on the monitor thread, and no change is watched
									// until they return.
									RegistryChanged?.Invoke(this, new EventArgs());
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.Write(ex.Message);
			}
		}

		public void StopMonitorRegistry()
		{
			lock (this)
			{
				isStarted = false;

				if (changedEvent != null)
				{
					changedEvent.Set();
					changedEvent.Dispose();
					changedEvent = null;
				}

				if (monitorThread != null)
				{
					monitorThread = null;
				}
			}
		}

		/// <summary>
		/// On 64-bit Windows the 64-bit view is used, so a 32-bit process watches the native key
		/// instead of the WOW6432Node copy.
		/// </summary>
		private static RegistryKey OpenView(RegistryHive registryHive)
		{
			if (Environment.Is64BitOperatingSystem)
			{
				return RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
			}
			else
			{
				return RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry32);
			}
		}

		[DllImport("Advapi32.dll")]
		private static extern Int32 RegNotifyChangeKeyValue(
			SafeHandle hKey,
			Boolean watchSubtree,
			REG_NOTIFY_CHANGE notifyFilter,
			SafeHandle hEvent,
			Boolean asynchronous
		);
	}
}
