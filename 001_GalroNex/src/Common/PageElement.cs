using System;
using System.Collections;
using mshtml;

namespace GalroNex.Common
{
	/// <summary>
	/// One step of the path that finds an element: a tag name and the element's 1-based number
	/// among the children of its parent that have that tag.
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
		public int Count { get { throw new NotImplementedException(); } }
		public Step this[int index] { get { throw new NotImplementedException(); } }
		public void Add(Step step) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Elements of a model, a group or a multiple. An element knows the array holding it as parent.
	/// </summary>
	public class ElementArray : IEnumerable
	{
		public int Count { get { throw new NotImplementedException(); } }
		public PageElement this[int index] { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public void Add(PageElement element) { throw new NotImplementedException(); }
		public void Remove(PageElement element) { throw new NotImplementedException(); }
		public int IndexOf(PageElement element) { throw new NotImplementedException(); }
		public void Clear() { throw new NotImplementedException(); }
		public IEnumerator GetEnumerator() { throw new NotImplementedException(); }
	}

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
		public PageElement anchorElement { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public bool hasLink { get { throw new NotImplementedException(); } }

		public PageElement() { }
		public PageElement(IHTMLSelectionObject selection) { throw new NotImplementedException(); }
		public PageElement(IHTMLTxtRange range) { throw new NotImplementedException(); }

		public static PageElement Create(IHTMLSelectionObject selection) { throw new NotImplementedException(); }
		public static PageElement Create(IHTMLElement element) { throw new NotImplementedException(); }
		public static ElementArray CreateImageAnchor(IHTMLSelectionObject selection, out bool cannotBeUsedAsAnchor) { throw new NotImplementedException(); }
		public static PageElement CreateTextAnchor(IHTMLSelectionObject selection) { throw new NotImplementedException(); }
		public static bool IsValidInteger(string value) { throw new NotImplementedException(); }

		public void Select() { throw new NotImplementedException(); }
		public bool IsElementInside(PageElement other) { throw new NotImplementedException(); }
		public virtual bool GetLink() { throw new NotImplementedException(); }
		public void CalculateAllMultiple() { throw new NotImplementedException(); }
		public bool AddAnchor(PageElement anchor) { throw new NotImplementedException(); }
	}

	public class PageTextElement : PageElement
	{
		public PageTextElement(string text) { throw new NotImplementedException(); }
		public PageTextElement(IHTMLSelectionObject selection) { throw new NotImplementedException(); }
	}

	public class PageImageElement : PageElement
	{
		public string imageSrc;
		public PageImageElement(string imageSrc) { throw new NotImplementedException(); }
	}

	public class PageLinkElement : PageElement
	{
		public PageLinkElement() { throw new NotImplementedException(); }
		public PageLinkElement(PageElement element) { throw new NotImplementedException(); }
	}
}
