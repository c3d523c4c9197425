// Stand-in for Internet Explorer's HTML DOM (mshtml): the document, its elements, the selection,
// text ranges, the window and the frames, on HtmlAgilityPack. The page renders to one flat string,
// the page text, the way IE's innerText shows it; every element knows the part [start, end) of that
// string it shows, and ranges and the selection are spans of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using HtmlAgilityPack;

namespace mshtml
{
	// What a document needs from the control that shows it.
	internal interface IDocumentSite
	{
		// A range was selected or the selection emptied by code.
		void SelectionChanged(HTMLDocumentClass doc);
		// The page text was rendered again (a form value changed).
		void TextChanged(HTMLDocumentClass doc);
		// IHTMLElement.click() on an element of the document.
		void ElementClicked(HTMLElementClass element);
	}

	public class HTMLDocumentClass : IHTMLDocument2
	{
		StringBuilder written = new StringBuilder();
		bool open;
		HtmlDocument html;
		Dictionary<HtmlNode, HTMLElementClass> wrappers = new Dictionary<HtmlNode, HTMLElementClass>();
		// Every element in document order.
		internal List<HTMLElementClass> elements = new List<HTMLElementClass>();
		internal string text = "";
		internal int selStart, selEnd;
		string documentUrl = "about:blank";
		HTMLElementClass bodyElement;
		HTMLWindowClass window;
		HTMLSelectionObjectClass selectionObject;
		object mouseDownHandler;
		// On a frameset page, one window per FRAME, holding that frame's page.
		internal List<HTMLWindowClass> frameWindows = new List<HTMLWindowClass>();
		// For a frame's page: the frameset page and the FRAME element it is shown in.
		internal HTMLDocumentClass parentDocument;
		internal HTMLElementClass frameElement;
		internal IDocumentSite site;

		public HTMLDocumentClass()
		{
			window = new HTMLWindowClass(this);
			selectionObject = new HTMLSelectionObjectClass(this);
			Parse("");
		}

		public IHTMLElement body { get { return bodyElement; } }
		public IHTMLSelectionObject selection { get { return selectionObject; } }
		public IHTMLFramesCollection2 frames { get { return new HTMLFramesCollectionClass(this); } }
		public IHTMLWindow2 parentWindow { get { return window; } }
		public IHTMLElementCollection all { get { return new HTMLElementCollectionClass(elements.ConvertAll(e => (IHTMLElement)e)); } }
		public string url { get { return documentUrl; } set { documentUrl = value; } }
		public object onmousedown { get { return mouseDownHandler; } set { mouseDownHandler = value; } }

		public void write(params object[] psarray)
		{
			if (!open)
			{
				written.Length = 0;
				open = true;
			}
			foreach (object o in psarray)
				written.Append(Convert.ToString(o));
		}

		public void close()
		{
			open = false;
			Parse(written.ToString());
		}

		internal HTMLWindowClass Window { get { return window; } }

		// The page's top document: the frameset page for a frame's page, else this one.
		internal HTMLDocumentClass Top { get { return parentDocument == null ? this : parentDocument.Top; } }

		void Parse(string source)
		{
			html = new HtmlDocument();
			html.OptionFixNestedTags = true;
			html.LoadHtml(source);
			Normalize();
			wrappers.Clear();
			elements.Clear();
			frameWindows.Clear();
			bodyElement = null;
			foreach (HtmlNode n in html.DocumentNode.Descendants())
				if (n.NodeType == HtmlNodeType.Element)
					elements.Add(Wrap(n));
			foreach (HtmlNode n in html.DocumentNode.Element("html").ChildNodes)
				if (n.Name == "body" || n.Name == "frameset")
				{
					bodyElement = Wrap(n);
					break;
				}
			Render();
		}

		// As IE does, every page has HTML and BODY (or FRAMESET) elements.
		void Normalize()
		{
			HtmlNode root = html.DocumentNode;
			HtmlNode htmlNode = root.Element("html");
			if (htmlNode == null)
			{
				htmlNode = html.CreateElement("html");
				foreach (HtmlNode n in new List<HtmlNode>(root.ChildNodes))
					if (n.NodeType != HtmlNodeType.Comment)
					{
						n.Remove();
						htmlNode.AppendChild(n);
					}
				root.AppendChild(htmlNode);
			}
			if (htmlNode.Element("body") == null && htmlNode.Element("frameset") == null)
			{
				HtmlNode bodyNode = html.CreateElement("body");
				HtmlNode head = htmlNode.Element("head");
				foreach (HtmlNode n in new List<HtmlNode>(htmlNode.ChildNodes))
					if (n != head)
					{
						n.Remove();
						bodyNode.AppendChild(n);
					}
				htmlNode.AppendChild(bodyNode);
			}
		}

