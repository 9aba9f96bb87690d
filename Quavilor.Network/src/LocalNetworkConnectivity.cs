/*
 * Inspects local ports and connections. The port checks scan the active TCP connections, TCP
 * listeners and UDP listeners reported by IPGlobalProperties. A port counts as free only when no
 * entry uses it as its local port. Connection listing instead runs netstat, splits its text output
 * into tokens and maps each TCP or UDP row to a NetworkConnectionInfo, resolving each PID to a
 * process name.
 */
using Quavilor.Foundation.Diagnostics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using Windows.Networking.Connectivity;
using Windows.Networking.NetworkOperators;

namespace Quavilor.Network
{
	public class LocalNetworkConnectivity
	{
		/// <summary>
		/// A port used by any active connection or listener, on any local address, counts as taken.
		/// If the query throws, the error is logged and the port is reported as available.
		/// </summary>
		public static bool IsTcpPortAvailable(int port)
		{
			try
			{
				var ipProperties = IPGlobalProperties.GetIPGlobalProperties();
				var tcpConnInfoArray = ipProperties.GetActiveTcpConnections();
				foreach (var conn in tcpConnInfoArray)
				{
					if (conn.LocalEndPoint.Port == port)
					{
						LogManager.Instance.Write(string.Format("{0}:{1}", conn.LocalEndPoint.Address, conn.LocalEndPoint.Port));
						return false;
					}
				}

				var tcpListenerArray = ipProperties.GetActiveTcpListeners();

				foreach (var endpoint in tcpListenerArray)
				{
					if (endpoint.Port == port)
					{
						LogManager.Instance.Write(string.Format("{0}:{1} is used now", endpoint.Address, endpoint.Port));
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.Write($"Exception : {ex.Message}");
			}

			return true;
		}

		/// <summary>
		/// Only listeners are checked, since UDP has no connection list. An exception here also
		/// leads to true.
		/// </summary>
		public static bool IsUdpPortAvailable(int port)
		{
			try
			{
				var ipProperties = IPGlobalProperties.GetIPGlobalProperties();
				var udpArray = ipProperties.GetActiveUdpListeners();

				foreach (var endpoint in udpArray)
				{
					if (endpoint.Port == port)
					{
						LogManager.Instance.Write(string.Format("{0}:{1} is used now", endpoint.Address, endpoint.Port));
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Instance.Write($"Exception : {ex.Message}");
			}

			return true;
		}

		/// <summary>
		/// Both checks always run, and the result is true only if the port is free for both TCP and
		/// UDP.
		/// </summary>
		public static bool IsPortAvailable(int port)
		{
			bool isTcpPort = IsTcpPortAvailable(port);
			bool isUdpPort = IsUdpPortAvailable(port);

			if (isTcpPort)
			{
				if (isUdpPort)
				{
					return true;
				}
			}

			return false;
		}

		public static List<NetworkConnectionInfo> GetAllActiveConnections()
		{
			List<NetworkConnectionInfo> listConnections = new List<NetworkConnectionInfo>();
			try
			{
				using (Process p = new Process())
				{
					ProcessStartInfo ps = new ProcessStartInfo();
					// -a lists all connections and listening ports, -n keeps addresses numeric,
					// and -o adds the owning PID column that the parsing below reads.
					ps.Arguments = "-a -n -o";
					ps.FileName = "netstat.exe";
					ps.UseShellExecute = false;
					ps.WindowStyle = ProcessWindowStyle.Hidden;
					ps.RedirectStandardInput = true;
					ps.RedirectStandardOutput = true;
					ps.RedirectStandardError = true;

					p.StartInfo = ps;
					p.Start();

					StreamReader stdOutput = p.StandardOutput;
					StreamReader stdError = p.StandardError;

					string content = stdOutput.ReadToEnd() + stdError.ReadToEnd();

					string[] rows = System.Text.RegularExpressions.Regex.Split(content, "\r\n");
					foreach (string row in rows)
					{
						string[] tokens = System.Text.RegularExpressions.Regex.Split(row, "\\s+");
						if (tokens.Length > 4)
						{
							if (tokens[1].Equals("UDP") || tokens[1].Equals("TCP"))
							{
								string localAddress = System.Text.RegularExpressions.Regex.Replace(tokens[2], @"\[(.*?)\]", "1.1.1.1");
								listConnections.Add(new NetworkConnectionInfo
								{
									LocalAddress = tokens[2],
									ForeignAddress = tokens[3],
									State = tokens[1].Equals("UDP") ? "" : tokens[4],
									PID = tokens[1].Equals("UDP") ? tokens[4] : tokens[5],
									Port = localAddress.Split(':')[1],
									Protocol = localAddress.Contains("1.1.1.1") ? $"{tokens[1]}v6" : $"{tokens[1]}v4",
									ProcessName = tokens[1] == "UDP" ? LookupProcess(Convert.ToInt32(tokens[4])) : LookupProcess(Convert.ToInt32(tokens[5]))
								});
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a PID that does not parse, ends the scan, and rows
				// already added are still returned.
				Console.WriteLine(ex.Message);
			}

			return listConnections;
		}
		/// <summary>
		/// Returns "-" when no running process has this PID, such as one that exited after netstat
		/// ran.
		/// </summary>
		private static string LookupProcess(int pid)
		{
			string procName = string.Empty;
			try { procName = Process.GetProcessById(pid).ProcessName; }
			catch (Exception) { procName = "-"; }
			return procName;
		}
	}
}
