/*
 * Drives a shown Designer window through its browser on local pages written into the temporary
 * root, and reads and calls its non-public fields and methods by reflection. The constructor
 * writes a search form, a result table and a frameset holding both, then shows a new Designer.
 * Browse navigates and pumps messages until the document's url ends with the page name, so every
 * check on Document follows a finished load. The tests cover restoring the saved window position,
 * recording a form submission as path legs, saving and reopening a script, adding and removing
 * variants, and choosing the frame that holds the data on a frameset page.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GalroNex.Common;
using GalroNex.Designer;
using mshtml;
using Xunit;

namespace GalroNex.Tests
{
	using Designer = GalroNex.Designer.Designer;

	/// <summary>
	/// The Designer window driven as the user drives it, on pages of the test's own.
	/// </summary>
	public class DesignerTests : TempSettings
	{
		/// <summary>
		/// The window under test, shown in the constructor and disposed first in Dispose.
		/// </summary>
		readonly Designer designer;

		public DesignerTests()
		{
			// The form submits by GET to result.html, so the query string carries q and size. The
			// text box starts as "pear" and radio "s" is checked; the recording tests change these
			// values or rely on them.
			Page("search.html", "<form action=\"result.html\"><input type=\"text\" name=\"q\" value=\"pear\"> <input type=\"radio\" name=\"size\" value=\"s\" checked> <input type=\"radio\" name=\"size\" value=\"l\"> <input type=\"submit\" name=\"go\" value=\"Find\"></form>");
			Page("result.html", "<h2>Result</h2><table><tr><td>Kiwi</td><td>3 USD</td></tr><tr><td>Lime</td><td>4 USD</td></tr></table>");
			// Written directly rather than through Page, because a frameset page has no body to
			// wrap the markup in.
			File.WriteAllText(Path.Combine(root, "frames.html"), "<html><frameset cols=\"50%,50%\"><frame src=\"search.html\"><frame src=\"result.html\"></frameset></html>");
			designer = new Designer();
			designer.Show();
		}

		public override void Dispose()
		{
			// The window goes first; base.Dispose then restores the environment variables and
			// deletes the temporary root and settings key.
			designer.Dispose();
			base.Dispose();
		}

		void Page(string name, string html)
		{
			File.WriteAllText(Path.Combine(root, name), "<html><body>" + html + "</body></html>");
		}

		string Url(string name)
		{
			return new Uri(Path.Combine(root, name)).AbsoluteUri;
		}

		object Field(string name)
		{
			// A misspelt name gives a null FieldInfo, so the test fails with a
			// NullReferenceException rather than an assertion.
			return typeof(Designer).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(designer);
		}

		object Call(string name, params object[] args)
		{
			// The overload is picked by the runtime types of the arguments, so a null argument
			// can't be passed because a.GetType() throws.
			return typeof(Designer).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null,
				args.Select(a => a.GetType()).ToArray(), null).Invoke(designer, args);
		}

		IHTMLDocument2 Document
		{
			get { return (IHTMLDocument2)((AxSHDocVw.AxWebBrowser)Field("axWebBrowser")).Document; }
		}

		// Lets the browser load its page, as the message loop does.
		void WaitFor(Func<bool> done)
		{
			// After 20 seconds the loop gives up, and the Assert.True below fails the test instead
			// of letting it hang.
			DateTime until = DateTime.Now.AddSeconds(20);
			while (!done() && DateTime.Now < until)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.True(done());
		}

		void Browse(string name)
		{
			designer.NavigateWithModel(Url(name));
			WaitFor(() => Document.url.EndsWith(name));
		}

		IHTMLElement Element(string tag, string name)
		{
			// First throws InvalidOperationException when no element has this tag and name.
			return Document.all.Cast<IHTMLElement>().First(e => e.tagName == tag && (string)e.getAttribute("name") == name);
		}

		[Fact]
		public void StartRestoresTheSavedGeometryAndOffersToSetAPassword()
		{
			// The moved position must reach the next Designer through the temporary settings. With
			// no password set, the next Designer also offers to assign one.
			designer.Location = new Point(40, 30);
			designer.Close();
			using (Designer next = new Designer())
			{
				Assert.Equal(new Point(40, 30), next.Location);
				Assert.True(((MenuItem)typeof(Designer).GetField("menuItemAssignPsw", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(next)).Visible);
				Assert.Equal(Designer.MODE_BROWSE, next.currentMode);
			}
		}

		[Fact]
		public void RecordedFormIsReplayedWhenTheSavedScriptOpens()
		{
			// Recording starts before the first page, so the navigation to search.html becomes
			// legs[0].
			Call("SwitchMode", Designer.MODE_RECORDING);
			Browse("search.html");
			// The user types a word, presses the submit (the mouse-down marks it) and the form goes.
			IHTMLElement submit = Element("INPUT", "go");
			Element("INPUT", "q").setAttribute("value", "kiwi");
			foreach (IHTMLElement radio in Document.all.Cast<IHTMLElement>().Where(e => (string)e.getAttribute("name") == "size"))
				radio.setAttribute("checked", (string)radio.getAttribute("value") == "l");
			// Sets the fields a mouse-down would set, the element and its time, so the click that
			// follows counts as a press on the submit button.
			typeof(Designer).GetField("toRecHTMLElement", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(designer, submit);
			typeof(Designer).GetField("toRecHTMLElementTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(designer, DateTime.Now);
			submit.click();
			WaitFor(() => Document.url.Contains("result.html"));

			Call("SwitchMode", Designer.MODE_DESIGNING);
			ElementTreeView tree = (ElementTreeView)Field("treeView");
			tree.AddElement(Document.all.Cast<IHTMLElement>().First(e => e.innerText == "Kiwi"));
			PageModel[] models = (PageModel[])Field("groupObjects");
			RecordedPathLeg[] legs = models[0].recordedPath.GetLegs();
			Assert.Equal(Url("search.html"), legs[0].url);
			// legs[1] holds the form's field names in page order, the values set above and the
			// name of the submit button.
			Assert.Equal(new[] { "q", "size" }, legs[1].inptNames);
			Assert.Equal(new[] { "kiwi", "l" }, legs[1].inptValues);
			Assert.Equal("go", legs[1].submitName);

			string script = Path.Combine(Constants.SCRIPT_FOLDER, "fruit.map");
			XMLSerialize.writeXML(models, script);
			Call("NewScript", true);
			Call("OpenFile", script, true);
			// Opening replays the recorded legs, and the wait ends once designing mode is reached;
			// the url then carries the replayed query.
			WaitFor(() => designer.currentMode == Designer.MODE_DESIGNING);
			Assert.Contains("q=kiwi&size=l", Document.url);
			Assert.Equal("Kiwi", ((PageModel[])Field("groupObjects"))[0].elements[0].text);
			Assert.Equal("Kiwi", tree.Nodes[0].Nodes[0].Text);
			// Save validates the filter of the opened script first.
			Assert.True(((FilterGrid)Field("filterGrid")).Validate());
		}

		[Fact]
		public void RecordingStartsAtThePageShown()
		{
			// The page is loaded before recording starts, yet it is still recorded as legs[0].
			Browse("search.html");
			Call("SwitchMode", Designer.MODE_RECORDING);
			Element("INPUT", "go").click();
			WaitFor(() => Document.url.Contains("result.html"));

			RecordedPathLeg[] legs = ((RecordedPath)Field("recordedPath")).GetLegs();
			Assert.Equal(Url("search.html"), legs[0].url);
			// The query carries the unchanged default "pear".
			Assert.Contains("result.html?q=pear", legs[1].url);
		}

		[Fact]
		public void VariantsAreAddedAsCopiesOfTheFirstAndRemoved()
		{
			Call("SwitchMode", Designer.MODE_DESIGNING);
			// With no page there is no variant to choose.
			Assert.False(((Panel)Field("linkBox")).Visible);
			Browse("result.html");
			ElementTreeView tree = (ElementTreeView)Field("treeView");
			tree.AddElement(Document.all.Cast<IHTMLElement>().First(e => e.innerText == "Lime"));
			// The new variant starts as a copy of the first, so it already holds the "Lime" field.
			designer.AddVariant();
			PageModel[] models = (PageModel[])Field("groupObjects");
			Assert.Equal(2, models.Length);
			Assert.Equal("Lime", models[1].elements[0].text);
			Assert.True(((Panel)Field("linkBox")).Visible);
			designer.RemoveVariant();
			Assert.Single((PageModel[])Field("groupObjects"));
			Assert.False(((Panel)Field("linkBox")).Visible);
		}

		[Fact]
		public void FramesetPageIsMappedThroughTheFrameHoldingTheData()
		{
			Browse("frames.html");
			Call("SwitchMode", Designer.MODE_DESIGNING);
			// item takes its index as an object by ref; 1 selects the second frame, result.html.
			object second = 1;
			IHTMLWindow2 frame = (IHTMLWindow2)Document.frames.item(ref second);
			IHTMLElement cell = frame.document.all.Cast<IHTMLElement>().First(e => e.innerText == "Kiwi");
			MethodInfo menu = typeof(Designer).GetMethod("GetContextMenu", BindingFlags.NonPublic | BindingFlags.Instance);
			Assert.True((bool)Field("flagContentMenu"));
			// The message about the frames has been shown once.
			typeof(Designer).GetField("flagContentMenu", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(designer, false);
			// Called directly with the table cell, as ShowContextMenu passes the element under the
			// mouse.
			ContextMenu frameMenu = (ContextMenu)menu.Invoke(designer, new object[] { Point.Empty, cell });
			Assert.Equal("Select frame containing data", frameMenu.MenuItems[0].Text);
			// The browser moves to the frame's own page, and the first model's doc becomes that
			// document.
			frameMenu.MenuItems[0].PerformClick();
			WaitFor(() => Document.url.EndsWith("result.html"));
			Assert.Equal(Document, ((PageModel[])Field("groupObjects"))[0].doc);
		}
	}
}