		internal HTMLElementClass Wrap(HtmlNode node)
		{
			HTMLElementClass e;
			if (!wrappers.TryGetValue(node, out e))
			{
				e = new HTMLElementClass(this, node);
				wrappers[node] = e;
			}
			return e;
		}

		// Renders the page text again and clears the selection (its offsets no longer hold).
		internal void Render()
		{
			text = new PageRenderer(this).Render(html.DocumentNode);
			selStart = selEnd = 0;
		}

		internal void Rerender()
		{
			Render();
			if (site != null)
				site.TextChanged(this);
		}

		// The selection made by code: shown in the control, if any.
		internal void SetSelection(int start, int end)
		{
			selStart = start;
			selEnd = end;
			if (site != null)
				site.SelectionChanged(this);
		}

		// The deepest element showing the character at offset; BODY when none does.
		internal HTMLElementClass ElementAt(int offset)
		{
			HTMLElementClass found = bodyElement;
			foreach (HTMLElementClass e in elements)
				if (e.start <= offset && offset < e.end)
					found = e;
			return found;
		}

		// The deepest element whose span holds [start, end).
		internal HTMLElementClass ElementHolding(int start, int end)
		{
			HTMLElementClass found = bodyElement;
			foreach (HTMLElementClass e in elements)
				if (e.end > e.start && e.start <= start && end <= e.end)
					found = e;
			return found;
		}

		// A URL from the page, made absolute against the document's url.
		internal string Resolve(string relative)
		{
			Uri baseUri, result;
			if (relative == null)
				relative = "";
			if (Uri.TryCreate(documentUrl, UriKind.Absolute, out baseUri) && Uri.TryCreate(baseUri, relative, out result))
				return result.AbsoluteUri;
			return relative;
		}
	}

	// Turns the node tree into the page text and sets every element's span.
	class PageRenderer
	{
		internal static readonly HashSet<string> blocks = new HashSet<string>(new string[] {
			"html", "body", "p", "div", "table", "tr", "li", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol",
			"form", "hr", "blockquote", "pre", "dl", "dt", "dd", "address", "center", "thead", "tbody", "tfoot",
			"caption", "fieldset", "legend", "section", "article", "header", "footer", "nav", "main", "aside",
			"frameset", "frame", "dir", "menu", "figure", "figcaption" });
		static readonly HashSet<string> hidden = new HashSet<string>(new string[] {
			"head", "script", "style", "title", "meta", "link", "base", "noscript", "noframes", "iframe",
			"template", "option", "optgroup", "frameset", "area", "map", "object", "applet", "param" });

		HTMLDocumentClass doc;
		StringBuilder sb = new StringBuilder();
		// Separators waiting for the next shown character: line breaks, else a tab, else a space.
		int breaks;
		bool tab, space;
		int pre;
		// Elements entered that have shown nothing yet: they start at the next shown character.
		List<HTMLElementClass> pending = new List<HTMLElementClass>();

		internal PageRenderer(HTMLDocumentClass doc)
		{
			this.doc = doc;
		}

		internal string Render(HtmlNode root)
		{
			Children(root);
			return sb.ToString();
		}

		void Children(HtmlNode node)
		{
			foreach (HtmlNode n in node.ChildNodes)
			{
				if (n.NodeType == HtmlNodeType.Text)
					Text(HtmlEntity.DeEntitize(((HtmlTextNode)n).Text));
				else if (n.NodeType == HtmlNodeType.Element)
					Element(doc.Wrap(n));
			}
		}

		void Element(HTMLElementClass e)
		{
			string tag = e.node.Name;
			pending.Add(e);
			if (!hidden.Contains(tag) && !(tag == "input" && e.InputType == "hidden"))
			{
				bool block = blocks.Contains(tag);
				if (block)
					Break(1);
				if ((tag == "td" || tag == "th") && breaks == 0)
				{
					tab = true;
					space = false;
				}
				if (tag == "br")
				{
					breaks++;
					tab = space = false;
				}
				string shown = e.Shown();
				if (shown != null)
					Emit(shown);
				else
				{
					if (tag == "pre")
						pre++;
					Children(e.node);
					if (tag == "pre")
						pre--;
				}
				if (block)
					Break(1);
			}
			e.end = sb.Length;
			if (pending.Remove(e))
				e.start = e.end;
		}

