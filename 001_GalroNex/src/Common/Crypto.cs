using System;
using System.IO;

namespace GalroNex.Common
{
	public class Crypto
	{
		public static StreamReader GetReader(string fileName) { throw new NotImplementedException(); }
		public static StreamWriter GetWriter(string fileName) { throw new NotImplementedException(); }
		public static void FlipAllFiles() { throw new NotImplementedException(); }
		public static void RemoveAllFiles() { throw new NotImplementedException(); }
	}
}
