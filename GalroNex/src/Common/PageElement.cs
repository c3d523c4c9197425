using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using mshtml;

namespace GalroNex.Common
{
	/// <summary>
	/// One step of the path that finds an element: a tag name and the element's 1-based number
	/// among the children of its parent that have that tag. A step with an empty tag goes up
	/// -oneUpSeqno levels (relative steps from an anchor).
	/// </summary>
	public class Step
	{
		public string tag;
		public int oneUpSeqno;

		public Step(string tag, int oneUpSeqno)
		{
			this.tag = tag;
			this.oneUpSeqno = oneUpSeqno;
		}
	}

	public class StepArray
	{
		private List<Step> list = new List<Step>();

		public int Count { get { return list.Count; } }
		public Step this[int index] { get { return list[index]; } }
		public void Add(Step step) { list.Add(step); }
		internal void Insert(int index, Step step) { list.Insert(index, step); }
	}

	/// <summary>
	/// Elements of a model, a group or a multiple. An element knows the array holding it as parent.
	/// </summary>
	public class ElementArray : IEnumerable
	{
		private ArrayList list = new ArrayList();

		public int Count { get { return list.Count; } }
		public PageElement this[int index]
		{
			get { return (PageElement)list[index]; }
			set { list[index] = value; value.parent = this; }
		}
		public void Add(PageElement element) { list.Add(element); element.parent = this; }
		public void Remove(PageElement element) { list.Remove(element); }
		public int IndexOf(PageElement element) { return list.IndexOf(element); }
		public void Clear() { list.Clear(); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	/// <summary>
	/// An element of the page found by its steps: the path from the page's BODY, or from its
	/// anchor when it has one. text is its value: the visible text (a link's href, an image's src),
	/// cut between the parse delimiters when isParse is set.
	/// </summary>
	public class PageElement
	{
		public IHTMLElement element;
		public IHTMLTxtRange range;
		public StepArray steps = new StepArray();
		public string name;
		public string text;
		public bool isGroup;
		public bool isMultiple;
		public bool isParse;
		public bool isParseStart;
		public bool isParseEnd;
		public PageElement[] parseDelimiters = new PageElement[2];
		public ElementArray groupElements = new ElementArray();
		public ElementArray multipleElements = new ElementArray();
		public PageElement prototype;
		public ElementArray parent;
		private PageElement anchor;

		/// <summary>
		/// Set to an anchor whose relative steps are already in steps (see AddAnchor). Setting null
		/// puts the absolute steps of the realized element back.
		/// </summary>
		public PageElement anchorElement
		{
			get { return anchor; }
			set
			{
				anchor = value;
				if (value == null && element != null)
					steps = PathSteps(null, element);
			}
		}

		/// <summary>
		/// The element is or lies inside an A with an href.
		/// </summary>
		public bool hasLink { get { return element != null && EnclosingLink(element) != null; } }

		public PageElement() { }

		/// <summary>
		/// The element holding the selected text.
		/// </summary>
		public PageElement(IHTMLSelectionObject selection)
			: this((IHTMLTxtRange)selection.createRange())
		{
		}

		/// <summary>
		/// The element holding the range (the deepest element containing it), with absolute steps.
		/// </summary>
		public PageElement(IHTMLTxtRange range)
		{
			SetElement(range.parentElement());
			name = text;
		}

		/// <summary>
		/// Null when the selection has no text.
		/// </summary>
		public static PageElement Create(IHTMLSelectionObject selection)
		{
			if (selection.type == "None" || ((IHTMLTxtRange)selection.createRange()).text.Trim().Length == 0)
				return null;
			return new PageElement(selection);
		}

		/// <summary>
		/// Throws when the element has no text.
		/// </summary>
		public static PageElement Create(IHTMLElement element)
		{
			if (VisibleText(element).Length == 0)
				throw new ArgumentException("The element has no text.");
			PageElement pe = new PageElement();
			pe.SetElement(element);
			pe.name = pe.text;
			return pe;
		}

		/// <summary>
		/// The IMG elements in the selection. An image whose src is not unique on the page can't
		/// find its way back, so it is left out and cannotBeUsedAsAnchor is set.
		/// </summary>
		public static ElementArray CreateImageAnchor(IHTMLSelectionObject selection, out bool cannotBeUsedAsAnchor)
		{
			cannotBeUsedAsAnchor = false;
			ElementArray images = new ElementArray();
			IHTMLTxtRange range = (IHTMLTxtRange)selection.createRange();
			IHTMLElement container = range.parentElement();
			IHTMLDocument2 doc = (IHTMLDocument2)container.document;
			foreach (IHTMLElement img in doc.all)
			{
				if (img.tagName != "IMG" || !container.contains(img))
					continue;
				IHTMLTxtRange r = range.duplicate();
				r.moveToElementText(img);
				if (!range.inRange(r))
					continue;
				string src = ImageSrc(img);
				int count = 0;
				foreach (IHTMLElement other in doc.all)
					if (other.tagName == "IMG" && ImageSrc(other) == src)
						count++;
				if (count > 1)
				{
					cannotBeUsedAsAnchor = true;
					continue;
				}
				PageImageElement pie = new PageImageElement(src);
				pie.element = img;
				pie.range = r;
				pie.steps = PathSteps(null, img);
				images.Add(pie);
			}
			return images;
		}

		public static PageElement CreateTextAnchor(IHTMLSelectionObject selection)
		{
			return new PageTextElement(selection);
		}

		/// <summary>
		/// A value for a numeric filter: an optional sign and digits. Empty is valid (operations
		/// that take no value leave it empty).
		/// </summary>
		public static bool IsValidInteger(string value)
		{
			int n;
			return value.Length == 0 || int.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n);
		}

		public void Select()
		{
			if (range != null)
				range.select();
		}

		public bool IsElementInside(PageElement other)
		{
			return element != null && other.element != null && element.contains(other.element);
		}

		public virtual bool GetLink()
		{
			return false;
		}

		/// <summary>
		/// Finds every instance of a multiple: the step where the paths of this element and of its
		/// second instance (prototype) differ is counted on from this element's number by the
		/// difference, while an element exists there. A group's instances carry copies of its
		/// fields, found at the same place inside each instance.
		/// </summary>
		public void CalculateAllMultiple()
		{
			multipleElements.Clear();
			if (element == null || prototype == null || prototype.element == null)
				return;
			StepArray first = PathSteps(null, element);
			StepArray second = PathSteps(null, prototype.element);
			int k = 0;
			while (k < first.Count && k < second.Count && first[k].tag == second[k].tag && first[k].oneUpSeqno == second[k].oneUpSeqno)
				k++;
			if (k == first.Count || k == second.Count || first[k].tag != second[k].tag)
				return;
			int delta = second[k].oneUpSeqno - first[k].oneUpSeqno;
			IHTMLElement body = ((IHTMLDocument2)element.document).body;
			for (int seqno = first[k].oneUpSeqno; ; seqno += delta)
			{
				StepArray path = Renumber(first, k, seqno);
				IHTMLElement found = Follow(body, path);
				if (found == null)
					break;
				PageElement instance = CopyAt(this, found, path);
				instance.isGroup = isGroup;
				foreach (PageElement field in groupElements)
				{
					if (field.element == null)
					{
						instance.groupElements.Add(CopyAt(field, null, field.steps));
						continue;
					}
					StepArray fieldPath = Renumber(PathSteps(null, field.element), k, seqno);
					instance.groupElements.Add(CopyAt(field, Follow(body, fieldPath), fieldPath));
				}
				instance.Calculate();
				multipleElements.Add(instance);
			}
		}

		/// <summary>
		/// Re-bases the steps on the anchor: up from the anchor to the nearest element holding
		/// both, then down to this element. False when the anchor, found again as Realize finds
		/// it, does not lead to this element.
		/// </summary>
		public bool AddAnchor(PageElement anchor)
		{
			if (element == null)
				return false;
			anchor.Locate((IHTMLDocument2)element.document);
			if (anchor.element == null)
				return false;
			IHTMLElement common = anchor.element;
			int up = 0;
			while (common != null && !common.contains(element))
			{
				common = common.parentElement;
				up++;
			}
			if (common == null)
				return false;
			StepArray relative = PathSteps(common, element);
			if (up > 0)
				relative.Insert(0, new Step("", -up));
			if (Follow(anchor.element, relative) != element)
				return false;
			steps = relative;
			this.anchor = anchor;
			return true;
		}

		// Finds the element in the document: from the anchor (found first) or from BODY.
		internal virtual void Locate(IHTMLDocument2 doc)
		{
			IHTMLElement start = doc.body;
			if (anchor != null)
			{
				anchor.Locate(doc);
				start = anchor.element;
			}
			element = start == null ? null : Follow(start, steps);
			range = element == null ? null : ElementRange(element);
		}

		// Finds the element, its parse delimiters, its group's fields, its second instance and,
		// when they are shown, all its instances again.
		internal void Realize(IHTMLDocument2 doc)
		{
			Locate(doc);
			foreach (PageElement delimiter in parseDelimiters)
				if (delimiter != null)
					delimiter.Locate(doc);
			foreach (PageElement field in groupElements)
				field.Realize(doc);
			if (prototype != null)
				prototype.Locate(doc);
			if (multipleElements.Count > 0)
				CalculateAllMultiple();
		}

		// Computes text for the element, its delimiters, its fields and its instances.
		internal virtual void Calculate()
		{
			foreach (PageElement delimiter in parseDelimiters)
				if (delimiter != null)
					delimiter.Calculate();
			text = element == null ? "" : Value();
			if (isParse)
				text = Parse(text);
			foreach (PageElement field in groupElements)
				field.Calculate();
			foreach (PageElement instance in multipleElements)
				instance.Calculate();
		}

		internal virtual string Value()
		{
			return VisibleText(element);
		}

		// The text between the start and the end delimiter; a delimiter not found is left out.
		private string Parse(string value)
		{
			int from = 0;
			int to = value.Length;
			PageElement start = parseDelimiters[0];
			PageElement end = parseDelimiters[1];
			if (start != null && !string.IsNullOrEmpty(start.text))
			{
				int i = value.IndexOf(start.text, StringComparison.Ordinal);
				if (i >= 0)
					from = i + start.text.Length;
			}
			if (end != null && !string.IsNullOrEmpty(end.text))
			{
				int i = value.IndexOf(end.text, from, StringComparison.Ordinal);
				if (i >= 0)
					to = i;
			}
			return value.Substring(from, to - from).Trim();
		}

		internal void SetElement(IHTMLElement element)
		{
			this.element = element;
			range = ElementRange(element);
			steps = PathSteps(null, element);
			text = Value();
		}

		// A copy of an element (link or plain, name and parse) found at another place.
		private static PageElement CopyAt(PageElement source, IHTMLElement found, StepArray path)
		{
			PageElement copy = source.GetLink() ? new PageLinkElement() : new PageElement();
			copy.element = found;
			copy.range = found == null ? null : ElementRange(found);
			copy.steps = path;
			copy.name = source.name;
			copy.isParse = source.isParse;
			copy.parseDelimiters = (PageElement[])source.parseDelimiters.Clone();
			return copy;
		}

		private static StepArray Renumber(StepArray path, int index, int seqno)
		{
			StepArray result = new StepArray();
			for (int i = 0; i < path.Count; i++)
				result.Add(i == index ? new Step(path[i].tag, seqno) : path[i]);
			return result;
		}

		internal static string VisibleText(IHTMLElement element)
		{
			return (element.innerText ?? "").Trim();
		}

		internal static IHTMLTxtRange ElementRange(IHTMLElement element)
		{
			IHTMLTxtRange r = (IHTMLTxtRange)((IHTMLDocument2)element.document).selection.createRange();
			r.moveToElementText(element);
			return r;
		}

		internal static string ImageSrc(IHTMLElement img)
		{
			return (string)img.getAttribute("src") ?? "";
		}

		internal static IHTMLElement EnclosingLink(IHTMLElement element)
		{
			for (IHTMLElement e = element; e != null; e = e.parentElement)
				if (e.tagName == "A" && !string.IsNullOrEmpty((string)e.getAttribute("href")))
					return e;
			return null;
		}

		// The steps from root (null: the page's BODY) down to the element.
		internal static StepArray PathSteps(IHTMLElement root, IHTMLElement element)
		{
			StepArray path = new StepArray();
			for (IHTMLElement e = element; e != root && e.parentElement != null && (root != null || e.tagName != "BODY"); e = e.parentElement)
			{
				int seqno = 0;
				foreach (IHTMLElement child in (IHTMLElementCollection)e.parentElement.children)
				{
					if (child.tagName == e.tagName)
						seqno++;
					if (child == e)
						break;
				}
				path.Insert(0, new Step(e.tagName, seqno));
			}
			return path;
		}

		// Follows steps from an element: an empty tag goes up, a tag goes down to that child.
		internal static IHTMLElement Follow(IHTMLElement start, StepArray steps)
		{
			IHTMLElement e = start;
			for (int i = 0; i < steps.Count && e != null; i++)
			{
				Step step = steps[i];
				if (step.tag.Length == 0)
				{
					for (int up = 0; up < -step.oneUpSeqno && e != null; up++)
						e = e.parentElement;
					continue;
				}
				IHTMLElement next = null;
				int seqno = 0;
				foreach (IHTMLElement child in (IHTMLElementCollection)e.children)
					if (child.tagName == step.tag && ++seqno == step.oneUpSeqno)
					{
						next = child;
						break;
					}
				e = next;
			}
			return e;
		}
	}