		void Break(int n)
		{
			breaks = Math.Max(breaks, n);
			tab = space = false;
		}

		void Text(string s)
		{
			foreach (char c in s)
			{
				if (pre > 0)
				{
					if (c == '\n')
						Emit("\r\n");
					else if (c != '\r')
						Emit(c == '\u00a0' ? " " : c.ToString());
				}
				else if (c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f')
				{
					if (breaks == 0 && !tab)
						space = true;
				}
				else
					Emit(c == '\u00a0' ? " " : c.ToString());
			}
		}

		void Emit(string s)
		{
			if (sb.Length > 0)
			{
				if (breaks > 0)
					for (int i = 0; i < breaks; i++)
						sb.Append("\r\n");
				else if (tab)
					sb.Append('\t');
				else if (space)
					sb.Append(' ');
			}
			breaks = 0;
			tab = space = false;
			foreach (HTMLElementClass e in pending)
				e.start = sb.Length;
			pending.Clear();
			sb.Append(s);
		}
	}

	internal class HTMLElementClass : IHTMLElement
	{
		internal HTMLDocumentClass doc;
		internal HtmlNode node;
		internal int start, end;
		// Form controls: the current value, checked state, selected option.
		internal string value;
		internal bool isChecked;
		internal int selectedIndex;

		internal HTMLElementClass(HTMLDocumentClass doc, HtmlNode node)
		{
			this.doc = doc;
			this.node = node;
			if (node.Name == "input")
			{
				value = Attribute("value") ?? "";
				isChecked = node.Attributes["checked"] != null;
			}
			else if (node.Name == "textarea")
				value = HtmlEntity.DeEntitize(node.InnerHtml);
			else if (node.Name == "select")
			{
				List<HtmlNode> options = Options();
				for (int i = 0; i < options.Count; i++)
					if (options[i].Attributes["selected"] != null)
					{
						selectedIndex = i;
						break;
					}
			}
		}

		public string tagName { get { return node.Name.ToUpperInvariant(); } }
		public object document { get { return doc; } }

		public IHTMLElement parentElement
		{
			get
			{
				HtmlNode p = node.ParentNode;
				return p != null && p.NodeType == HtmlNodeType.Element ? doc.Wrap(p) : null;
			}
		}

		public object children
		{
			get
			{
				List<IHTMLElement> list = new List<IHTMLElement>();
				foreach (HtmlNode n in node.ChildNodes)
					if (n.NodeType == HtmlNodeType.Element)
						list.Add(doc.Wrap(n));
				return new HTMLElementCollectionClass(list);
			}
		}

		public string innerText { get { return doc.text.Substring(start, end - start); } }
		public string outerHTML { get { return node.OuterHtml; } }

		public object getAttribute(string strAttributeName, int lFlags = 0)
		{
			string name = strAttributeName.ToLowerInvariant();
			if (name == "classname")
				name = "class";
			if (name == "value" && value != null)
				return value;
			if (name == "value" && node.Name == "select")
				return SelectValue();
			// An input's checked state, as IE gives it: true or false.
			if (name == "checked" && node.Name == "input")
				return isChecked;
			string v = Attribute(name);
			// As IE does, href, src and action come back absolute unless flag 2 asks for the text as written.
			if (v != null && (lFlags & 2) == 0 && (name == "href" || name == "src" || name == "action"))
				v = doc.Resolve(v);
			return v;
		}

		public void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1)
		{
			string name = strAttributeName.ToLowerInvariant();
			string v = Convert.ToString(AttributeValue);
			if (name == "value" && value != null)
			{
				value = v;
				if (node.Name == "input")
					node.SetAttributeValue("value", v);
				doc.Rerender();
			}
			else if (name == "checked" && node.Name == "input")
			{
				isChecked = Convert.ToBoolean(AttributeValue);
				doc.Rerender();
			}
			else if (name == "value" && node.Name == "select")
			{
				List<HtmlNode> options = Options();
				for (int i = 0; i < options.Count; i++)
					if (OptionValue(options[i]) == v)
						selectedIndex = i;
				doc.Rerender();
			}
			else
				node.SetAttributeValue(name, v);
		}

		public bool contains(IHTMLElement pChild)
		{
			HTMLElementClass child = pChild as HTMLElementClass;
			for (HtmlNode n = child == null ? null : child.node; n != null; n = n.ParentNode)
				if (n == node)
					return true;
			return false;
		}

