using System;
using System.Net.NetworkInformation;

namespace GalroNex.Common
{
	/// <summary>
	/// Tells whether the network is up.
	/// </summary>
	public class Connection
	{
		/// <summary>
		/// True when some network interface other than the loopback one is up.
		/// </summary>
		public static bool Connect()
		{
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
				if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
					return true;
			return false;
		}
	}
}