	/// <summary>
	/// A text on the page (an anchor or a parse delimiter), found again by searching for it.
	/// </summary>
	public class PageTextElement : PageElement
	{
		public PageTextElement(string text)
		{
			this.text = text;
		}

		public PageTextElement(IHTMLSelectionObject selection)
		{
			range = (IHTMLTxtRange)selection.createRange();
			text = range.text.Trim();
			name = text;
			element = range.parentElement();
			steps = PathSteps(null, element);
		}

		internal override void Locate(IHTMLDocument2 doc)
		{
			IHTMLTxtRange r = ElementRange(doc.body);
			if (r.findText(text))
			{
				range = r;
				element = r.parentElement();
			}
			else
			{
				range = null;
				element = null;
			}
		}

		internal override void Calculate()
		{
		}
	}

	/// <summary>
	/// An image anchor, found again by its src.
	/// </summary>
	public class PageImageElement : PageElement
	{
		public string imageSrc;

		public PageImageElement(string imageSrc)
		{
			this.imageSrc = imageSrc;
			text = imageSrc;
		}

		internal override void Locate(IHTMLDocument2 doc)
		{
			element = null;
			range = null;
			foreach (IHTMLElement img in doc.all)
				if (img.tagName == "IMG" && ImageSrc(img) == imageSrc)
				{
					element = img;
					range = ElementRange(img);
					break;
				}
		}

		internal override void Calculate()
		{
		}
	}

	/// <summary>
	/// A field whose value is its link: the href of the element or of the A holding it.
	/// </summary>
	public class PageLinkElement : PageElement
	{
		public PageLinkElement()
		{
		}

		public PageLinkElement(PageElement element)
		{
			this.element = element.element;
			range = element.range;
			steps = element.steps;
			name = element.name;
			anchorElement = element.anchorElement;
			text = this.element == null ? "" : Value();
		}

		public override bool GetLink()
		{
			return true;
		}

		// href comes back absolute from the DOM; a relative one is made absolute against the page.
		internal override string Value()
		{
			IHTMLElement a = EnclosingLink(element);
			if (a == null)
				return "";
			string href = (string)a.getAttribute("href");
			Uri page, absolute;
			if (Uri.TryCreate(((IHTMLDocument2)element.document).url, UriKind.Absolute, out page) && Uri.TryCreate(page, href, out absolute))
				return absolute.AbsoluteUri;
			return href;
		}
	}
}