		public void click()
		{
			if (node.Name == "input" && (InputType == "checkbox" || InputType == "radio"))
			{
				if (InputType == "radio")
				{
					HTMLElementClass form = Form;
					foreach (HTMLElementClass e in doc.elements)
						if (e.InputType == "radio" && e.Form == form && e.Attribute("name") == Attribute("name"))
							e.isChecked = false;
					isChecked = true;
				}
				else
					isChecked = !isChecked;
				doc.Rerender();
			}
			if (doc.site != null)
				doc.site.ElementClicked(this);
		}

		// The attribute's text (entities decoded), or null when missing.
		internal string Attribute(string name)
		{
			HtmlAttribute a = node.Attributes[name];
			return a == null ? null : HtmlEntity.DeEntitize(a.Value);
		}

		internal string InputType
		{
			get { return node.Name != "input" ? null : (Attribute("type") ?? "text").ToLowerInvariant(); }
		}

		internal List<HtmlNode> Options()
		{
			List<HtmlNode> options = new List<HtmlNode>();
			foreach (HtmlNode n in node.Descendants("option"))
				options.Add(n);
			return options;
		}

		internal string SelectValue()
		{
			List<HtmlNode> options = Options();
			if (selectedIndex >= options.Count)
				return "";
			return OptionValue(options[selectedIndex]);
		}

		static string OptionValue(HtmlNode option)
		{
			HtmlAttribute a = option.Attributes["value"];
			return a != null ? HtmlEntity.DeEntitize(a.Value) : OptionText(option);
		}

		internal static string OptionText(HtmlNode option)
		{
			return HtmlEntity.DeEntitize(option.InnerText).Trim();
		}

		// What a replaced element (image, form control) shows in the page text; null for others.
		internal string Shown()
		{
			switch (node.Name)
			{
				case "img":
					string alt = Attribute("alt");
					return string.IsNullOrEmpty(alt) ? "[image]" : alt;
				case "textarea":
					return Field(value.Replace("\r\n", " ").Replace('\n', ' '));
				case "select":
					List<HtmlNode> options = Options();
					return "[" + (selectedIndex < options.Count ? OptionText(options[selectedIndex]) : "") + "]";
				case "input":
					switch (InputType)
					{
						case "checkbox":
							return isChecked ? "[x]" : "[ ]";
						case "radio":
							return isChecked ? "(*)" : "( )";
						case "submit":
							return "[" + (Attribute("value") ?? "Submit") + "]";
						case "reset":
							return "[" + (Attribute("value") ?? "Reset") + "]";
						case "button":
							return "[" + value + "]";
						case "image":
							string imageAlt = Attribute("alt");
							return string.IsNullOrEmpty(imageAlt) ? "[image]" : imageAlt;
						case "password":
							return Field(new string('*', value.Length));
						default:
							return Field(value);
					}
			}
			return null;
		}

		static string Field(string v)
		{
			return "[" + (v.Length == 0 ? "     " : v) + "]";
		}

		// The FORM the control belongs to: the enclosing one, else (forms that HtmlAgilityPack
		// closed early, as forms may overlap tables) the last FORM before it.
		internal HTMLElementClass Form
		{
			get
			{
				for (HtmlNode n = node.ParentNode; n != null; n = n.ParentNode)
					if (n.Name == "form")
						return doc.Wrap(n);
				HTMLElementClass form = null;
				foreach (HTMLElementClass e in doc.elements)
				{
					if (e == this)
						break;
					if (e.node.Name == "form")
						form = e;
				}
				return form;
			}
		}

		// The name=value pairs the form sends when submitted by submitter (may be null).
		internal List<KeyValuePair<string, string>> FormData(HTMLElementClass submitter)
		{
			List<KeyValuePair<string, string>> data = new List<KeyValuePair<string, string>>();
			foreach (HTMLElementClass e in doc.elements)
			{
				string name = e.Attribute("name");
				string tag = e.node.Name;
				if (name == null || (tag != "input" && tag != "select" && tag != "textarea" && tag != "button")
					|| e.node.Attributes["disabled"] != null || e.Form != this)
					continue;
				string type = e.InputType;
				if (tag == "select")
					data.Add(new KeyValuePair<string, string>(name, e.SelectValue()));
				else if (tag == "textarea")
					data.Add(new KeyValuePair<string, string>(name, e.value));
				else if (e == submitter)
				{
					if (type == "image")
					{
						data.Add(new KeyValuePair<string, string>(name + ".x", "0"));
						data.Add(new KeyValuePair<string, string>(name + ".y", "0"));
					}
					else
						data.Add(new KeyValuePair<string, string>(name, tag == "button" ? (e.Attribute("value") ?? "") : e.value));
				}
				else if (type == "checkbox" || type == "radio")
				{
					if (e.isChecked)
						data.Add(new KeyValuePair<string, string>(name, e.Attribute("value") ?? "on"));
				}
				else if (tag == "input" && type != "submit" && type != "image" && type != "reset" && type != "button" && type != "file")
					data.Add(new KeyValuePair<string, string>(name, e.value));
			}
			return data;
		}
	}

