// Stand-in for Internet Explorer's WebBrowser ActiveX control (AxSHDocVw.AxWebBrowser). It fetches
// file:// and http:// pages, parses them into the mshtml stand-in's documents and shows the page
// text in a read-only text box: mouse selection is the document's selection, clicks follow links
// and submit forms, a right-click and Ctrl+letter keys go to the hosting form's IDocHostUIHandler,
// and the sinks advised through GetOcx()'s connection point hear of every navigation first.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using mshtml;
using SHDocVw;

namespace AxSHDocVw
{
	public class AxWebBrowser : Control, IDocumentSite
	{
		class HistoryEntry
		{
			public string url;
			public byte[] postData;
			public string headers;
		}

		// A part of the view's text: one document's page text, from offset on.
		class Segment
		{
			public HTMLDocumentClass doc;
			public int offset;
		}

		PageView view = new PageView();
		HTMLDocumentClass document = new HTMLDocumentClass();
		List<HistoryEntry> history = new List<HistoryEntry>();
		int historyIndex = -1;
		BrowserConnectionPoint connectionPoint;
		BrowserConnectionPointContainer ocx;
		CookieContainer cookies = new CookieContainer();
		List<Segment> segments = new List<Segment>();
		int mouseDownIndex = -1;

		public event DWebBrowserEvents2_NewWindow2EventHandler NewWindow2;
		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		public AxWebBrowser()
		{
			ocx = new BrowserConnectionPointContainer();
			connectionPoint = new BrowserConnectionPoint(ocx);
			ocx.point = connectionPoint;
			document.site = this;
			view.Multiline = true;
			view.ReadOnly = true;
			view.BackColor = Color.White;
			view.HideSelection = false;
			view.ScrollBars = ScrollBars.Both;
			view.WordWrap = false;
			view.MouseDown += new MouseEventHandler(view_MouseDown);
			view.MouseUp += new MouseEventHandler(view_MouseUp);
			view.KeyDown += new KeyEventHandler(view_KeyDown);
			view.KeyUp += new KeyEventHandler(view_KeyUp);
			Controls.Add(view);
			ShowDocument();
		}

		// Mono leaves the docked text box one line high inside a plain Control: size it here.
		protected override void OnLayout(LayoutEventArgs levent)
		{
			view.Bounds = ClientRectangle;
		}

		// The page shown (an IHTMLDocument2).
		public object Document { get { return document; } }

		// The control's COM object: its connection point container.
		public object GetOcx()
		{
			return ocx;
		}

		public void Navigate(string url, ref object flags, ref object targetFrameName, ref object postData, ref object headers)
		{
			HistoryEntry entry = new HistoryEntry();
			entry.url = Absolute(url);
			entry.postData = postData as byte[];
			entry.headers = headers as string;
			NavigateTop(entry, -1);
		}

		public void GoBack()
		{
			if (historyIndex > 0)
				NavigateTop(history[historyIndex - 1], historyIndex - 1);
		}

		public void GoForward()
		{
			if (historyIndex < history.Count - 1)
				NavigateTop(history[historyIndex + 1], historyIndex + 1);
		}

		// A URL typed or given by the program: absolute as it is when the control can load it, else
		// a web address ("host:port/path" and "www.site/path" as typed in IE's address box).
		string Absolute(string url)
		{
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https" || uri.IsFile || uri.Scheme == "about"))
				return uri.AbsoluteUri;
			return "http://" + url;
		}

		// Asks the sinks (BeforeNavigate or FrameBeforeNavigate); true when none cancels.
		bool AskSinks(string url, byte[] postData, string headers, string frameName)
		{
			bool cancel = false;
			foreach (object sink in connectionPoint.Sinks)
			{
				DWebBrowserEvents events = sink as DWebBrowserEvents;
				if (events == null)
					continue;
				object data = postData;
				if (frameName == null)
					events.BeforeNavigate(url, 0, "", ref data, headers ?? "", ref cancel);
				else
					events.FrameBeforeNavigate(url, 0, frameName, ref data, headers ?? "", ref cancel);
				if (cancel)
					return false;
			}
			return true;
		}

