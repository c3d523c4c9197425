/*
 * Exercises the designer's page model against HTML strings parsed into MSHTML documents. Helpers
 * build a document, find or select text in it, and wrap models in an ElementTreeView or
 * FieldsListView. Each test selects text and then adds fields, groups, anchors or navigation from
 * that selection. Most tests then load a changed copy of the page and check that Realize or
 * Calculate finds the same content again. Private menu handlers and protected edit events are
 * reached through reflection, the way the context menu and label editing call them.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GalroNex.Common;
using GalroNex.Designer;
using mshtml;
using Xunit;

namespace GalroNex.Tests
{
	public class PageModelTests
	{
		/// <summary>
		/// Three rows with one layout, so a prototype taken from the second row lets a multiple
		/// field or group reach all three instances.
		/// </summary>
		const string ROWS = "<tr><td>Widget</td><td><i>Price:</i> 12.50 EUR</td><td><a href=\"item.html?id=1\"><b>more</b></a></td></tr>"
			+ "<tr><td>Gadget</td><td><i>Price:</i> 3.20 EUR</td><td><a href=\"item.html?id=2\"><b>more</b></a></td></tr>"
			+ "<tr><td>Gizmo</td><td><i>Price:</i> 7.00 EUR</td><td><a href=\"item.html?id=3\"><b>more</b></a></td></tr>";
		/// <summary>
		/// Two links lead to p2.html, so only the text Next tells the next-page link apart from the
		/// link to page 2.
		/// </summary>
		const string NAV = "<div id=\"nav\"><a href=\"p1.html\">1</a> <a href=\"p2.html\">2</a> <a href=\"p2.html\">Next</a></div>";
		/// <summary>
		/// The logo image appears once and the dot image twice, which gives the image anchor test
		/// one unique image beside repeated ones.
		/// </summary>
		internal const string SHOP = "<h1>Shop</h1><div><p>Special offers</p><img src=\"logo.gif\" alt=\"logo\"> <img src=\"dot.gif\" alt=\"dot\"> <img src=\"dot.gif\" alt=\"dot\">"
			+ "<table>" + ROWS + "</table></div>" + NAV;
		// The same shop with an advertisement table and a block before the offers: absolute paths change.
		const string MOVED = "<h1>Shop</h1><table><tr><td>Advert</td></tr></table><div>News</div><div><p>Special offers</p><img src=\"logo.gif\" alt=\"logo\">"
			+ "<table>" + ROWS + "</table></div>";
		// The next page: a link before the chosen one.
		const string PAGE2 = "<div id=\"nav\"><a href=\"p1.html\">Prev</a> <a href=\"p1.html\">1</a> <a href=\"p3.html\">Next</a></div>";

		/// <summary>
		/// The url is set before writing, and the link and image assertions expect relative href
		/// and src values to resolve against it; close ends the write so the document is complete.
		/// </summary>
		internal static IHTMLDocument2 Load(string html)
		{
			IHTMLDocument2 doc = new HTMLDocumentClass();
			doc.url = "http://site.test/shop.html";
			doc.write("<html><body>" + html + "</body></html>");
			doc.close();
			return doc;
		}

		internal static IHTMLTxtRange Find(IHTMLDocument2 doc, string text)
		{
			// The range is widened from the current selection to the whole body, so findText
			// searches the entire page; the assert fails the test when the text is absent.
			IHTMLTxtRange r = (IHTMLTxtRange)doc.selection.createRange();
			r.moveToElementText(doc.body);
			Assert.True(r.findText(text));
			return r;
		}

		internal static IHTMLSelectionObject Select(IHTMLDocument2 doc, string text)
		{
			// Selecting the range makes doc.selection the input that the tree commands and the
			// PageElement constructors read.
			Find(doc, text).select();
			return doc.selection;
		}

		// Selects the whole text of the element holding the text.
		internal static IHTMLSelectionObject SelectAround(IHTMLDocument2 doc, string text, string tag)
		{
			// Walks up from the text's parent until the tag matches; callers pass upper-case names
			// such as TR, DIV and H1, which is how tagName reports them.
			IHTMLElement e = Find(doc, text).parentElement();
			while (e.tagName != tag)
				e = e.parentElement;
			IHTMLTxtRange r = Find(doc, text);
			r.moveToElementText(e);
			r.select();
			return doc.selection;
		}

		/// <summary>
		/// Sets the models and currentVariant directly, so the tree shows variant 0 without the
		/// designer form.
		/// </summary>
		static ElementTreeView Tree(params PageModel[] models)
		{
			ElementTreeView tree = new ElementTreeView();
			tree.models = models;
			tree.currentVariant = 0;
			return tree;
		}

		static PageModel Model(string html)
		{
			return new PageModel { doc = Load(html) };
		}

		/// <summary>
		/// Returns every column of one list row as text: the field name first, then its values.
		/// </summary>
		static string[] Row(FieldsListView list, int index)
		{
			return list.Items[index].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
		}

		[Fact]
		public void FieldFromSelectionIsFoundAgainInAFreshCopyOfThePage()
		{
			PageModel model = Model(SHOP);
			ElementTreeView tree = Tree(model);
			Select(model.doc, "Gadget");

			// AddElement reads the document's current selection, so the Select call above must
			// come first.
			tree.AddElement(null);

			// A new parse of the same HTML has new element objects, so Realize must find the field
			// again from what it recorded.
			model.doc = Load(SHOP);
			model.Realize();
			PageElement field = model.elements[0];
			Assert.Same(Find(model.doc, "Gadget").parentElement(), field.element);
			field.Select();
			Assert.Equal("Gadget", ((IHTMLTxtRange)model.doc.selection.createRange()).text);
			Assert.Equal("Gadget", tree.Nodes[0].Nodes[0].Text);
			// The row holds the name and then the value, and both are Gadget.
			Assert.Equal(new[] { "Gadget", "Gadget" }, Row(new FieldsListView { PageModel = model }, 0));
		}

		[Fact]
		public void FieldsInsideAGroupGoIntoTheGroup()
		{
			PageModel model = Model(SHOP);
			ElementTreeView tree = Tree(model);
			SelectAround(model.doc, "Gadget", "TR");
			// The group is created first, so Gadget, inside the row, goes into it. Special offers
			// lies outside the row and stays a top-level element.
			tree.AddGroup();
			Select(model.doc, "Gadget");
			tree.AddElement(null);
			Select(model.doc, "Special offers");
			tree.AddElement(null);

			PageElement group = model.elements[0];
			Assert.True(group.isGroup);
			Assert.Equal("Gadget", group.groupElements[0].name);
			Assert.Equal("Special offers", model.elements[1].name);
			Assert.False(group.IsElementInside(model.elements[1]));
			Assert.Equal("Gadget", tree.Nodes[0].Nodes[0].Nodes[0].Text);
		}

		[Fact]
		public void MultipleFieldListsEveryInstance()
		{
			PageModel model = Model(SHOP);
			PageElement field = PageElement.Create(Select(model.doc, "Widget"));
			// Widget is the first instance and Gadget the prototype. CalculateAllMultiple reaches
			// every row, so the list shows the name plus Widget, Gadget and Gizmo, four columns in
			// all.
			field.isMultiple = true;
			field.prototype = new PageElement(Select(model.doc, "Gadget"));
			model.addElement(field);

			field.CalculateAllMultiple();

			FieldsListView list = new FieldsListView { PageModel = model };
			Assert.Equal(new[] { "Widget", "Widget", "Gadget", "Gizmo" }, Row(list, 0));
			Assert.Equal(4, list.Columns.Count);
		}

		[Fact]
		public void MultipleGroupInstancesCarryTheirFieldsAndFollowTheNextPage()
		{
			PageModel model = Model(SHOP);
			ElementTreeView tree = Tree(model);
			SelectAround(model.doc, "Widget", "TR");
			tree.AddGroup();
			Select(model.doc, "Widget");
			tree.AddElement(null);
			Select(model.doc, "12.50");
			tree.AddElement(null);
			PageElement group = model.elements[0];
			group.name = "Row";
			group.isMultiple = true;
			// The prototype is the whole second row, so the group's instances are rows and each
			// instance carries its own copies of the two fields.
			group.prototype = new PageElement(SelectAround(model.doc, "Gadget", "TR"));

			group.CalculateAllMultiple();
			FieldsListView list = new FieldsListView { PageModel = model };

			// Each group field gets its own row, named group.field and followed by its value in
			// each of the three rows.
			Assert.Equal(new[] { "Row.Widget", "Widget", "Gadget", "Gizmo" }, Row(list, 0));
			Assert.Equal(new[] { "Row.Price: 12.50 EUR", "Price: 12.50 EUR", "Price: 3.20 EUR", "Price: 7.00 EUR" }, Row(list, 1));
			// The instances are copies: a field renamed since reaches them when the values are computed.
			group.groupElements[0].name = "Name";
			model.Calculate();
			Assert.Equal("Row.Name", Row(new FieldsListView { PageModel = model }, 0)[0]);
			// A row is inserted before Widget. Doohickey becomes the first instance, and the group
			// node lists its two fields and then Row 1 to Row 4, so child index 6 is Row 4.
			model.doc = Load(SHOP.Replace("<table>", "<table><tr><td>Doohickey</td><td>1.00 EUR</td></tr>"));
			model.Realize();
			tree.currentVariant = 0;
			Assert.Equal(new[] { "Doohickey", "Widget", "Gadget", "Gizmo" }, group.multipleElements.Cast<PageElement>().Select(i => i.groupElements[0].text));
			Assert.Equal("Row 4", tree.Nodes[0].Nodes[0].Nodes[6].Text);
		}

		[Fact]
		public void ParseKeepsTheTextBetweenAFieldAndATextDelimiter()
		{
			PageModel model = Model(SHOP);
			PageElement field = PageElement.Create(Select(model.doc, "3.20"));
			field.isParse = true;
			// The start delimiter is an element and the end delimiter plain text. After the price
			// changes to 4.99, the field keeps only the text between Price: and EUR, without the
			// surrounding spaces.
			field.parseDelimiters[0] = new PageElement(Select(model.doc, "Price:"));
			field.parseDelimiters[1] = new PageTextElement("EUR");
			model.addElement(field);

			model.doc = Load(SHOP.Replace("3.20", "4.99"));
			model.Realize();

			Assert.Equal("4.99", field.text);
		}

		[Fact]
		public void LinkFieldsValueIsTheAbsoluteHrefOfTheEnclosingLink()
		{
			PageModel model = Model(SHOP);
			PageElement field = PageElement.Create(Select(model.doc, "Widget"));
			PageElement more = PageElement.Create(Select(model.doc, "more"));
			model.addElement(field);
			model.addElement(more);
			// Widget sits in a plain cell, while more lies inside the item link, so only the
			// second reports a link.
			Assert.False(field.hasLink);
			Assert.True(more.hasLink);

			// As a link element the field's value becomes the link's absolute href, while its
			// range still covers the visible text "more".
			model.elements[1] = new PageLinkElement(more);
			model.Calculate();

			Assert.True(model.elements[1].GetLink());
			Assert.Equal("http://site.test/item.html?id=1", model.elements[1].text);
			Assert.Equal("more", new PageElement(model.elements[1].range).text);
		}

		// The field is re-based on the anchor; on a page where its absolute path leads elsewhere
		// the anchor still finds it, and removing the anchor puts the absolute path back.
		void FoundThroughAnchor(Func<IHTMLDocument2, PageElement> anchor)
		{
			PageModel model = Model(SHOP);
			PageElement field = PageElement.Create(Select(model.doc, "Gadget"));
			model.addElement(field);
			Assert.True(field.AddAnchor(anchor(model.doc)));
			// The empty tag of the first step shows that the path is now relative to the anchor.
			Assert.Equal("", field.steps[0].tag);
			PageElement absolute = PageElement.Create(Select(model.doc, "Gadget"));
			// absolute records Gadget's path in SHOP but is realized on MOVED, where the extra
			// table and block make that path reach other text.
			PageModel plain = new PageModel { doc = Load(MOVED) };
			plain.addElement(absolute);

			// Both models now use the MOVED document, so they differ only in the anchor.
			model.doc = plain.doc;
			model.Realize();
			plain.Realize();

			Assert.Equal("Gadget", field.text);
			Assert.NotEqual("Gadget", absolute.text);
			field.anchorElement = null;
			model.Realize();
			Assert.Equal("Gadget", field.text);
		}

		[Fact]
		public void TextAnchorFindsTheFieldWhenThePageChanged()
		{
			FoundThroughAnchor(doc => PageElement.CreateTextAnchor(Select(doc, "Special offers")));
		}

		[Fact]
		public void ImageAnchorLeavesOutImagesThatAreNotUniqueAndFindsTheField()
		{
			FoundThroughAnchor(doc =>
			{
				bool notUnique;
				// The DIV holds logo.gif once and dot.gif twice. The repeated dot images are left
				// out and notUnique is set, leaving one anchor whose src is resolved against the
				// page url.
				ElementArray images = PageElement.CreateImageAnchor(SelectAround(doc, "Special offers", "DIV"), out notUnique);
				Assert.True(notUnique);
				Assert.Equal("http://site.test/logo.gif", ((PageImageElement)images.Cast<PageElement>().Single()).imageSrc);
				return images[0];
			});
		}

		// Runs a menu command of the tree on the node, as its context menu does; a message box it
		// shows is closed.
		static void Menu(ElementTreeView tree, TreeNode node, string command)
		{
			// The handlers act on the private selectedNode field, so it is set before the private
			// handler is invoked with a null sender and null arguments.
			typeof(ElementTreeView).GetField("selectedNode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tree, node);
			// A Windows Forms timer ticks only while a message loop runs, and a modal message box
			// opened by the handler runs one. Every 100 ms the timer closes all modal forms so
			// that Invoke can return, and it is disposed afterwards so it closes nothing later.
			Timer closer = new Timer { Interval = 100 };
			closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
			closer.Start();
			typeof(ElementTreeView).GetMethod(command, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { null, null });
			closer.Dispose();
		}

		[Fact]
		public void AnchorSetAgainFromSeveralImagesReplacesTheFieldsAnchorAndIsRemovedBesideParseNodes()
		{
			// The two dot images become one star image, so the DIV holds two distinct images and
			// setting the anchor from it yields two candidates, *Anchor 0 and *Anchor 1.
			PageModel model = Model(SHOP.Replace("<img src=\"dot.gif\" alt=\"dot\"> <img src=\"dot.gif\" alt=\"dot\">", "<img src=\"star.gif\" alt=\"star\">"));
			ElementTreeView tree = Tree(model);
			Select(model.doc, "Gadget");
			tree.AddElement(null);
			TreeNode field = tree.Nodes[0].Nodes[0];
			Select(model.doc, "Special offers");
			// The first command sets a text anchor; the second is run on that anchor node with the
			// whole DIV selected, which offers the image candidates.
			Menu(tree, field, "menuSetAnchor");
			SelectAround(model.doc, "Special offers", "DIV");
			Menu(tree, field.Nodes[0], "menuSetAnchor");
			Assert.Equal(new[] { "Anchor", "*Anchor 0", "*Anchor 1" }, field.Nodes.Cast<TreeNode>().Select(n => n.Text));
			// Choosing the second candidate keeps only that one: the field's anchor becomes the
			// star image and a single anchor node remains.
			Menu(tree, field.Nodes[2], "menuSelectAnchor");

			PageElement anchor = model.elements[0].anchorElement;
			Assert.Equal("http://site.test/star.gif", ((PageImageElement)anchor).imageSrc);
			Assert.Same(anchor, ((ElementTreeView.ElementTreeNode)field.Nodes.Cast<TreeNode>().Single()).pageElement);
			// The parse nodes are added before the anchor is removed, so the removal must take
			// only the anchor node and leave both parse nodes.
			Menu(tree, field, "menuParse");
			Menu(tree, field, "menuRemoveAnchor");
			Assert.Null(model.elements[0].anchorElement);
			Assert.Equal(new[] { "*Parse Start", "*Parse End" }, field.Nodes.Cast<TreeNode>().Select(n => n.Text));
		}

		[Fact]
		public void NavigationSetOnAVariantWithoutOneShowsItsNextPageNode()
		{
			PageModel first = Model(SHOP), second = Model(SHOP);
			// Only the first variant has navigation; the second gets it through the tree while
			// currentVariant is 1, and the tree must then show a Next Page node holding Next.
			first.SetNavigation(new PageElement(Select(first.doc, "Next")));
			ElementTreeView tree = Tree(first, second);
			tree.currentVariant = 1;
			Select(second.doc, "Next");

			// SetNavigation takes no arguments and reads the second variant's selection.
			typeof(ElementTreeView).GetMethod("SetNavigation", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, null);

			TreeNode next = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Next Page");
			Assert.Equal(new[] { "Next" }, next.Nodes.Cast<TreeNode>().Select(n => n.Text));
		}

		[Fact]
		public void NextPageLinksNeedAChoiceThatIsFoundAgainOnTheNextPage()
		{
			PageModel model = Model(SHOP);
			// The whole nav DIV yields three links, 1, 2 and Next, and while more than one is
			// possible the model asks for navigation info.
			model.SetNavigation(new PageElement(SelectAround(model.doc, "Next", "DIV")));
			Assert.Equal(new[] { "1", "2", "Next" }, model.nextpageElementsArray.Cast<PageElement>().Select(l => l.range.text));
			Assert.True(model.NeedNavigationInfo());

			// Choosing Next as the filter settles the choice. On PAGE2 only the link called Next
			// is kept, now pointing to p3.html, even though a Prev link comes first.
			model.SetNextElementFilter(model.nextpageElementsArray[2]);
			Assert.False(model.NeedNavigationInfo());
			model.doc = Load(SHOP.Replace(NAV, PAGE2));
			model.Realize();

			Assert.Equal("http://site.test/p3.html", model.nextpageElementsArray.Cast<PageElement>().Single().element.getAttribute("href"));
			Assert.Equal(new[] { "Next" }, Tree(model).Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
			// Passing null clears the area, the filter and the links together.
			model.SetNavigation(null);
			Assert.True(model.navigationElement == null && model.nextElementFilter == null && model.nextpageElementsArray.Count == 0);
		}

		[Fact]
		public void AreaWithoutALinkIsNoNavigationButALastPageKeepsTheArea()
		{
			PageModel model = Model(SHOP);
			// The heading holds no link, so it is refused and navigationElement stays null.
			model.SetNavigation(new PageElement(SelectAround(model.doc, "Shop", "H1")));
			Assert.Null(model.navigationElement);

			PageElement area = new PageElement(SelectAround(model.doc, "Next", "DIV"));
			model.SetNavigation(area);
			// On a last page without links the area is kept and the list of next-page links is
			// simply empty.
			model.doc = Load(SHOP.Replace(NAV, "<div id=\"nav\">End</div>"));
			model.Realize();
			Assert.Same(area, model.navigationElement);
			Assert.Empty(model.nextpageElementsArray);
		}

		[Fact]
		public void CancelledOrEmptyRenamesKeepTheName()
		{
			PageModel model = Model(SHOP);
			ElementTreeView tree = Tree(model);
			Select(model.doc, "Gadget");
			tree.AddElement(null);
			// The control needs a handle before SelectedNode and label editing work.
			tree.CreateControl();
			tree.SelectedNode = tree.Nodes[0].Nodes[0];
			typeof(ElementTreeView).GetMethod("menuRename", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { null, null });
			NodeLabelEditEventArgs empty = new NodeLabelEditEventArgs(tree.Nodes[0].Nodes[0], "");
			// An empty label reaches the tree's after-edit event and must be cancelled; the list's
			// after-edit with no label is delivered too, and neither changes the name.
			typeof(TreeView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { empty });
			FieldsListView list = new FieldsListView { PageModel = model };
			typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new LabelEditEventArgs(0) });

			Assert.True(empty.CancelEdit);
			Assert.Equal("Gadget", model.elements[0].name);
		}

		[Fact]
		public void MatchingElementIsFoundByNameInTheSameGroupOfAnotherVariant()
		{
			PageModel[] variants = { Model(SHOP), Model(SHOP) };
			foreach (PageModel m in variants)
			{
				// Each variant holds Gadget both at the top level and inside a group named Row, so
				// a match must also tell the group apart.
				PageElement group = new PageElement(SelectAround(m.doc, "Gadget", "TR")) { name = "Row", isGroup = true };
				group.groupElements.Add(PageElement.Create(Select(m.doc, "Gadget")));
				m.addElement(PageElement.Create(Select(m.doc, "Gadget")));
				m.addElement(group);
			}

			// The grouped Gadget matches the grouped one and the top-level one the top-level one.
			// After the other variant's group is renamed Other, the grouped Gadget has no match,
			// so the group's name is part of the match.
			Assert.Same(variants[1].elements[1].groupElements[0], variants[1].FindMatchingElement(variants[0], variants[0].elements[1].groupElements[0]));
			Assert.Same(variants[1].elements[0], variants[1].FindMatchingElement(variants[0], variants[0].elements[0]));
			variants[1].elements[1].name = "Other";
			Assert.Null(variants[1].FindMatchingElement(variants[0], variants[0].elements[1].groupElements[0]));
		}

		[Fact]
		public void ElementsWithoutTextAreRefused()
		{
			IHTMLDocument2 doc = Load(SHOP + "<p id=\"empty\"></p>");
			// Right after loading, Create from the selection returns null, while Create from the
			// empty p element, the last in the document, throws.
			Assert.Null(PageElement.Create(doc.selection));
			Assert.Throws<ArgumentException>(() => PageElement.Create(doc.all.Cast<IHTMLElement>().Last()));
		}

		[Theory]
		[InlineData("", true)]
		[InlineData("-42", true)]
		[InlineData("1.5", false)]
		[InlineData("12a", false)]
		[InlineData(" 7", false)]
		public void IntegerFilterValues(string value, bool valid)
		{
			// An optional leading minus followed by digits passes; a decimal point, letters and a
			// leading space fail, as the cases above show.
			Assert.Equal(valid, PageElement.IsValidInteger(value));
		}
	}
}
