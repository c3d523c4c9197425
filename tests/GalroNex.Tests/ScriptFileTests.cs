/*
 * Builds a two-variant script against the SHOP page, writes it with XMLSerialize, and checks that
 * it reads back with the same structure and, once bound to a fresh copy of the page, finds the
 * same values. Describe flattens a model into one string that covers the url, maxPages,
 * navigation, recorded legs and every element with its steps, flags, delimiters, anchor, prototype
 * and group members, so one equality compares the whole tree. Shown computes the model and lists
 * what the fields list view shows, followed by the hrefs of the next-page links. A second test
 * writes a value file for each of two pages and combines them into one snapshot.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GalroNex.Common;
using GalroNex.Designer;
using mshtml;
using Xunit;
using static GalroNex.Tests.PageModelTests;

namespace GalroNex.Tests
{
	public class ScriptFileTests : TempSettings
	{
		// Two variants: the first with a recorded path, a multiple group with a parsed field, a
		// link, an anchored field, the next page with its chosen link and maxpages.
		static PageModel[] Script(IHTMLDocument2 doc)
		{
			PageModel m = new PageModel { doc = doc, url = "http://site.test/shop.html", maxPages = 5 };
			// The first leg is a POST with a url, a header and body bytes; the second is a form
			// submission with field names, values, the submit name and its HTML.
			m.recordedPath.AddLeg("http://site.test/login", "Content-Type: application/x-www-form-urlencoded", Encoding.ASCII.GetBytes("user=ann"));
			m.recordedPath.AddLeg(new[] { "q", "cat" }, new[] { "widgets", "2" }, "go", "<input type=\"submit\" name=\"go\">");
			// The group wraps the TR around "Widget", and isMultiple repeats it over the rows like
			// it.
			PageElement row = new PageElement(SelectAround(doc, "Widget", "TR")) { name = "Row", isGroup = true, isMultiple = true };
			row.groupElements.Add(PageElement.Create(Select(doc, "Widget")));
			PageElement price = PageElement.Create(Select(doc, "12.50"));
			price.name = "Price";
			price.isParse = true;
			// Price is parsed out from between the "Price:" element and the literal text "EUR".
			price.parseDelimiters[0] = new PageElement(Select(doc, "Price:")) { name = "*P Start", isParseStart = true };
			price.parseDelimiters[1] = new PageTextElement("EUR") { name = "*P End", isParseEnd = true };
			row.groupElements.Add(price);
			// The TR around "Gadget" serves as the second instance of the multiple.
			row.prototype = new PageElement(SelectAround(doc, "Gadget", "TR")) { name = "*Second instance of Multiple" };
			m.addElement(row);
			m.addElement(new PageLinkElement(PageElement.Create(Select(doc, "more"))));
			PageElement gizmo = PageElement.Create(Select(doc, "Gizmo"));
			Assert.True(gizmo.AddAnchor(PageElement.CreateTextAnchor(Select(doc, "Special offers"))));
			m.addElement(gizmo);
			m.SetNavigation(new PageElement(SelectAround(doc, "Next", "DIV")));
			// The third next-page candidate becomes the chosen link filter.
			m.SetNextElementFilter(m.nextpageElementsArray[2]);
			PageModel second = new PageModel { doc = doc, url = "http://site.test/shop2.html" };
			second.addElement(PageElement.Create(Select(doc, "Gadget")));
			return new[] { m, second };
		}

		// What the script file holds (anchors are read back under a fixed name).
		static string Describe(PageModel m)
		{
			// The anchor is described with named false because it comes back under a fixed name.
			return string.Join("|", new[] { m.url, m.maxPages.ToString(), Describe(m.navigationElement, true), Describe(m.nextElementFilter, true) }
				.Concat(m.recordedPath.GetLegs().Select(l => string.Join(",", l.url, l.headers, l.postData == null ? "" : Convert.ToBase64String(l.postData),
					l.inptNames == null ? "" : string.Join("+", l.inptNames.Concat(l.inptValues)), l.submitName, l.submitHtml)))
				.Concat(m.elements.Cast<PageElement>().Select(e => Describe(e, true))));
		}

		static string Describe(PageElement e, bool named)
		{
			if (e == null)
				return "-";
			return string.Join(";", (named ? e.name : ""), e.GetType().Name, e is PageTextElement ? e.text : "",
				string.Join("/", Enumerable.Range(0, e.steps.Count).Select(i => e.steps[i].tag + e.steps[i].oneUpSeqno)),
				"" + e.isGroup + e.isMultiple + e.isParse + e.isParseStart + e.isParseEnd,
				Describe(e.parseDelimiters[0], true), Describe(e.parseDelimiters[1], true), Describe(e.anchorElement, false), Describe(e.prototype, true),
				"{" + string.Join(",", e.groupElements.Cast<PageElement>().Select(f => Describe(f, true))) + "}");
		}

		static string[] Shown(PageModel m)
		{
			// The group's instances are expanded before Calculate so that the values of every row
			// exist.
			m.elements[0].CalculateAllMultiple();
			m.Calculate();
			return new FieldsListView { PageModel = m }.Items.Cast<ListViewItem>().SelectMany(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))
				.Concat(m.nextpageElementsArray.Cast<PageElement>().Select(l => (string)l.element.getAttribute("href"))).ToArray();
		}

		[Fact]
		public void ScriptReadsBackAsWrittenAndFindsTheSameValues()
		{
			PageModel[] models = Script(Load(SHOP));
			string file = Path.Combine(root, "shop.map");

			Assert.True(XMLSerialize.writeXML(models, file));
			PageModel[] read = XMLSerialize.readXML(file);

			Assert.Equal(models.Select(Describe), read.Select(Describe));
			Assert.Equal("", read[0].elements[2].steps[0].tag);
			// The model read from the file has no document; Realize binds its elements to the
			// freshly loaded page.
			read[0].doc = Load(SHOP);
			read[0].Realize();
			string[] values = Shown(read[0]);
			Assert.Equal(Shown(models[0]), values);
			// The Row columns with values for three rows, the "more" link with its href, the
			// anchored Gizmo field, then the chosen next-page href.
			Assert.Equal(new[] { "Row.Widget", "Widget", "Gadget", "Gizmo", "Row.Price", "12.50", "3.20", "7.00",
				"more", "http://site.test/item.html?id=1", "Gizmo", "Gizmo", "http://site.test/p2.html" }, values);
		}

		[Fact]
		public void ValuesOfTwoPagesCombineIntoOneSnapshot()
		{
			PageModel model = Script(Load(SHOP))[0];
			Shown(model);
			model.queryUrl = model.url;
			string data = Constants.DataDirectory;
			new XMLSerialize().writeValues(model, Path.Combine(data, "shop.000.val"));
			// The second page differs only in "Sprocket"; pageNo 1 and its own query url mark it
			// as page two.
			model.doc = Load(SHOP.Replace("Widget", "Sprocket"));
			model.Realize();
			model.pageNo = 1;
			model.queryUrl = "http://site.test/p2.html";
			new XMLSerialize().writeValues(model, Path.Combine(data, "shop.001.val"));

			// Combining folds shop.001.val into shop.000.val and deletes it, as the file listing
			// checks.
			Assert.True(XMLSerialize.CombineValuesFiles("shop"));

			Assert.Equal(new[] { "shop.000.val" }, Directory.GetFiles(data).Select(Path.GetFileName));
			XmlDocument snapshot = new XmlDocument();
			snapshot.Load(Path.Combine(data, "shop.000.val"));
			// Each page becomes its pageno followed by each element's values joined by spaces,
			// with the "more" link left out.
			Assert.Equal(new[] { "0|Widget Gadget Gizmo|12.50 3.20 7.00|Gizmo", "1|Sprocket Gadget Gizmo|12.50 3.20 7.00|Gizmo" },
				snapshot.SelectNodes("/snapshot/page").Cast<XmlNode>().Select(p => p["pageno"].InnerText + "|"
					+ string.Join("|", p.SelectNodes("elements/element").Cast<XmlNode>().Where(e => e.Attributes["name"].Value != "more")
						.Select(e => string.Join(" ", e.SelectNodes("value").Cast<XmlNode>().Select(v => v.InnerText))))));
		}
	}
}
