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

		/// <summary>
		/// Finds every element again in doc (a document just loaded), then the navigation area, its
		/// links and the chosen one, and computes the values.
		/// </summary>
		public void Realize()
		{
			foreach (PageElement element in elements)
				element.Realize(doc);
			if (navigationElement != null)
			{
				navigationElement.Locate(doc);
				PageElement area = navigationElement, filter = nextElementFilter;
				SetNavigation(area);
				// A page with no link in the area (the last page) keeps the area for the next one.
				navigationElement = area;
				if (filter != null)
				{
					// The chosen link is known by its text (it moves when links are added before it
					// on later pages), an image link by its steps.
					PageElement chosen = null;
					foreach (PageElement link in nextpageElementsArray)
						if (!string.IsNullOrEmpty(filter.name) ? link.name == filter.name : SameSteps(link.steps, filter.steps))
						{
							chosen = link;
							break;
						}
					if (chosen != null)
						SetNextElementFilter(chosen);
					else
						nextpageElementsArray.Clear();
				}
			}
			Calculate();
		}

		/// <summary>
		/// Computes the values. The shown instances of a multiple are found again first: they are
		/// copies, and follow the element's fields (names, links, parse) as they are now.
		/// </summary>
		public void Calculate()
		{
			foreach (PageElement element in elements)
			{
				if (element.multipleElements.Count > 0)
					element.CalculateAllMultiple();
				element.Calculate();
			}
		}

		public void addElement(PageElement element)
		{
			elements.Add(element);
		}

		/// <summary>
		/// Puts newElement in oldElement's place (the model's elements or a group's).
		/// </summary>
		public void replaceElement(PageElement oldElement, PageElement newElement)
		{
			ElementArray array = oldElement.parent;
			array[array.IndexOf(oldElement)] = newElement;
		}

		/// <summary>
		/// Keeps the area and the links in it: the A holding the area, or the A elements with an
		/// href inside it. An area with no link in it is no navigation. Null clears the navigation.
		/// </summary>
		public void SetNavigation(PageElement area)
		{
			navigationElement = null;
			nextpageElementsArray.Clear();
			if (area == null)
			{
				nextElementFilter = null;
				return;
			}
			if (area.element == null)
				return;
			IHTMLElement enclosing = PageElement.EnclosingLink(area.element);
			if (enclosing != null)
				AddLink(enclosing);
			else
				foreach (IHTMLElement a in ((IHTMLDocument2)area.element.document).all)
					if (a.tagName == "A" && area.element.contains(a) && PageElement.EnclosingLink(a) == a)
						AddLink(a);
			if (nextpageElementsArray.Count > 0)
				navigationElement = area;
		}

		private void AddLink(IHTMLElement a)
		{
			PageElement link = new PageElement();
			link.SetElement(a);
			link.name = link.text;
			nextpageElementsArray.Add(link);
		}

		/// <summary>
		/// True while there are several links and none has been chosen.
		/// </summary>
		public bool NeedNavigationInfo()
		{
			return nextpageElementsArray.Count > 1 && nextElementFilter == null;
		}

		public void SetNextElementFilter(PageElement link)
		{
			nextElementFilter = link;
			nextpageElementsArray.Clear();
			nextpageElementsArray.Add(link);
		}

		/// <summary>
		/// The element of this variant with the name of element (from model), in the group of the
		/// same name, or among the top elements when element is not in a group.
		/// </summary>
		public PageElement FindMatchingElement(PageModel model, PageElement element)
		{
			ElementArray array = elements;
			if (element.parent != model.elements)
			{
				array = null;
				foreach (PageElement group in model.elements)
					if (group.groupElements == element.parent)
						foreach (PageElement mine in elements)
							if (mine.isGroup && mine.name == group.name)
								array = mine.groupElements;
				if (array == null)
					return null;
			}
			foreach (PageElement mine in array)
				if (mine.name == element.name)
					return mine;
			return null;
		}

		private static bool SameSteps(StepArray a, StepArray b)
		{
			if (a.Count != b.Count)
				return false;
			for (int i = 0; i < a.Count; i++)
				if (a[i].tag != b[i].tag || a[i].oneUpSeqno != b[i].oneUpSeqno)
					return false;
			return true;
		}
	}
}
