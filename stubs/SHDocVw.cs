// Stand-in for the SHDocVw interop assembly: the browser's event sink interface, called through
// the connection point of the control's GetOcx() before every navigation.
using System;
using System.Runtime.InteropServices;

namespace SHDocVw
{
	[Guid("EAB22AC2-30C1-11CF-A7EB-0000C05BAE0B")]
	public interface DWebBrowserEvents
	{
		void BeforeNavigate(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Cancel);
		void FrameBeforeNavigate(string URL, int Flags, string TargetFrameName, ref object PostData, string Headers, ref bool Cancel);
	}
}