	internal class HTMLElementCollectionClass : IHTMLElementCollection
	{
		List<IHTMLElement> list;

		internal HTMLElementCollectionClass(List<IHTMLElement> list)
		{
			this.list = list;
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	internal class HTMLSelectionObjectClass : IHTMLSelectionObject
	{
		HTMLDocumentClass doc;

		internal HTMLSelectionObjectClass(HTMLDocumentClass doc)
		{
			this.doc = doc;
		}

		public string type { get { return doc.selEnd > doc.selStart ? "Text" : "None"; } }

		public object createRange()
		{
			return new HTMLTxtRangeClass(doc, doc.selStart, doc.selEnd);
		}

		public void empty()
		{
			doc.SetSelection(0, 0);
		}

		// Unlike IE, this leaves the page's content alone: it only clears the selection.
		public void clear()
		{
			doc.SetSelection(0, 0);
		}
	}

	internal class HTMLTxtRangeClass : IHTMLTxtRange
	{
		internal HTMLDocumentClass doc;
		internal int start, end;

		internal HTMLTxtRangeClass(HTMLDocumentClass doc, int start, int end)
		{
			this.doc = doc;
			this.start = start;
			this.end = end;
		}

		public string text { get { return doc.text.Substring(start, end - start); } }

		public IHTMLElement parentElement()
		{
			return doc.ElementHolding(start, end);
		}

		public void moveToElementText(IHTMLElement element)
		{
			HTMLElementClass e = (HTMLElementClass)element;
			doc = e.doc;
			start = e.start;
			end = e.end;
		}

		public void select()
		{
			doc.SetSelection(start, end);
		}

		public IHTMLTxtRange duplicate()
		{
			return new HTMLTxtRangeClass(doc, start, end);
		}

		public bool inRange(IHTMLTxtRange Range)
		{
			HTMLTxtRangeClass r = (HTMLTxtRangeClass)Range;
			return r.doc == doc && start <= r.start && r.end <= end;
		}

		// Searches the range from its start (a collapsed range: to the end of the page), case
		// blind unless Flags has 4, and moves the range onto the first match.
		public bool findText(string String, int count = 0, int Flags = 0)
		{
			int limit = end > start ? end : doc.text.Length;
			if (String.Length == 0 || limit - start < String.Length)
				return false;
			int i = doc.text.IndexOf(String, start, limit - start, (Flags & 4) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
			if (i < 0)
				return false;
			start = i;
			end = i + String.Length;
			return true;
		}
	}

	internal class HTMLWindowClass : IHTMLWindow2
	{
		internal HTMLDocumentClass doc;
		internal HTMLEventObjClass eventObject;

		internal HTMLWindowClass(HTMLDocumentClass doc)
		{
			this.doc = doc;
		}

		public IHTMLEventObj @event { get { return eventObject; } }
		public IHTMLDocument2 document { get { return doc; } }
	}

	internal class HTMLEventObjClass : IHTMLEventObj
	{
		HTMLElementClass element;

		internal HTMLEventObjClass(HTMLElementClass element)
		{
			this.element = element;
		}

		public IHTMLElement srcElement { get { return element; } }
	}

	internal class HTMLFramesCollectionClass : IHTMLFramesCollection2
	{
		HTMLDocumentClass doc;

		internal HTMLFramesCollectionClass(HTMLDocumentClass doc)
		{
			this.doc = doc;
		}

		public int length { get { return doc.frameWindows.Count; } }

		// By position, or by the FRAME's name or id.
		public object item(ref object pvarIndex)
		{
			if (pvarIndex is int)
				return doc.frameWindows[(int)pvarIndex];
			string s = Convert.ToString(pvarIndex);
			return doc.frameWindows.Find(w => w.doc.frameElement.Attribute("name") == s || w.doc.frameElement.Attribute("id") == s);
		}
	}
}
