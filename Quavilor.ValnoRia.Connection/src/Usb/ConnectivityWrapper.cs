/*
 * Holds one USB link to a device through two native connectivity stacks: it tries the version-2
 * stack first and falls back to version 1. Opening a stack runs Startup, StackOpen, notification
 * registration and a device listing, then opens the device at the requested index; a device that
 * opens gets a UDP connection at once. Open connections sit in a static list and are closed in
 * reverse order before any device is closed, and Cleanup undoes a stack in the reverse order of
 * opening. Native attach, add and remove notifications reach the singleton through static
 * callbacks and are handled on 50 ms thread-pool timers under the same lock that OpenUsb and
 * CloseUsb take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Quavilor.Foundation.Diagnostics;
using Windows.System.Threading;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Connection.Usb
{
	/// <summary>
	/// Holds the two stack objects, the per-stack device counts and the Suid and path of the open
	/// device; the notification callbacks, OpenUsb, CloseUsb and CloseConnection(int) all read and
	/// change this state under lock(this).
	/// </summary>
	public class ConnectivityWrapper
	{
		private IConnectivityStack stackV1;

		private IConnectivityStack stackV2;

		/// <summary>
		/// Shared by both stacks; each entry's Version decides which stack closes it.
		/// </summary>
		private static List<ConnectivityInfo> Connections;

		/// <summary>
		/// Static so that Cleanup can later pass the same struct back with bRegister set to 0. The
		/// delegate inside it also stays reachable from this static field for as long as native
		/// code may call it.
		/// </summary>
		private static CONN_NOTIFICATION_PARAM notificationParamV1;

		private static CONN_NOTIFICATION_PARAM notificationParamV2;

		/// <summary>
		/// Number of devices listed the last time this stack was opened. CloseUsb resets it to 0,
		/// so it stays 0 when the stack fails before listing.
		/// </summary>
		private int usbDevicesCountV1;

		private int usbDevicesCountV2;

		private static ConnectivityWrapper instance;

		public bool IsUsbOpening
		{
			get;
			private set;
		}

		public string OpenedDeviceSuid
		{
			get;
			private set;
		}
		public string OpenedDeviceUsbPath
		{
			get;
			private set;
		}

		public static ConnectivityWrapper Instance
		{
			get
			{
				if (ConnectivityWrapper.instance == null)
				{
					ConnectivityWrapper.instance = new ConnectivityWrapper();
				}
				return ConnectivityWrapper.instance;
			}
		}

		static ConnectivityWrapper()
		{
			ConnectivityWrapper.Connections = new List<ConnectivityInfo>();
			ConnectivityWrapper.instance = null;
		}

		/// <summary>
		/// Fills a registration request for device-category notifications; Header.Size is the
		/// marshalled size of the struct, and bRegister = 1 means register (Cleanup writes 0 to
		/// unregister).
		/// </summary>
		private void SetNotificationParam(out CONN_NOTIFICATION_PARAM notificationParam, CONN_NOTIFICATION_CALLBACK callback){
			notificationParam.Header.Type = 1;
			notificationParam.Header.Revision = 1;
			notificationParam.Header.Size = (ushort)Marshal.SizeOf<CONN_NOTIFICATION_PARAM>();
			notificationParam.bRegister = 1;
			notificationParam.Category = CONN_NOTI_CATEGORY.CONN_NOTI_CATEGORY_DEVICE;
			notificationParam.NotiCallback = callback;
		}

		/// <summary>
		/// True whenever a Suid is recorded. OpenDevice records the Suid even when DeviceOpen
		/// fails, so this reports an attempted open as well as a successful one.
		/// </summary>
		internal bool HasOpenedDevice()
		{
			bool hasOpenedDevice = false;
			if (!string.IsNullOrEmpty(this.OpenedDeviceSuid))
			{
				hasOpenedDevice = true;
			}
			LogManager.Instance.Write(string.Concat("hasOpenedDevice : ", hasOpenedDevice.ToString()), "HasOpenedDevice", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 58);
			return hasOpenedDevice;
		}

		internal void SetOpenedDeviceSuid(string suid)
		{
			this.OpenedDeviceSuid = suid;
		}

		/// <summary>
		/// target indexes one combined list: the version-2 devices first, then the version-1
		/// devices. Example: with target 3 and two version-2 devices, the V2 attempt returns
		/// DEVICE_NOT_EXIST after setting usbDevicesCountV2 to 2, and V1 is then opened with index
		/// 1. A true result means the stack opened and a device existed at that index; it does not
		/// report whether DeviceOpen succeeded. A call made while another open is running returns
		/// false at once.
		/// </summary>
		public bool OpenUsb(int target)
		{
			LogManager.Instance.Write(string.Format("IsUsbOpening : {0}, Target : {1}", this.IsUsbOpening, target), "OpenUsb", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 68);
			bool result = false;
			if (!this.IsUsbOpening)
			{
				lock (this)
				{
					CONN_ERROR errorV2 = CONN_ERROR.CONN_ERROR_FAILURE;
					CONN_ERROR errorV1 = CONN_ERROR.CONN_ERROR_FAILURE;
					// Tears down both stacks and their connections first, so each call starts from
					// a clean state.
					this.CloseUsb();
					this.IsUsbOpening = true;
					this.stackV2 = new ConnectivityStackV2();
					errorV2 = this.OpenUsb(this.stackV2, target);
					if (errorV2 != CONN_ERROR.CONN_ERROR_NO_ERROR)
					{
						LogManager.Instance.Write(string.Format("errorV2 : {0}", errorV2), "OpenUsb", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 88);
						this.stackV1 = new ConnectivityStackV1();
						errorV1 = this.OpenUsb(this.stackV1, target - this.usbDevicesCountV2);
						if (errorV1 == CONN_ERROR.CONN_ERROR_NO_ERROR)
						{
							result = true;
						}
						else
						{
							LogManager.Instance.Write(string.Format("errorV1 : {0}", errorV1), "OpenUsb", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 97);
						}
					}
					else
					{
						result = true;
					}
					this.IsUsbOpening = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Runs the open sequence for one stack. A failure at Startup, StackOpen or notification
		/// registration runs Cleanup and returns that error. LIB_ALREADY_STARTED counts as success
		/// for Startup.
		/// </summary>
		private CONN_ERROR OpenUsb(IConnectivityStack connectivityStack, int target)
		{
			LogManager.Instance.Write("In", "OpenUsb", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 108);
			CONN_ERROR error = CONN_ERROR.CONN_ERROR_FAILURE;
			CONN_ERROR result;
			if (connectivityStack != null)
			{
				error = connectivityStack.Startup();
				if (error != CONN_ERROR.CONN_ERROR_NO_ERROR && error != CONN_ERROR.CONN_ERROR_LIB_ALREADY_STARTED)
				{
					LogManager.Instance.Write(string.Concat("Startup Failed : ", error.ToString()), "OpenUsb", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 117);
					this.Cleanup(connectivityStack);
					result = error;
				}
				else
				{
					IntPtr stackHandle = IntPtr.Zero;
					error = connectivityStack.StackOpen(out stackHandle);
					// The handle is stored before the error check, so Cleanup can close a stack
					// that opened only partly.
					connectivityStack.StackHandle = stackHandle;
					if (error != CONN_ERROR.CONN_ERROR_NO_ERROR)
					{
						LogManager.Instance.Write(string.Concat("StackOpen Failed : ", error.ToString()), "OpenUsb", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 128);
						this.Cleanup(connectivityStack);
						result = error;
					}
					else
					{
						if (connectivityStack.Version == 1)
						{
							this.SetNotificationParam(out ConnectivityWrapper.notificationParamV1, new CONN_NOTIFICATION_CALLBACK(ConnectivityWrapper.DeviceNotificationCallbackV1));
							error = connectivityStack.StackRegisterNotification(stackHandle, ref ConnectivityWrapper.notificationParamV1);
						}
						else
						{
							this.SetNotificationParam(out ConnectivityWrapper.notificationParamV2, new CONN_NOTIFICATION_CALLBACK(ConnectivityWrapper.DeviceNotificationCallbackV2));
							error = connectivityStack.StackRegisterNotification(stackHandle, ref ConnectivityWrapper.notificationParamV2);
						}
						if (error != CONN_ERROR.CONN_ERROR_NO_ERROR)
						{
							LogManager.Instance.Write(string.Concat("StackRegisterNotification Failed : ", error.ToString()), "OpenUsb", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 146);
							this.Cleanup(connectivityStack);
							result = error;
						}
						else
						{
							// The count is stored even when it is smaller than target, so the
							// caller can shift the index it passes to the other stack.
							List<CONN_DEVICE_INFO> deviceList = this.GetDeviceList(connectivityStack);
							if (connectivityStack.Version == 1)
							{
								this.usbDevicesCountV1 = deviceList.Count;
							}
							else
							{
								this.usbDevicesCountV2 = deviceList.Count;
							}
							// Requires 0 <= target < Count; on success the error stays NO_ERROR
							// whatever OpenDevice then does.
							if (deviceList.Any<CONN_DEVICE_INFO>() && deviceList.Count - 1 >= target)
							{
								this.OpenDevice(connectivityStack, deviceList[target]);
							}
							else
							{
								LogManager.Instance.Write("No device information", "OpenUsb", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 164);
								error = CONN_ERROR.CONN_ERROR_DEVICE_NOT_EXIST;
							}
							result = error;
						}
					}
				}
			}
			else
			{
				result = error;
			}
			return result;
		}

		/// <summary>
		/// Safe to call when nothing is open, because Cleanup returns at once for a null stack.
		/// </summary>
		public void CloseUsb()
		{
			LogManager.Instance.Write("(+)", "CloseUsb", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 174);
			lock (this)
			{
				this.Cleanup(this.stackV2);
				this.Cleanup(this.stackV1);
				this.stackV2 = null;
				this.stackV1 = null;
				this.usbDevicesCountV1 = 0;
				this.usbDevicesCountV2 = 0;
				this.IsUsbOpening = false;
			}
		}

		/// <summary>
		/// Copies the stack's unmanaged device array into managed structs and frees it. On a failed
		/// listing it runs Cleanup on the whole stack and returns an empty list, and callers treat
		/// that the same as having no devices.
		/// </summary>
		public List<CONN_DEVICE_INFO> GetDeviceList(IConnectivityStack connectivityStack)
		{
			List<CONN_DEVICE_INFO> deviceInfos = new List<CONN_DEVICE_INFO>();
			CONN_ERROR error = CONN_ERROR.CONN_ERROR_FAILURE;
			int count = 0;
			IntPtr deviceListPtr = IntPtr.Zero;
			if (connectivityStack != null)
			{
				// Tries at most three times, and only again while the stack answers NOT_READY.
				// Each NOT_READY waits 500 ms, so the calling thread can block for about 1.5 s.
				for (int i = 0; i < 3; i++)
				{
					error = connectivityStack.GetDeviceList(out deviceListPtr, out count);
					if (error != CONN_ERROR.CONN_ERROR_NOT_READY)
					{
						break;
					}
					LogManager.Instance.Write("GetDeviceList Retry", "GetDeviceList", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 203);
					Task.Delay(500).Wait();
				}
				if (error != CONN_ERROR.CONN_ERROR_NO_ERROR)
				{
					LogManager.Instance.Write(string.Concat("GetDeviceList Failed : ", error.ToString()), "GetDeviceList", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 214);
					this.Cleanup(connectivityStack);
				}
				else
				{
					if (deviceListPtr != IntPtr.Zero)
					{
						IntPtr current = deviceListPtr;
						for (int j = 0; j < count; j++)
						{
							CONN_DEVICE_INFO deviceInfo = Marshal.PtrToStructure<CONN_DEVICE_INFO>(current);
							deviceInfos.Add(deviceInfo);
							// Steps through the native array by the marshalled struct size: entry
							// j sits at deviceListPtr + j * SizeOf.
							current = new IntPtr((long)current + Marshal.SizeOf<CONN_DEVICE_INFO>());
						}
						// The native buffer is freed only after every entry has been copied into
						// deviceInfos.
						error = connectivityStack.GetDeviceListFree(deviceListPtr);
						if (error != CONN_ERROR.CONN_ERROR_NO_ERROR)
						{
							LogManager.Instance.Write(string.Concat("GetDeviceListFree Failed : ", error.ToString()), "GetDeviceList", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 234);
						}
					}
					LogManager.Instance.Write(string.Concat("deviceInfos Count : ", deviceInfos.Count.ToString()), "GetDeviceList", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 238);
				}
			}
			return deviceInfos;
		}

		/// <summary>
		/// Uses the version-2 stack while it holds a device handle, and the version-1 stack
		/// otherwise.
		/// </summary>
		public bool OpenConnection(ref ConnectivityInfo connectivityInfo)
		{
			bool result = false;
			CONN_ERROR error = CONN_ERROR.CONN_ERROR_FAILURE;
			if (this.stackV2.DeviceHandle != IntPtr.Zero)
			{
				error = this.OpenConnection(this.stackV2, ref connectivityInfo);
			}
			else
			{
				error = this.OpenConnection(this.stackV1, ref connectivityInfo);
			}
			if (error != CONN_ERROR.CONN_ERROR_NO_ERROR)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// With a null stack nothing is opened, and the initial NO_ERROR value is returned.
		/// </summary>
		public CONN_ERROR OpenConnection(IConnectivityStack connectivityStack, ref ConnectivityInfo connectivityInfo)
		{
			LogManager.Instance.Write("(+)", "OpenConnection", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 268);
			CONN_ERROR error = CONN_ERROR.CONN_ERROR_NO_ERROR;
			CONN_ERROR result;
			if (connectivityStack != null)
			{
				IntPtr connectionHandle = IntPtr.Zero;
				// The version is stamped on the info so that CloseConnections and
				// CloseConnection(int) can later pick the stack that owns the handle.
				connectivityInfo.Version = connectivityStack.Version;
				error = connectivityStack.ConnectionOpen(connectivityStack.DeviceHandle, ref connectivityInfo.Param, out connectionHandle);
				if (error != CONN_ERROR.CONN_ERROR_NO_ERROR)
				{
					LogManager.Instance.Write(string.Concat("ConnectionOpen Failed : ", error.ToString()), "OpenConnection", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 279);
					result = error;
				}
				else
				{
					connectivityInfo.Handle = connectionHandle;
					// Only connections that opened get listed; connectivityInfo is added as a
					// reference, so the caller's object and the list entry are the same object.
					ConnectivityWrapper.Connections.Add(connectivityInfo);
					LogManager.Instance.Write(string.Concat("actualPort : ", connectivityInfo.Param.Port.ToString()), "OpenConnection", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 286);
					result = error;
				}
			}
			else
			{
				result = error;
			}
			return result;
		}

		/// <summary>
		/// Closes the connections of both stacks, not just one.
		/// </summary>
		public void CloseConnections()
		{
			if (ConnectivityWrapper.Connections.Any<ConnectivityInfo>())
			{
				// Runs backwards because CloseConnection removes entries from the list it is
				// walking.
				for (int i = ConnectivityWrapper.Connections.Count - 1; i >= 0; i--)
				{
					IConnectivityStack connectivityStack = null;
					connectivityStack = (ConnectivityWrapper.Connections[i].Version != 1 ? this.stackV2 : this.stackV1);
					if (connectivityStack != null)
					{
						this.CloseConnection(connectivityStack, ConnectivityWrapper.Connections[i]);
					}
				}
				// Also drops entries whose stack was already null, which CloseConnection skipped.
				ConnectivityWrapper.Connections.Clear();
			}
		}

		/// <summary>
		/// Closes only the first connection whose port matches; it does nothing if no match is
		/// found.
		/// </summary>
		public void CloseConnection(int port)
		{
			lock (this)
			{
				ConnectivityInfo connectivityInfo = ConnectivityWrapper.Connections.FirstOrDefault<ConnectivityInfo>((ConnectivityInfo x) => x.Param.Port == port);
				if (connectivityInfo == null)
				{
					return;
				}
				IConnectivityStack connectivityStack = null;
				connectivityStack = (connectivityInfo.Version != 1 ? this.stackV2 : this.stackV1);
				this.CloseConnection(connectivityStack, connectivityInfo);
			}
		}

		private void CloseConnection(IConnectivityStack connectivityStack, ConnectivityInfo connection)
		{
			if (connection == null)
			{
				return;
			}
			LogManager.Instance.Write(string.Concat("Port : ", connection.Param.Port.ToString()), "CloseConnection", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 329);
			// With no stack, the entry stays in the list and its handle is not closed.
			if (connectivityStack == null)
			{
				return;
			}
			if (connection.Handle != IntPtr.Zero)
			{
				connectivityStack.ConnectionClose(connection.Handle);
			}
			ConnectivityWrapper.Connections.Remove(connection);
		}

		/// <summary>
		/// Undoes OpenUsb in reverse: closes the connections and the device, unregisters
		/// notifications, closes the stack and clears its handle, then calls the stack's own
		/// Cleanup. The stack-handle steps run only if StackOpen produced a handle.
		/// </summary>
		private void Cleanup(IConnectivityStack connectivityStack)
		{
			LogManager.Instance.Write("In", "Cleanup", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 342);
			if (connectivityStack == null)
			{
				LogManager.Instance.Write("Out", "Cleanup", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 346);
				return;
			}
			this.CloseDevice(connectivityStack);
			if (connectivityStack.StackHandle != IntPtr.Zero)
			{
				if (connectivityStack.Version == 1)
				{
					// Unregisters by sending back the same static struct that was used to
					// register, with bRegister switched to 0.
					ConnectivityWrapper.notificationParamV1.bRegister = 0;
					connectivityStack.StackRegisterNotification(connectivityStack.StackHandle, ref ConnectivityWrapper.notificationParamV1);
				}
				else
				{
					ConnectivityWrapper.notificationParamV2.bRegister = 0;
					connectivityStack.StackRegisterNotification(connectivityStack.StackHandle, ref ConnectivityWrapper.notificationParamV2);
				}
				connectivityStack.StackClose(connectivityStack.StackHandle);
				connectivityStack.StackHandle = IntPtr.Zero;
				LogManager.Instance.Write("StackClose Complete", "Cleanup", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 367);
			}
			connectivityStack.Cleanup();
			LogManager.Instance.Write("Out", "Cleanup", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 372);
		}

		/// <summary>
		/// Opens a CONN_CONNECT/UDP connection on the fixed port 45919 for the newly opened device;
		/// its result is not checked.
		/// </summary>
		private void OpenUdpConnection(IConnectivityStack connectivityStack)
		{
			LogManager.Instance.Write("(+)", "OpenUdpConnection", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 377);
			ConnectivityInfo connectivityInfo = new ConnectivityInfo(CONN_TYPE.CONN_CONNECT, CONN_PROTO.CONN_PROTO_UDP, 45919);
			this.OpenConnection(connectivityStack, ref connectivityInfo);
		}

		/// <summary>
		/// Opens the first device listed on the version-2 stack and stops there. Only when that
		/// stack is null or lists nothing does it try the version-1 stack.
		/// </summary>
		public void OpenDevice()
		{
			if (this.stackV2 != null)
			{
				List<CONN_DEVICE_INFO> deviceList = this.GetDeviceList(this.stackV2);
				if (deviceList?.Count > 0)
				{
					this.OpenDevice(this.stackV2, deviceList.FirstOrDefault<CONN_DEVICE_INFO>());
					return;
				}
			}
			if (this.stackV1 != null)
			{
				List<CONN_DEVICE_INFO> deviceList = this.GetDeviceList(this.stackV1);
				if (deviceList?.Count > 0)
				{
					this.OpenDevice(this.stackV1, deviceList.FirstOrDefault<CONN_DEVICE_INFO>());
					return;
				}
			}
		}

		/// <summary>
		/// Tries both stacks. Each stack opens only a device whose DevicePath contains the
		/// converted path.
		/// </summary>
		public void OpenDevice(string deviceInstancePath)
		{
			LogManager.Instance.WriteConnectivityWrapperOpenDevice(deviceInstancePath, "", "OpenDevice", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 409);
			// Makes an instance path such as usb\vid_1&pid_2\abc comparable with device paths by
			// turning it into USB#VID_1&PID_2#ABC. The later Contains match is case-sensitive.
			deviceInstancePath = deviceInstancePath.Replace("\\", "#").ToUpperInvariant();
			this.OpenDevice(this.stackV2, deviceInstancePath);
			this.OpenDevice(this.stackV1, deviceInstancePath);
		}

		private void OpenDevice(IConnectivityStack connectivityStack, string deviceInstancePath)
		{
			if (connectivityStack != null)
			{
				// FirstOrDefault returns a default CONN_DEVICE_INFO when nothing matches, and its
				// empty Suid stops the open.
				CONN_DEVICE_INFO deviceInfo = this.GetDeviceList(connectivityStack).FirstOrDefault<CONN_DEVICE_INFO>((CONN_DEVICE_INFO x) => x.DevicePath.Contains(deviceInstancePath));
				if (!string.IsNullOrEmpty(deviceInfo.Suid))
				{
					this.OpenDevice(connectivityStack, deviceInfo);
					return;
				}
			}
		}

		/// <summary>
		/// Opens one device by Suid on an already open stack. The Suid and path are recorded even
		/// when DeviceOpen fails, and the UDP connection is opened only on success.
		/// </summary>
		private void OpenDevice(IConnectivityStack connectivityStack, CONN_DEVICE_INFO deviceInfo)
		{
			LogManager.Instance.Write("In", "OpenDevice", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 432);
			CONN_ERROR error = CONN_ERROR.CONN_ERROR_FAILURE;
			if (connectivityStack != null && !string.IsNullOrEmpty(deviceInfo.Suid))
			{
				// Closing first means an open device on this stack, and every listed connection,
				// is closed before the new device is opened.
				this.CloseDevice(connectivityStack);
				IntPtr deviceHandle = IntPtr.Zero;
				LogManager.Instance.WriteConnectivityWrapperOpenDevice(deviceInfo.DevicePath, deviceInfo.Suid, "OpenDevice", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 441);
				error = connectivityStack.DeviceOpen(connectivityStack.StackHandle, deviceInfo.Suid, out deviceHandle);
				connectivityStack.DeviceHandle = deviceHandle;
				this.OpenedDeviceSuid = deviceInfo.Suid;
				this.OpenedDeviceUsbPath = deviceInfo.DevicePath;
				if (error != CONN_ERROR.CONN_ERROR_NO_ERROR)
				{
					LogManager.Instance.Write(string.Concat("DeviceOpen Failed : ", error.ToString()), "OpenDevice", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 450);
				}
				else
				{
					this.OpenUdpConnection(connectivityStack);
				}
			}
			LogManager.Instance.Write("Out", "OpenDevice", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 453);
		}

		/// <summary>
		/// Closes every listed connection before the device handle. The opened Suid and path are
		/// cleared only when this stack held a device handle.
		/// </summary>
		private void CloseDevice(IConnectivityStack connectivityStack)
		{
			LogManager.Instance.Write("In", "CloseDevice", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 458);
			if (connectivityStack != null)
			{
				this.CloseConnections();
				LogManager.Instance.Write("CloseConnections Complete", "CloseDevice", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 463);
				if (connectivityStack.DeviceHandle != IntPtr.Zero)
				{
					connectivityStack.DeviceClose(connectivityStack.DeviceHandle);
					connectivityStack.DeviceHandle = IntPtr.Zero;
					this.OpenedDeviceSuid = string.Empty;
					this.OpenedDeviceUsbPath = string.Empty;
					LogManager.Instance.Write("DeviceClose Complete", "CloseDevice", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 471);
				}
			}
			LogManager.Instance.Write("Out", "CloseDevice", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 475);
		}

		/// <summary>
		/// Static entry points for native code; each tags the event with its stack version and
		/// forwards it to the singleton.
		/// </summary>
		private static void DeviceNotificationCallbackV1(CONN_NOTI_CATEGORY Category, CONN_NOTI_TYPE Type, IntPtr Param)
		{
			ConnectivityWrapper.Instance.DeviceNotificationCallback(1, Category, Type, Param);
		}

		private static void DeviceNotificationCallbackV2(CONN_NOTI_CATEGORY Category, CONN_NOTI_TYPE Type, IntPtr Param)
		{
			ConnectivityWrapper.Instance.DeviceNotificationCallback(2, Category, Type, Param);
		}

		/// <summary>
		/// The work runs on 50 ms thread-pool timers, so the native notification call returns
		/// without listing or opening devices. Each timer body takes lock(this) and uses the stack
		/// chosen when the notification arrived.
		/// </summary>
		public void DeviceNotificationCallback(int version, CONN_NOTI_CATEGORY category, CONN_NOTI_TYPE type, IntPtr param)
		{
			LogManager.Instance.Write(string.Concat("Category ", category.ToString(), " Type : ", type.ToString()), "DeviceNotificationCallback", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 486);
			IConnectivityStack connectivityStack = null;
			connectivityStack = (version != 1 ? this.stackV2 : this.stackV1);
			switch (type)
			{
				case CONN_NOTI_TYPE.CONN_NOTI_TYPE_DEVICEATTACH:
					{
						ThreadPoolTimer.CreateTimer((ThreadPoolTimer c) =>
						{
							lock (this)
							{
								List<CONN_DEVICE_INFO> deviceList = this.GetDeviceList(connectivityStack);
								if (deviceList.Any<CONN_DEVICE_INFO>())
								{
									this.OpenDevice(connectivityStack, deviceList.FirstOrDefault<CONN_DEVICE_INFO>());
								}
							}
						}, TimeSpan.FromMilliseconds(50));
						return;
					}
				case CONN_NOTI_TYPE.CONN_NOTI_TYPE_DEVICEADD:
					{
						// An add is ignored while a Suid is recorded, so an open device is not
						// replaced by a newly added one.
						if (this.HasOpenedDevice())
						{
							return;
						}
						// The device info is copied out of param now, before the timer runs.
						CONN_DEVICE_INFO deviceInfo = Marshal.PtrToStructure<CONN_DEVICE_INFO>(param);
						ThreadPoolTimer.CreateTimer((ThreadPoolTimer c) =>
						{
							lock (this)
							{
								// An added device with no Suid falls back to the first listed
								// device; an empty list gives a default entry, which OpenDevice
								// then skips.
								if (string.IsNullOrEmpty(deviceInfo.Suid))
								{
									List<CONN_DEVICE_INFO> deviceList = this.GetDeviceList(connectivityStack);
									deviceInfo = deviceList.FirstOrDefault<CONN_DEVICE_INFO>();
								}
								this.OpenDevice(connectivityStack, deviceInfo);
							}
						}, TimeSpan.FromMilliseconds(50));
						return;
					}
				case CONN_NOTI_TYPE.CONN_NOTI_TYPE_DEVICEREMOVE:
					{
						CONN_DEVICE_INFO deviceInfo = Marshal.PtrToStructure<CONN_DEVICE_INFO>(param);
						ThreadPoolTimer.CreateTimer((ThreadPoolTimer c) =>
						{
							lock (this)
							{
								// A removal without a Suid closes this stack's device
								// unconditionally.
								if (string.IsNullOrEmpty(deviceInfo.Suid))
								{
									this.CloseDevice(connectivityStack);
								}
								else
								{
									LogManager.Instance.WriteConnectivityWrapperDeviceRemoveCallback(this.OpenedDeviceSuid, deviceInfo.Suid, "DeviceNotificationCallback", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\ConnectivityWrapper.cs", 544);
									// Only removal of the open device closes it and then reopens
									// the first available device, version 2 first. Removal of any
									// other device is logged and ignored.
									if (deviceInfo.Suid == this.OpenedDeviceSuid)
									{
										this.CloseDevice(connectivityStack);
										this.OpenDevice();
									}
								}
							}
						}, TimeSpan.FromMilliseconds(50));
						return;
					}
				// App-attach and any other notification type are ignored.
				case CONN_NOTI_TYPE.CONN_NOTI_TYPE_APPATTACH:
					return;
				default:
					return;
			}
		}
	}
}
