using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// Windows Forms under Mono runs on one X connection: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalroNex.Tests
{
	/// <summary>
	/// Points the script and data folders and the settings key at a temporary place of the test's
	/// own, and puts them back afterwards.
	/// </summary>
	public class TempSettings : IDisposable
	{
		static readonly string[] vars = { "GALRONEX_DATA", "GALRONEX_SCRIPTS", "GALRONEX_SETTINGS_KEY" };
		readonly string[] saved = Array.ConvertAll(vars, Environment.GetEnvironmentVariable);
		protected readonly string root = Path.Combine(Path.GetTempPath(), "GalroNex" + Guid.NewGuid().ToString("N"));
		readonly string key = @"Software\GalroNexTests\" + Guid.NewGuid().ToString("N");

		public TempSettings()
		{
			Directory.CreateDirectory(root);
			Environment.SetEnvironmentVariable("GALRONEX_DATA", Path.Combine(root, "data"));
			Environment.SetEnvironmentVariable("GALRONEX_SCRIPTS", Path.Combine(root, "scripts"));
			Environment.SetEnvironmentVariable("GALRONEX_SETTINGS_KEY", key);
		}

		public virtual void Dispose()
		{
			Registry.CurrentUser.DeleteSubKeyTree(key, false);
			for (int i = 0; i < vars.Length; i++)
				Environment.SetEnvironmentVariable(vars[i], saved[i]);
			Directory.Delete(root, true);
		}
	}
}