		int topNavigations = 0;

		// A navigation of the whole page; historyTarget is the history entry stepped to, or -1 for
		// a new one.
		void NavigateTop(HistoryEntry entry, int historyTarget)
		{
			if (!AskSinks(entry.url, entry.postData, entry.headers, null))
				return;
			// A later navigation of the page stops this one, as in IE.
			int number = ++topNavigations;
			Post(delegate
			{
				if (number != topNavigations)
					return;
				HTMLDocumentClass doc = LoadDocument(entry, null, null);
				if (historyTarget < 0)
				{
					history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
					history.Add(entry);
					historyIndex = history.Count - 1;
				}
				else
					historyIndex = historyTarget;
				document = doc;
				ShowDocument();
				if (DocumentComplete != null)
					DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent(doc, doc.url));
			});
		}

		// A navigation inside a frame: the frame's window gets the new page.
		void NavigateFrame(HTMLWindowClass window, HistoryEntry entry)
		{
			HTMLElementClass frame = window.doc.frameElement;
			if (!AskSinks(entry.url, entry.postData, entry.headers, frame.Attribute("name") ?? ""))
				return;
			Post(delegate
			{
				HTMLDocumentClass parent = window.doc.parentDocument;
				HTMLDocumentClass doc = LoadDocument(entry, parent, frame);
				parent.frameWindows[parent.frameWindows.IndexOf(window)] = doc.Window;
				ShowDocument();
				if (DocumentComplete != null)
					DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent(doc, doc.url));
			});
		}

		// The page load and DocumentComplete come after Navigate returns, as IE's do.
		void Post(MethodInvoker work)
		{
			if (!IsHandleCreated)
				CreateHandle();
			BeginInvoke(work);
		}

		// Fetches and parses a page; on a frameset page, each FRAME's page too (the sinks may
		// cancel a frame, which then stays empty).
		HTMLDocumentClass LoadDocument(HistoryEntry entry, HTMLDocumentClass parent, HTMLElementClass frame)
		{
			HTMLDocumentClass doc = new HTMLDocumentClass();
			string url = entry.url;
			string source;
			try
			{
				source = Fetch(entry, ref url);
			}
			catch (Exception ex)
			{
				source = "<p>The page cannot be displayed.</p><p>" + WebUtility.HtmlEncode(url) + "</p><p>" + WebUtility.HtmlEncode(ex.Message) + "</p>";
			}
			doc.url = url;
			doc.parentDocument = parent;
			doc.frameElement = frame;
			doc.site = this;
			doc.write(source);
			doc.close();
			if (doc.body.tagName == "FRAMESET")
				foreach (HTMLElementClass e in doc.elements)
					if (e.tagName == "FRAME")
					{
						HistoryEntry frameEntry = new HistoryEntry();
						frameEntry.url = doc.Resolve(e.Attribute("src") ?? "about:blank");
						HTMLDocumentClass frameDoc;
						if (AskSinks(frameEntry.url, null, null, e.Attribute("name") ?? ""))
							frameDoc = LoadDocument(frameEntry, doc, e);
						else
						{
							frameDoc = new HTMLDocumentClass();
							frameDoc.parentDocument = doc;
							frameDoc.frameElement = e;
							frameDoc.site = this;
						}
						doc.frameWindows.Add(frameDoc.Window);
					}
			return doc;
		}

		// The page's source; url becomes the address the page came from (after redirects).
		string Fetch(HistoryEntry entry, ref string url)
		{
			Uri uri = new Uri(url);
			if (uri.Scheme == "about")
				return "";
			if (uri.IsFile)
				return Decode(File.ReadAllBytes(uri.LocalPath), null);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
			request.CookieContainer = cookies;
			request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
			if (entry.headers != null)
				foreach (string line in entry.headers.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					int colon = line.IndexOf(':');
					if (colon < 0)
						continue;
					string name = line.Substring(0, colon).Trim();
					string value = line.Substring(colon + 1).Trim();
					if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
						request.ContentType = value;
					else if (string.Equals(name, "Referer", StringComparison.OrdinalIgnoreCase))
						request.Referer = value;
					else if (string.Equals(name, "User-Agent", StringComparison.OrdinalIgnoreCase))
						request.UserAgent = value;
					else if (string.Equals(name, "Accept", StringComparison.OrdinalIgnoreCase))
						request.Accept = value;
					else
						request.Headers[name] = value;
				}
			if (entry.postData != null)
			{
				request.Method = "POST";
				request.ContentLength = entry.postData.Length;
				using (Stream s = request.GetRequestStream())
					s.Write(entry.postData, 0, entry.postData.Length);
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex)
			{
				// An error page (404, 500) is shown as the server sent it.
				if (ex.Response == null)
					throw;
				response = (HttpWebResponse)ex.Response;
			}
			using (response)
			{
				url = response.ResponseUri.AbsoluteUri;
				MemoryStream body = new MemoryStream();
				using (Stream s = response.GetResponseStream())
					s.CopyTo(body);
				return Decode(body.ToArray(), response.ContentType);
			}
		}

		// The text of a page: in the charset the server or the page's META names, else UTF-8.
		static string Decode(byte[] bytes, string contentType)
		{
			Match m = Regex.Match(contentType ?? "", "charset=\"?([\\w-]+)", RegexOptions.IgnoreCase);
			if (!m.Success)
				m = Regex.Match(Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 2048)), "<meta[^>]+charset=\"?([\\w-]+)", RegexOptions.IgnoreCase);
			Encoding encoding = Encoding.UTF8;
			if (m.Success)
			{
				try
				{
					encoding = Encoding.GetEncoding(m.Groups[1].Value);
				}
				catch (ArgumentException)
				{
				}
			}
			return new StreamReader(new MemoryStream(bytes), encoding, true).ReadToEnd();
		}

		// Shows the page text: the page's own, or on a frameset page its frames' one after another.
		void ShowDocument()
		{
			segments.Clear();
			StringBuilder sb = new StringBuilder();
			AddSegments(document, sb);
			// Mono's text box paints a selection on a line holding tabs with the wrong characters:
			// the view shows the cells' tabs as spaces (one for one, so offsets stay the page text's).
			view.Text = sb.ToString().Replace('\t', ' ');
			view.Select(0, 0);
		}

		void AddSegments(HTMLDocumentClass doc, StringBuilder sb)
		{
			if (doc.frameWindows.Count == 0)
			{
				if (sb.Length > 0)
					sb.Append("\r\n\r\n");
				Segment segment = new Segment();
				segment.doc = doc;
				segment.offset = sb.Length;
				segments.Add(segment);
				sb.Append(doc.text);
			}
			foreach (HTMLWindowClass w in doc.frameWindows)
				AddSegments(w.doc, sb);
		}

		// The part of the view holding the index (the last when past the end).
		Segment SegmentAt(int index)
		{
			Segment found = segments[0];
			foreach (Segment s in segments)
				if (s.offset <= index)
					found = s;
			return found;
		}

		Segment SegmentOf(HTMLDocumentClass doc)
		{
			return segments.Find(s => s.doc == doc);
		}

		// The element under the point: the deepest at the character there; past a line's end the
		// block holding its last character; below the text the BODY.
		HTMLElementClass ElementAtPoint(Point p, out Segment segment)
		{
			string text = view.Text;
			// Mono finds no position in an empty view: the page's body is under the mouse.
			if (text.Length == 0)
			{
				segment = segments[0];
				return (HTMLElementClass)segment.doc.body;
			}
			int index = view.GetCharIndexFromPosition(p);
			Point at = view.GetPositionFromCharIndex(index);
			// Mono gives the nearest caret place: the character under the point may be the one before.
			if (index > 0 && p.X < at.X && text[index - 1] != '\n')
				at = view.GetPositionFromCharIndex(--index);
			bool endOfLine = index >= text.Length || text[index] == '\r' || text[index] == '\n';
			bool onLine = p.Y >= at.Y && p.Y < at.Y + view.Font.Height;
			bool onChar = onLine && !endOfLine
				&& p.X < at.X + TextRenderer.MeasureText(text.Substring(index, 1), view.Font, Size.Empty, TextFormatFlags.NoPadding).Width;
			if (endOfLine && index > 0 && text[index - 1] != '\n')
				index--;
			segment = SegmentAt(index);
			if (!onLine)
				return (HTMLElementClass)segment.doc.body;
			HTMLElementClass element = segment.doc.ElementAt(Math.Min(index - segment.offset, segment.doc.text.Length));
			if (!onChar)
				while (element.parentElement != null && !PageRenderer.blocks.Contains(element.node.Name)
					&& element.node.Name != "td" && element.node.Name != "th")
					element = (HTMLElementClass)element.parentElement;
			return element;
		}

		void view_MouseDown(object sender, MouseEventArgs e)
		{
			Segment segment;
			HTMLElementClass element = ElementAtPoint(e.Location, out segment);
			mouseDownIndex = view.GetCharIndexFromPosition(e.Location);
			// IE calls DISPID 0 of the object set as the top document's onmousedown, while the
			// event of the window of the document under the mouse names the element.
			HTMLWindowClass window = segment.doc.Window;
			window.eventObject = new HTMLEventObjClass(element);
			object handler = document.onmousedown;
			if (handler != null)
				foreach (MethodInfo m in handler.GetType().GetMethods())
				{
					DispIdAttribute id = (DispIdAttribute)Attribute.GetCustomAttribute(m, typeof(DispIdAttribute));
					if (id != null && id.Value == 0 && m.GetParameters().Length == 0)
					{
						m.Invoke(handler, null);
						break;
					}
				}
			window.eventObject = null;
		}

		void view_MouseUp(object sender, MouseEventArgs e)
		{
			TakeSelection();
			Segment segment;
			HTMLElementClass element = ElementAtPoint(e.Location, out segment);
			if (e.Button == MouseButtons.Right)
			{
				IDocHostUIHandler host = FindForm() as IDocHostUIHandler;
				if (host != null)
				{
					Point screen = view.PointToScreen(e.Location);
					tagPOINT point = new tagPOINT();
					point.x = screen.X;
					point.y = screen.Y;
					host.ShowContextMenu(0, ref point, null, element);
				}
			}
			else if (e.Button == MouseButtons.Left && view.SelectionLength == 0 && view.GetCharIndexFromPosition(e.Location) == mouseDownIndex)
			{
				string type = element.InputType;
				if (element.tagName == "TEXTAREA" || element.tagName == "SELECT" || type == "text" || type == "password")
					EditValue(element);
				else
					element.click();
			}
		}

		// The text selected in the view becomes the selection of the document it lies in.
		void TakeSelection()
		{
			foreach (Segment s in segments)
				s.doc.selStart = s.doc.selEnd = 0;
			Segment segment = SegmentAt(view.SelectionStart);
			int start = Math.Min(view.SelectionStart - segment.offset, segment.doc.text.Length);
			int end = Math.Min(view.SelectionStart + view.SelectionLength - segment.offset, segment.doc.text.Length);
			segment.doc.selStart = start;
			segment.doc.selEnd = end;
		}

		void view_KeyUp(object sender, KeyEventArgs e)
		{
			TakeSelection();
		}

		// Ctrl+letter goes to the host's TranslateAccelerator; S_OK means it handled the key.
		void view_KeyDown(object sender, KeyEventArgs e)
		{
			IDocHostUIHandler host = FindForm() as IDocHostUIHandler;
			if (host == null || !e.Control || e.KeyCode < Keys.A || e.KeyCode > Keys.Z)
				return;
			tagMSG msg = new tagMSG();
			msg.message = 0x0100;
			msg.wParam = (IntPtr)(int)e.KeyCode;
			Guid group = Guid.Empty;
			if (host.TranslateAccelerator(ref msg, ref group, 0) == 0)
				e.Handled = e.SuppressKeyPress = true;
		}

		// A small prompt for a text field's value, or a list for a SELECT's option.
		void EditValue(HTMLElementClass element)
		{
			using (Form prompt = new Form())
			{
				prompt.Text = element.Attribute("name") ?? element.tagName;
				prompt.FormBorderStyle = FormBorderStyle.FixedDialog;
				prompt.StartPosition = FormStartPosition.CenterParent;
				prompt.ClientSize = new Size(300, 70);
				prompt.MinimizeBox = prompt.MaximizeBox = false;
				Control input;
				if (element.tagName == "SELECT")
				{
					ComboBox list = new ComboBox();
					list.DropDownStyle = ComboBoxStyle.DropDownList;
					foreach (HtmlAgilityPack.HtmlNode option in element.Options())
						list.Items.Add(HTMLElementClass.OptionText(option));
					list.SelectedIndex = Math.Min(element.selectedIndex, list.Items.Count - 1);
					input = list;
				}
				else
				{
					TextBox text = new TextBox();
					text.Text = element.value;
					if (element.InputType == "password")
						text.PasswordChar = '*';
					input = text;
				}
				input.SetBounds(10, 10, 280, 20);
				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.SetBounds(134, 40, 75, 23);
				Button cancel = new Button();
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.SetBounds(215, 40, 75, 23);
				prompt.Controls.Add(input);
				prompt.Controls.Add(ok);
				prompt.Controls.Add(cancel);
				prompt.AcceptButton = ok;
				prompt.CancelButton = cancel;
				if (prompt.ShowDialog(FindForm()) != DialogResult.OK)
					return;
				if (input is ComboBox)
				{
					element.selectedIndex = ((ComboBox)input).SelectedIndex;
					element.doc.Rerender();
				}
				else
					element.setAttribute("value", input.Text);
			}
		}

		void IDocumentSite.SelectionChanged(HTMLDocumentClass doc)
		{
			Segment segment = SegmentOf(doc);
			if (segment == null)
				return;
			if (doc.selEnd > doc.selStart)
			{
				view.Select(segment.offset + doc.selStart, doc.selEnd - doc.selStart);
				view.ScrollToCaret();
			}
			else if (SegmentAt(view.SelectionStart) == segment)
				view.SelectionLength = 0;
		}

		void IDocumentSite.TextChanged(HTMLDocumentClass doc)
		{
			if (SegmentOf(doc) == null)
				return;
			int caret = view.SelectionStart;
			ShowDocument();
			view.Select(Math.Min(caret, view.TextLength), 0);
			view.ScrollToCaret();
		}

		// A click on a link follows it; on a submit button or image input it submits the form.
		void IDocumentSite.ElementClicked(HTMLElementClass element)
		{
			for (HTMLElementClass e = element; e != null; e = (HTMLElementClass)e.parentElement)
			{
				string tag = e.tagName;
				if (tag == "A" && e.Attribute("href") != null)
				{
					string url = e.doc.Resolve(e.Attribute("href"));
					if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase) || SamePage(url, e.doc.url))
						return;
					HistoryEntry entry = new HistoryEntry();
					entry.url = url;
					Open(e.doc, entry, e.Attribute("target"));
					return;
				}
				string type = e.InputType;
				if (type == "submit" || type == "image" || (tag == "BUTTON" && (e.Attribute("type") ?? "submit").ToLowerInvariant() == "submit"))
				{
					HTMLElementClass form = e.Form;
					if (form != null)
						Submit(form, e);
					return;
				}
			}
		}

		// A link to a part of the page shown stays on it.
		static bool SamePage(string url, string current)
		{
			int hash = url.IndexOf('#');
			return hash >= 0 && url.Substring(0, hash) == current.Split('#')[0];
		}

		void Submit(HTMLElementClass form, HTMLElementClass submitter)
		{
			StringBuilder query = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in form.FormData(submitter))
			{
				if (query.Length > 0)
					query.Append('&');
				query.Append(Encode(pair.Key)).Append('=').Append(Encode(pair.Value));
			}
			string action = form.doc.Resolve(form.Attribute("action") ?? "");
			HistoryEntry entry = new HistoryEntry();
			if ((form.Attribute("method") ?? "get").ToLowerInvariant() == "post")
			{
				entry.url = action;
				entry.postData = Encoding.ASCII.GetBytes(query.ToString());
				entry.headers = "Content-Type: application/x-www-form-urlencoded\r\n";
			}
			else
				entry.url = action.Split('#')[0].Split('?')[0] + "?" + query;
			Open(form.doc, entry, form.Attribute("target"));
		}

		static string Encode(string s)
		{
			return Uri.EscapeDataString(s).Replace("%20", "+");
		}

		// Navigates as a link or form of doc with the given target asks: a new window (after
		// NewWindow2, which may cancel it) opens in place; a frame's page goes to its own frame or
		// to the named one; the rest to the whole page.
		void Open(HTMLDocumentClass doc, HistoryEntry entry, string target)
		{
			target = target ?? "";
			if (target == "_blank")
			{
				DWebBrowserEvents2_NewWindow2Event args = new DWebBrowserEvents2_NewWindow2Event();
				if (NewWindow2 != null)
					NewWindow2(this, args);
				if (args.cancel)
					return;
				target = "_top";
			}
			HTMLWindowClass window = null;
			if (target == "" || target == "_self")
				window = doc.parentDocument != null ? doc.Window : null;
			else if (target != "_top" && target != "_parent")
				window = FindFrame(document, target);
			if (window != null)
				NavigateFrame(window, entry);
			else
				NavigateTop(entry, -1);
		}

		static HTMLWindowClass FindFrame(HTMLDocumentClass doc, string name)
		{
			foreach (HTMLWindowClass w in doc.frameWindows)
			{
				if (w.doc.frameElement.Attribute("name") == name)
					return w;
				HTMLWindowClass inner = FindFrame(w.doc, name);
				if (inner != null)
					return inner;
			}
			return null;
		}

		// The view: a read-only text box that shows no menu of its own.
		class PageView : TextBox
		{
			protected override void WndProc(ref Message m)
			{
				if (m.Msg == 0x007B)	// WM_CONTEXTMENU
					return;
				base.WndProc(ref m);
			}
		}
	}

	// The control's COM side, as far as GalroNex uses it: the connection point of DWebBrowserEvents.
	class BrowserConnectionPointContainer : UCOMIConnectionPointContainer
	{
		internal BrowserConnectionPoint point;

		public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum)
		{
			throw new NotImplementedException();
		}

		public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP)
		{
			if (riid != typeof(DWebBrowserEvents).GUID)
				throw new COMException("No such connection point", unchecked((int)0x80040200));
			ppCP = point;
		}
	}

	class BrowserConnectionPoint : UCOMIConnectionPoint
	{
		UCOMIConnectionPointContainer container;
		Dictionary<int, object> sinks = new Dictionary<int, object>();
		int nextCookie = 1;

		internal BrowserConnectionPoint(UCOMIConnectionPointContainer container)
		{
			this.container = container;
		}

		internal List<object> Sinks { get { return new List<object>(sinks.Values); } }

		public void GetConnectionInterface(out Guid pIID)
		{
			pIID = typeof(DWebBrowserEvents).GUID;
		}

		public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC)
		{
			ppCPC = container;
		}

		public void Advise(object pUnkSink, out int pdwCookie)
		{
			pdwCookie = nextCookie++;
			sinks[pdwCookie] = pUnkSink;
		}

		public void Unadvise(int dwCookie)
		{
			sinks.Remove(dwCookie);
		}

		public void EnumConnections(out UCOMIEnumConnections ppEnum)
		{
			throw new NotImplementedException();
		}
	}
}
