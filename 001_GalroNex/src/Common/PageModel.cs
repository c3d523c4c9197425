using System;
using mshtml;

namespace GalroNex.Common
{
	/// <summary>
	/// One variant of a script: the page's document and the elements mapped on it.
	/// </summary>
	public class PageModel
	{
		public IHTMLDocument2 doc;
		public ElementArray elements = new ElementArray();
		public PageElement navigationElement;
		public ElementArray nextpageElementsArray = new ElementArray();
		public PageElement nextElementFilter;
		public string clientName;
		public int pageNo;
		// The first page of the script, and the page shown now.
		public string url;
		public string queryUrl;
		// The recorded navigation that leads to the page, and the most next pages to follow.
		public RecordedPath recordedPath = new RecordedPath();
		public int maxPages;

		public void Realize() { throw new NotImplementedException(); }
		public void Calculate() { throw new NotImplementedException(); }
		public void addElement(PageElement element) { throw new NotImplementedException(); }
		public void replaceElement(PageElement oldElement, PageElement newElement) { throw new NotImplementedException(); }
		public void SetNavigation(PageElement area) { throw new NotImplementedException(); }
		public bool NeedNavigationInfo() { throw new NotImplementedException(); }
		public void SetNextElementFilter(PageElement link) { throw new NotImplementedException(); }
		public PageElement FindMatchingElement(PageModel model, PageElement element) { throw new NotImplementedException(); }
	}
}
