/*
 * Runs the password dialogs through their controls. Assigning a password encrypts the .map scripts
 * and leaves the .xml filter plain; changing it leaves scripts readable with the new password
 * only; removing protection leaves plain XML; a reset at login deletes every script. Password
 * holds static state, so the constructor and Dispose both null Password.password to keep the tests
 * apart. Plain parses a file directly and so throws on encrypted content, while ReadScript reads
 * through Crypto.GetReader.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using GalroNex.Common;
using GalroNex.Designer;
using Xunit;

namespace GalroNex.Tests
{
	public class SecurityTests : TempSettings
	{
		const string SCRIPT = "<?xml version=\"1.0\" encoding=\"utf-8\"?><script><url>http://example.com/news</url></script>";
		/// <summary>
		/// The two scripts and the filter, all written into the temporary scripts folder.
		/// </summary>
		readonly string scripts, news, shop, filter;

		public SecurityTests()
		{
			Password.password = null;
			scripts = Constants.SCRIPT_FOLDER;
			news = Path.Combine(scripts, "news.map");
			shop = Path.Combine(scripts, "shop.map");
			filter = Path.Combine(scripts, "news.xml");
			File.WriteAllText(news, SCRIPT);
			File.WriteAllText(shop, SCRIPT.Replace("news", "shop"));
			File.WriteAllText(filter, "<FilterDataSet />");
		}

		public override void Dispose()
		{
			Password.password = null;
			base.Dispose();
		}

		// Fills the named text boxes of a shown dialog and clicks the named button, as the user does.
		static void Click(Form dialog, string button, params string[] nameText)
		{
			// PerformClick does nothing on a button that can't be selected, so the dialog is shown
			// first.
			dialog.Show();
			// nameText alternates control name and text, so it needs an even count.
			for (int i = 0; i < nameText.Length; i += 2)
				dialog.Controls[nameText[i]].Text = nameText[i + 1];
			((Button)dialog.Controls[button]).PerformClick();
			dialog.Dispose();
		}

		static void Assign(string psw)
		{
			Click(new AssignPsw(), "buttonAssign", "textBoxPsw", psw, "textBoxPsw2", psw);
		}

		static string ReadScript(string file)
		{
			XmlDocument doc = new XmlDocument();
			using (StreamReader reader = Crypto.GetReader(file))
				doc.Load(reader);
			return doc.OuterXml;
		}

		static string Plain(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return doc.OuterXml;
		}

		[Fact]
		public void SetPasswordEncryptsScriptsAndTheNextLoginNeedsIt()
		{
			string[] plain = { Plain(news), Plain(shop) };
			using (AssignPsw dialog = new AssignPsw())
				Assert.All(new[] { "textBoxPsw", "textBoxPsw2" }, box => Assert.Equal('*', ((TextBox)dialog.Controls[box]).PasswordChar));

			Assign("s3cret");

			Assert.True(Password.passwordCheckingNeeded);
			// The files are no longer plain XML once the password is set.
			Assert.ThrowsAny<XmlException>(() => Plain(news));
			Assert.ThrowsAny<XmlException>(() => Plain(shop));
			Assert.Equal(plain, new[] { ReadScript(news), ReadScript(shop) });
			// The filter file has no .map extension and keeps its exact content.
			Assert.Equal("<FilterDataSet />", File.ReadAllText(filter));

			// A script written while protected (Import) is encrypted too.
			string imported = Path.Combine(scripts, "imported.map");
			using (StreamWriter writer = Crypto.GetWriter(imported))
				writer.Write(SCRIPT);
			Assert.DoesNotContain("example.com", File.ReadAllText(imported));
			Assert.Equal(plain[0], ReadScript(imported));

			// Next start, with no session key yet: the check value refuses a wrong password, and
			// the right one logs in and becomes the key the scripts are read with.
			Password.password = "";
			// Checked against the stored check value, which refuses a password differing only in
			// case.
			Assert.False(Password.Check("S3cret"));
			CheckPsw login = new CheckPsw();
			Click(login, "buttonOK", "textBoxPsw", "s3cret");
			Assert.True(login.login_ok);
			Assert.Equal(plain[1], ReadScript(shop));
		}

		[Fact]
		public void ChangeLeavesScriptsReadableWithTheNewPasswordOnly()
		{
			string plain = Plain(shop);
			Assign("old");

			Click(new ChangePsw(), "buttonOK", "textBoxOld", "old", "textBoxPsw", "new", "textBoxPsw2", "new");

			Assert.True(Password.pswIsSet);
			Assert.False(Password.Check("old"));
			Assert.True(Password.Check("new"));
			Assert.Equal(plain, ReadScript(shop));
			Password.password = "old";
			// The old password is no longer the key the scripts are encrypted with.
			Assert.ThrowsAny<Exception>(() => ReadScript(shop));
		}

		[Fact]
		public void RemovingProtectionLeavesPlainScripts()
		{
			string plain = Plain(news);
			Assign("s3cret");

			// With true, protection is removed and the scripts are kept; the reset below, with no
			// argument, deletes them.
			Click(new RemovePsw(true), "buttonRemove");

			Assert.False(Password.pswIsSet);
			Assert.Null(Password.password);
			Assert.Equal(plain, Plain(news));
			Assert.Equal(plain, ReadScript(news));
		}

		[Fact]
		public void ResetAtLoginDeletesEveryScriptAndThePassword()
		{
			Assign("forgotten");

			Click(new RemovePsw(), "buttonRemove");

			// Every file goes, the filter included, and no password check remains.
			Assert.Empty(Directory.GetFiles(scripts));
			Assert.False(Password.passwordCheckingNeeded);
		}
	}
}
