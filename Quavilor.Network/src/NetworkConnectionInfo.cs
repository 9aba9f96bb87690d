/*
 * Holds one parsed netstat row as text; State is empty for UDP rows.
 */
namespace Quavilor.Network
{
	public class NetworkConnectionInfo
	{
		public string Protocol { get; set; }
		public string LocalAddress { get; set; }
		public string ForeignAddress { get; set; }
		public string State { get; set; }
		public string PID { get; set; }
		public string Port { get; set; }
		public string ProcessName { get; set; }
	}
}
