using System;
using System.IO;
using Microsoft.Win32;

namespace GalroNex.Common
{
	/// <summary>
	/// Where GalroNex keeps its files and settings. The environment variables GALRONEX_DATA (value
	/// files), GALRONEX_SCRIPTS (scripts and their filters) and GALRONEX_SETTINGS_KEY (the settings
	/// key under HKEY_CURRENT_USER) point them elsewhere. The folders are made when first needed.
	/// </summary>
	public class Constants
	{
		public static string DataDirectory
		{
			get { return Folder(Setting("GALRONEX_DATA", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalroNex"))); }
		}

		public static string SCRIPT_FOLDER
		{
			get { return Folder(Setting("GALRONEX_SCRIPTS", Path.Combine(DataDirectory, "Scripts"))); }
		}

		public static RegistryKey registryKeyRoot
		{
			get { return Registry.CurrentUser.CreateSubKey(Setting("GALRONEX_SETTINGS_KEY", @"Software\GalroNex\Designer")); }
		}

		private static string Setting(string name, string defaultValue)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? defaultValue : value;
		}

		private static string Folder(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
