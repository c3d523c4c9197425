using System;

namespace GalroNex.Common
{
	public class Password
	{
		public static bool passwordCheckingNeeded { get { throw new NotImplementedException(); } }
		public static string password { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public static bool pswIsSet { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public static bool UserLocked;
		public static bool Check(string candidate) { throw new NotImplementedException(); }
	}
}
