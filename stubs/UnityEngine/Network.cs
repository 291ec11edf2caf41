// Stand-in for UnityEngine.Network and NetworkPlayer: this machine's own address.
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UnityEngine
{
	public struct NetworkPlayer
	{
		/// <summary>This machine's first non-loopback IPv4 address, or 127.0.0.1.</summary>
		public string ipAddress
		{
			get
			{
				try
				{
					foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
					{
						if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
							continue;
						foreach (UnicastIPAddressInformation addr in nic.GetIPProperties().UnicastAddresses)
						{
							if (addr.Address.AddressFamily == AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(addr.Address))
								return addr.Address.ToString();
						}
					}
				}
				catch (NetworkInformationException) { }
				return "127.0.0.1";
			}
		}
	}

	public static class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}
}
