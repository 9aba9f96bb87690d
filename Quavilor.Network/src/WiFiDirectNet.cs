/*
 * Finds the MAC address of the Wi-Fi Direct virtual adapter through the native GetAdaptersInfo
 * call. The call fills a buffer with a linked list of adapter records. Each record is copied into
 * a managed struct and turned into an AdapterInfo with a readable type name and a colon-separated
 * hex MAC. The adapters are then searched by description, first for an exact match and then for a
 * substring match. The method returns null when the call fails or no adapter matches.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Linq;

namespace Quavilor.Network
{
	public class AdapterInfo
	{
		public string Type { get; set; }
		public string Description { get; set; }
		public string Name { get; set; }
		public string MAC { get; set; }
	}

	public class InternetProtocol
	{
		public struct IP_ADDRESS_STRING
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string Address;
		}

		/// <summary>
		/// One node of a native linked list, with Next pointing to the following node or zero at
		/// the end.
		/// </summary>
		public struct IP_ADDR_STRING
		{
			public IntPtr Next;
			public IP_ADDRESS_STRING IpAddress;
			public IP_ADDRESS_STRING IpMask;
			public int Context;
		}

		private const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
		private const int ERROR_BUFFER_OVERFLOW = 111;
		private const int MAX_ADAPTER_NAME_LENGTH = 256;
		private const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
		private const int MIB_IF_TYPE_OTHER = 1;
		private const int MIB_IF_TYPE_ETHERNET = 6;
		private const int MIB_IF_TYPE_TOKENRING = 9;
		private const int MIB_IF_TYPE_FDDI = 15;
		private const int MIB_IF_TYPE_PPP = 23;
		private const int MIB_IF_TYPE_LOOPBACK = 24;
		private const int MIB_IF_TYPE_SLIP = 28;

		private const string AdapterType_Ethernet = "Ethernet";
		private const string AdapterType_TokenRing = "Token Ring";
		private const string AdapterType_FDDI = "FDDI";
		private const string AdapterType_PPP = "PPP";
		private const string AdapterType_Loopback = "Loopback";
		private const string AdapterType_Slip = "Slip";
		private const string AdapterType_OtherOrUnknown = "Other/Unknown";

		private const string WiFiDirectVirtualAdapterName = "Microsoft Wi-Fi Direct Virtual Adapter";

		/// <summary>
		/// The field order and fixed sizes must match the native record exactly, since
		/// PtrToStructure reads the memory sequentially and any shift misreads every later field.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct IP_ADAPTER_INFO
		{
			public IntPtr Next;
			public Int32 ComboIndex;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string AdapterName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_DESCRIPTION_LENGTH + 4)]
			public string AdapterDescription;
			public UInt32 AddressLength;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ADAPTER_ADDRESS_LENGTH)]
			public byte[] Address;
			public int Index;
			public UInt32 Type;
			public UInt32 DhcpEnabled;
			public IntPtr CurrentIpAddress;
			public IP_ADDR_STRING IpAddressList;
			public IP_ADDR_STRING GatewayList;
			public IP_ADDR_STRING DhcpServer;
			public bool HaveWins;
			public IP_ADDR_STRING PrimaryWinsServer;
			public IP_ADDR_STRING SecondaryWinsServer;
			public Int32 LeaseObtained;
			public Int32 LeaseExpires;
		}

		[DllImport("iphlpapi.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern int GetAdaptersInfo(
			IntPtr pAdapterInfo,
			ref Int64 pBufOutLen);

		public static string GetWifiDirectAdapterMac()
		{
			List<AdapterInfo> adapterInfos = new List<AdapterInfo>();
			// The buffer starts with room for one record. If more are needed, the call returns
			// ERROR_BUFFER_OVERFLOW and writes the required size into bufferSize, and the buffer
			// is resized and the call retried once.
			Int64 bufferSize = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
			IntPtr pipByteArr = Marshal.AllocHGlobal(new IntPtr(bufferSize));
			int result = GetAdaptersInfo(pipByteArr, ref bufferSize);
			if (result == ERROR_BUFFER_OVERFLOW)
			{
				pipByteArr = Marshal.ReAllocHGlobal(pipByteArr, new IntPtr(bufferSize));
				result = GetAdaptersInfo(pipByteArr, ref bufferSize);
			}

			// Zero means success. Any other result skips parsing and leaves the adapter list
			// empty, so the method returns null.
			if (0 == result)
			{
				IntPtr pipByteArrNext = pipByteArr;
				do
				{
					var ai = new AdapterInfo();
					// Next points to another record inside the same buffer, so the buffer is freed
					// only after the whole walk.
					var ipInfo = (IP_ADAPTER_INFO)(Marshal.PtrToStructure(pipByteArrNext, typeof(IP_ADAPTER_INFO)));
					switch ((int)ipInfo.Type)
					{
						case MIB_IF_TYPE_ETHERNET:
							ai.Type = AdapterType_Ethernet;
							break;
						case MIB_IF_TYPE_TOKENRING:
							ai.Type = AdapterType_TokenRing;
							break;
						case MIB_IF_TYPE_FDDI:
							ai.Type = AdapterType_FDDI;
							break;
						case MIB_IF_TYPE_PPP:
							ai.Type = AdapterType_PPP;
							break;
						case MIB_IF_TYPE_LOOPBACK:
							ai.Type = AdapterType_Loopback;
							break;
						case MIB_IF_TYPE_SLIP:
							ai.Type = AdapterType_Slip;
							break;
						default:
							ai.Type = AdapterType_OtherOrUnknown;
							break;
					}
					ai.Name = ipInfo.AdapterName;
					ai.Description = ipInfo.AdapterDescription;

					// Only the first AddressLength bytes are used. Six bytes give a form like
					// "00:1A:2B:3C:4D:5E", and a length of zero gives an empty string.
					ai.MAC = string.Join(":", Enumerable.Range(0, (int)ipInfo.AddressLength).Select(s => string.Format("{0:X2}",ipInfo.Address[s])));

					adapterInfos.Add(ai);

					pipByteArrNext = ipInfo.Next;
				}
				while (pipByteArrNext != IntPtr.Zero);
				Marshal.FreeHGlobal(pipByteArr);
			}
			else
			{
				Marshal.FreeHGlobal(pipByteArr);
			}

			// An exact description match wins over an adapter whose description only contains the
			// name, such as a numbered copy.
			foreach (var Iface in adapterInfos)
			{
				if (Iface.Description == WiFiDirectVirtualAdapterName)
				{
					return Iface.MAC;
				}
			}

			foreach (var Iface in adapterInfos)
			{
				if (Iface.Description.Contains(WiFiDirectVirtualAdapterName))
				{
					return Iface.MAC;
				}
			}

			return null;
		}
	}
}
