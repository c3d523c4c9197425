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
		/// True when some network interface is up. Linux reports a working loopback interface's
		/// state as unknown, so for it anything but down counts.
		/// </summary>
		public static bool Connect()
		{
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
				if (ni.OperationalStatus == OperationalStatus.Up
					|| (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback && ni.OperationalStatus != OperationalStatus.Down))
					return true;
			return false;
		}
	}
}
