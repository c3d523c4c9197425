/*
 * Shows a page model of HTML elements as a tree in a WinForms TreeView, and lets the user edit
 * that model through a context menu that acts on the current browser selection. Repopulate
 * rebuilds the whole tree from PageModel. The menu handlers change tree nodes and model objects
 * together: fields, groups, anchors, parse delimiters, multiple instances and next page
 * navigation. Most of them also set scriptChanged. Each node's role is a set of bit flags in its
 * xtype, and onMenuPopup reads those flags to choose the items to offer. The browser and model
 * must be assigned, and onDocumentComplete must have run, before the selection-based commands are
 * used, because those commands read document and pageNode; onMouseDown picks currentNode, which
 * every menu handler then works on.
 */
namespace GalroNex.Designer {
    using System;
    using System.Collections;
    using System.Drawing;
    using System.IO;
    using System.Resources;
    using System.Windows.Forms;
    using AxSHDocVw;
    using GalroNex.Common;
    using mshtml;

    public partial class ElementTreeView : TreeView
    {
        /// <summary>
        /// Browser control assigned through webBrowser1. Its Document becomes document on each
        /// completed load, and its form is cast to Designer to start navigation.
        /// </summary>
        private AxWebBrowser browser;
        /// <summary>
        /// Null until onDocumentComplete first runs. Every command that reads selection depends on
        /// it.
        /// </summary>
        private IHTMLDocument2 document;
        /// <summary>
        /// Model assigned through pageModel. Repopulate does nothing while it is null.
        /// </summary>
        private PageModel model;
        /// <summary>
        /// Write-only property: it only stores the control and triggers no load or refresh.
        /// </summary>
        public AxWebBrowser webBrowser1
        {
            set
            {
                this.browser = value;
            }
        }

        /// <summary>
        /// Write-only property. The tree is not rebuilt until Repopulate or onDocumentComplete
        /// runs.
        /// </summary>
        public PageModel pageModel
        {
            set
            {
                this.model = value;
            }
        }

        /// <summary>
        /// Public flag. Editing commands set it to true, and only NewScript resets it to false.
        /// </summary>
        public bool scriptChanged = false;
        /// <summary>
        /// Set true by "Go" on a navigation link and false by "Go to 1st page" or NewScript. It
        /// decides whether the next page node's menu offers "Go to 1st page".
        /// </summary>
        private bool navigated = false;
        /// <summary>
        /// Node the menu handlers act on. onMouseDown sets it when a node is clicked, and
        /// SetNavigation sets it to the next page node; a click on empty space leaves it unchanged.
        /// </summary>
        private ElementTreeNode currentNode = null;
        /// <summary>
        /// After each Repopulate this is the same node as pageNode. Handlers call SetIcon on it
        /// after changes that affect anchors and next link candidates.
        /// </summary>
        private ElementTreeNode refreshNode = null;
        /// <summary>
        /// Root "*Page" node. New fields, groups and the next page node are added under it.
        /// </summary>
        private ElementTreeNode pageNode = null;
        /// <summary>
        /// "Next Page" child of the root. It is null whenever the model has no navigation element,
        /// or after the root's Multiple item is unchecked.
        /// </summary>
        private ElementTreeNode nextPageNode = null;
        /// <summary>
        /// Its items are cleared and rebuilt on every popup, so any items added in init are
        /// temporary.
        /// </summary>
        private ContextMenu contextMenu = new System.Windows.Forms.ContextMenu();
        public ElementTreeView() : base()
        {
            init();
        }

        /// <summary>
        /// Wires the event handlers and attaches the menu. The Rename and Remove items added here
        /// are replaced the first time onMenuPopup clears the menu.
        /// </summary>
        private void init()
        {
            // onMenuPopup depends on this handler having already stored the clicked node in
            // currentNode.
            base.MouseDown += new MouseEventHandler(onMouseDown);
            base.AfterLabelEdit += new NodeLabelEditEventHandler(onAfterLabelEdit);
            base.BeforeLabelEdit += new NodeLabelEditEventHandler(onBeforeLabelEdit);
            contextMenu.Popup += new EventHandler(onMenuPopup);
            this.ContextMenu = contextMenu;
            MenuItem mnuRename = new System.Windows.Forms.MenuItem("Rename", new System.EventHandler(menuRename), Shortcut.F2);
            contextMenu.MenuItems.Add(mnuRename);
            MenuItem mnuDelete = new MenuItem("Remove", new System.EventHandler(menuDelete));
            contextMenu.MenuItems.Add(mnuDelete);
            base.Nodes.Clear();
        }

        /// <summary>
        /// Clears the tree and both flags but keeps the model. pageNode, nextPageNode and
        /// refreshNode keep pointing at the detached nodes until the next Repopulate.
        /// </summary>
        public void NewScript()
        {
            base.Nodes.Clear();
            scriptChanged = false;
            navigated = false;
        }

        /// <summary>
        /// Called after the browser finishes loading. The model gets the new document before
        /// Realize and Repopulate run, so both work against the page that was just loaded.
        /// </summary>
        internal void onDocumentComplete(bool documentWithModel)
        {
            this.document = (IHTMLDocument2)this.browser.Document;
            this.model.doc = this.document;
            // When documentWithModel is false, the model is not realized and the tree is only
            // rebuilt from its current state.
            if (documentWithModel)
            {
                this.model.Realize();
            }

            Repopulate();
        }

        /// <summary>
        /// Creates the Next Page node under the root if it is missing, makes it current, and runs
        /// menuSetNavigation with the current browser selection as if Set had been chosen from its
        /// menu.
        /// </summary>
        internal void SetNavigation()
        {
            // set next page node
            if (nextPageNode == null)
            {
                nextPageNode = new ElementTreeNode("Next Page", this.model.navigationElement, 4096);
                this.pageNode.Nodes.Add(nextPageNode);
            }

            this.currentNode = nextPageNode;
            // The handler ignores sender and args, so null is passed for both.
            this.menuSetNavigation(null, null);
        }

        /// <summary>
        /// Turns a non-empty browser selection into a group: its name is cut to 25 characters, it
        /// is added to the model at page level, and it is shown as a flag-4 node under the root.
        /// Images and selections with no element are refused with a message.
        /// </summary>
        internal void AddGroup()
        {
            // check if selection is empty
            if (this.document.selection.type != "None")
            {
                scriptChanged = true;
                PageElement element = new PageElement(this.document.selection);
                if (element.element != null)
                {
                    if (element.element.tagName != "IMG")
                    {
                        element.isGroup = true;
                        // Example: a 40-character name keeps its first 25 characters, and a
                        // 10-character name stays as it is.
                        element.name = element.name.Substring(0, Math.Min(element.name.Length, 25));
                        this.model.addElement(element);
                        ElementTreeNode node = new ElementTreeNode(element.name, element, 4);
                        this.pageNode.Nodes.Add(node);
                        this.pageNode.Expand();
                    }
                    else
                    {
                        MessageBox.Show("Cannot add an image as a group.", "Add Group", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    MessageBox.Show("Cannot add selection as a group.", "Add Group", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                MessageBox.Show("Please make a selection before adding a group.", "Add Group", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Picks the element to add in this order: the browser selection if it is not empty,
        /// otherwise the element under the mouse, which is then selected. scriptChanged is set at
        /// the start, so it stays true even when a check below returns early.
        /// </summary>
        internal void AddElement(IHTMLElement currentElement)
        {
            scriptChanged = true;
            PageElement element;
            if (this.document.selection.type != "None")
            {
                element = PageElement.Create(this.document.selection);
            }
            else if (currentElement != null)
            {
                // If Create or Select throws on the hovered element, the element is treated as
                // having no text, and the method returns without adding anything.
                try
                {
                    element = PageElement.Create(currentElement);
                    element.Select();
                }
                catch (Exception)
                {
                    MessageBox.Show("Cannot add this field because it does not contain text.", "Add Field", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
            else
            {
                MessageBox.Show("Please select a field or place mouse over a field.", "Add Field", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Create can return null for a selection it cannot map to a field.
            if (element == null)
            {
                MessageBox.Show("Cannot add selection as a field.", "Add Field", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (element.element != null && element.element.tagName == "IMG")
            {
                MessageBox.Show("Cannot add an image as a field.", "Add Field", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The null check on element repeats the earlier one; what is new here is the check on
            // its element.
            if (element == null || element.element == null)
            {
                MessageBox.Show("Field cannot be calculated, please try to select and add again.", "Add Field", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            element.isGroup = false;
            // Example: a null or empty name becomes "Empty field", and a 30-character name is cut
            // to 25 characters.
            if (element.name != null && element.name.Length > 0)
            {
                element.name = element.name.Substring(0, Math.Min(element.name.Length, 25));
            }
            else
            {
                element.name = "Empty field";
            }

            // Flag 2 marks a field node. Menu rename and delete are only offered for this flag and
            // for group flag 4.
            ElementTreeNode node = new ElementTreeNode(element.name, element, 2);

            // find parent collection node
            IEnumerator e = this.pageNode.Nodes.GetEnumerator();
            TreeNode cnode = this.pageNode;
            while (e.MoveNext())
            {
                ElementTreeNode parent = (ElementTreeNode)e.Current;
                if (parent.pageElement != null && parent.isGroup == true && parent.pageElement.IsElementInside(node.pageElement))
                {
                    cnode = parent;
                }
            }

            // A page-level field goes into the model's list; a field inside a group goes into that
            // group's groupElements list instead of the model.
            if (cnode.Equals(this.pageNode))
            {
                this.model.addElement(element);
            }
            else
            {
                ((ElementTreeNode)cnode).pageElement.groupElements.Add(element);
            }

            // The tree node goes under the same parent that received the model element, so tree
            // and model stay in step.
            cnode.Nodes.Add(node);
            cnode.Expand();
        }

        /// <summary>
        /// Highlights a field in the browser, choosing between the current selection and the
        /// element under the mouse. Example: if the selection lies inside the hovered element, or
        /// the other way round, the selection is used; if they do not overlap, the hovered element
        /// is used. With a selection but nothing under the mouse, re stays null, so a message is
        /// shown and the selection is cleared.
        /// </summary>
        internal void SelectElement(IHTMLElement currentElement)
        {
            PageElement he = null, ce = null, re = null;
            try
            {
                // check if selection is empty
                if (this.document.selection.type != "None")
                {
                    he = PageElement.Create(this.document.selection);
                }

                if (currentElement != null)
                {
                    ce = PageElement.Create(currentElement);
                }

                // prefer the selection when one of them is inside the other
                if (he != null && ce != null)
                {
                    if (he.IsElementInside(ce) || ce.IsElementInside(he))
                    {
                        re = he;
                    }
                    else
                    {
                        re = ce;
                    }
                }
                else
                {
                    re = ce;
                }

                if (re != null)
                {
                    re.Select();
                }
                else
                {
                    MessageBox.Show("Please place mouse over a field.", "Select Field", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.document.selection.clear();
                }
            }
            catch (Exception)
            {
                // Create or Select throwing is reported as a field without text, and the browser
                // selection is cleared.
                MessageBox.Show("Cannot select a field because it does not contain text.", "Select Field", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.document.selection.clear();
            }
        }

        private void onMouseDown(object sender, MouseEventArgs e)
        {
            // Only nodes whose runtime type name is exactly ElementTreeNode become current; other
            // node types are ignored.
            TreeNode node = base.GetNodeAt(e.X, e.Y);
            if (node != null && node.GetType().Name == "ElementTreeNode")
            {
                this.currentNode = (ElementTreeNode)node;
                base.SelectedNode = this.currentNode;
                // A right click shows the node in the browser: it selects the node's element, or
                // empties the selection for nodes with no element such as the root or parse
                // placeholders.
                if (e.Button.Equals(MouseButtons.Right))
                {
                    if (this.currentNode.pageElement != null)
                    {
                        this.currentNode.pageElement.Select();
                    }
                    else
                    {
                        this.document.selection.empty();
                    }
                }
            }
        }

        /// <summary>
        /// Rename works only on field (2) and group (4) nodes. It turns LabelEdit on first, because
        /// BeginEdit has no effect while label editing is off.
        /// </summary>
        private void menuRename(System.Object sender, System.EventArgs e)
        {
            // change only field and text type
            if (((ElementTreeNode)base.SelectedNode).Is(2) || ((ElementTreeNode)base.SelectedNode).Is(4))
            {
                base.LabelEdit = true;
                base.SelectedNode.BeginEdit();
            }
        }

        /// <summary>
        /// Labels starting with "*" belong to placeholder nodes such as "*Page", "*Anchor 0" or
        /// "*Parse Start". Editing them is cancelled and LabelEdit is switched back off.
        /// </summary>
        private void onBeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (base.SelectedNode.Text.StartsWith("*"))
            {
                e.CancelEdit = true;
                base.LabelEdit = false;
            }
        }

        /// <summary>
        /// Rebuilds the menu from currentNode's flags each time it opens. Several checks return
        /// early, so the order of the blocks below decides which items can appear together.
        /// </summary>
        protected void onMenuPopup(object sender, EventArgs e)
        {
            contextMenu.MenuItems.Clear();
            if (this.currentNode != null)
            {
                if (this.currentNode.Is(1))
                {
                    // do not show menu items for the parse dialiters
                    return;
                }

                // On the root, Multiple is checked when flag 8 is set. Repopulate sets that flag
                // exactly when the model has a navigation element.
                if (this.currentNode.Is(32768))
                {
                    // collection root
                    MenuItem mnuPageMultiple = new System.Windows.Forms.MenuItem("Multiple", new System.EventHandler(this.menuPageMultiple));
                    mnuPageMultiple.Checked = this.currentNode.Is(8);
                    contextMenu.MenuItems.Add(mnuPageMultiple);
                    return;
                }

                // Multiple instance nodes (16) and their direct children get an empty menu. The
                // root has already returned above, so Parent is not null here.
                if (this.currentNode.Is(16) || ((ElementTreeNode)this.currentNode.Parent).Is(16))
                {
                    return;
                }

                if (this.currentNode.Is(2048))
                {
                    // anchor candate (there were several images)
                    contextMenu.MenuItems.Add("Select As Anchor", new System.EventHandler(this.menuSelectAnchor));
                }

                if (this.currentNode.Is(131072))
                {
                    // next link candate
                    contextMenu.MenuItems.Add("Select As Next Link", new System.EventHandler(this.menuSelectNavigationLink));
                }

                if (this.currentNode.Is(1024))
                {
                    // anchor container
                    contextMenu.MenuItems.Add("Set", new System.EventHandler(this.menuSetAnchor));
                }
                if (this.currentNode.Is(16384))
                {
                    // multiple instances container
                    contextMenu.MenuItems.Add("Set", new System.EventHandler(this.menuSetMultiple));
                }

                if (this.currentNode.Is(128))
                {
                    // parse start
                    contextMenu.MenuItems.Add("Set Field", new System.EventHandler(this.menuSetFieldStart));
                    contextMenu.MenuItems.Add("Set Text", new System.EventHandler(this.menuSetTextStart));
                }

                if (this.currentNode.Is(256))
                {
                    // parse end
                    contextMenu.MenuItems.Add("Set Field", new System.EventHandler(this.menuSetFieldEnd));
                    contextMenu.MenuItems.Add("Set Text", new System.EventHandler(this.menuSetTextEnd));
                }

                // do not give option to rename or delete this elements
                if (!this.currentNode.Is(2) && !this.currentNode.Is(4))
                {
                    MenuItem mnuRename = new System.Windows.Forms.MenuItem("Rename", new System.EventHandler(this.menuRename), Shortcut.F2);
                    mnuRename.Visible = false;
                    contextMenu.MenuItems.Add(mnuRename);
                    MenuItem mnuDelete = new System.Windows.Forms.MenuItem("Remove", new System.EventHandler(this.menuDelete));
                    mnuDelete.Visible = false;
                    contextMenu.MenuItems.Add(mnuDelete);
                }

                // set rename delete for fields only
                if (this.currentNode.Is(2) || this.currentNode.Is(4))
                {
                    contextMenu.MenuItems.Add("Set", new System.EventHandler(this.menuSet));
                    MenuItem mnuRename = new System.Windows.Forms.MenuItem("Rename", new System.EventHandler(this.menuRename), Shortcut.F2);
                    contextMenu.MenuItems.Add(mnuRename);
                    MenuItem mnuDelete = new MenuItem("Remove", new System.EventHandler(this.menuDelete));
                    contextMenu.MenuItems.Add(mnuDelete);

                    // Show All Multiple appears while multipleElements is empty, and Hide All
                    // Multiple appears once it has entries.
                    if (this.currentNode.Is(8))
                    {
                        // first instance of multiple element
                        MenuItem mnuMultiple = new MenuItem("Multiple", new System.EventHandler(this.menuMultiple));
                        mnuMultiple.Checked = this.currentNode.pageElement.isMultiple;
                        contextMenu.MenuItems.Add(mnuMultiple);
                        if (this.currentNode.pageElement.multipleElements.Count == 0)
                        {
                            contextMenu.MenuItems.Add("Show All Multiple", new System.EventHandler(this.menuShowAllMultiple));
                        }
                        else
                        {
                            contextMenu.MenuItems.Add("Hide All Multiple", new System.EventHandler(this.menuHideAllMultiple));
                        }
                    }
                    else if (!((ElementTreeNode)this.currentNode.Parent).Is(4))
                    {
                        MenuItem mnuMultiple = new MenuItem("Multiple", new System.EventHandler(this.menuMultiple));
                        mnuMultiple.Checked = this.currentNode.pageElement.isMultiple;
                        contextMenu.MenuItems.Add(mnuMultiple);
                    }

                    // add parse item
                    if (!this.currentNode.Is(4) && !this.currentNode.Is(65536))
                    {
                        MenuItem mnuParse = new System.Windows.Forms.MenuItem("Parse", new System.EventHandler(this.menuParse));
                        mnuParse.Checked = this.currentNode.Is(64);
                        contextMenu.MenuItems.Add(mnuParse);
                    }

                    // add link assumes that element is not multiple
                    if (this.currentNode.pageElement.hasLink && this.currentNode.Is(2))
                    {
                        MenuItem mnuLink = new System.Windows.Forms.MenuItem("Get Link", new System.EventHandler(this.menuLink));
                        mnuLink.Checked = this.currentNode.Is(65536);
                        contextMenu.MenuItems.Add(mnuLink);
                    }

                    // if element does not have anchor, add item "Set anchor" if it is direct child of collection
                    if (((ElementTreeNode)this.currentNode.Parent).Is(32768))
                    {
                        if (this.currentNode.Is(512))
                        {
                            contextMenu.MenuItems.Add("Remove Anchor", new System.EventHandler(this.menuRemoveAnchor));
                        }
                        else if (this.currentNode.pageElement.element != null)
                        {
                            contextMenu.MenuItems.Add("Set Anchor", new System.EventHandler(this.menuSetAnchor));
                        }
                    }
                }

                if (this.currentNode.Is(4096))
                {
                    // next page node
                    contextMenu.MenuItems.Add("Set", new System.EventHandler(this.menuSetNavigation));

                    if (this.currentNode.Is(512))
                    {
                        // remove anchor
                        contextMenu.MenuItems.Add("Remove Anchor", new System.EventHandler(this.menuRemoveAnchor));
                    }
                    else if (this.currentNode.pageElement != null)
                    {
                        // set anchor, when there is no anchor set
                        contextMenu.MenuItems.Add("Set Anchor", new System.EventHandler(this.menuSetAnchor));
                    }

                    // when after navigation click, goto page 1
                    if (navigated)
                    {
                        // add goto 1st page item
                        contextMenu.MenuItems.Add("Go to 1st page", new System.EventHandler(this.menu1stPageGo));
                    }
                }

                if (this.currentNode.Is(8192))
                {
                    // navigation link candidate
                    contextMenu.MenuItems.Add("Go", new System.EventHandler(this.menuNavigationLinkGo));
                }
            }
        }

        /// <summary>
        /// Replaces the node's element with one built from the current selection, keeping the old
        /// name and group setting. It asks for confirmation only when the node has children,
        /// because those children are then cleared.
        /// </summary>
        protected void menuSet(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            if (this.currentNode.Nodes.Count == 0 || MessageBox.Show("All children nodes will be deleted!", "Set", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                // create new element
                PageElement oldE = this.currentNode.pageElement;
                PageElement newE = PageElement.Create(this.document.selection);
                newE = new PageElement(this.document.selection);
                this.currentNode.pageElement = newE;
                // all node's name should remain the same, copy from old
                newE.name = oldE.name;
                newE.isGroup = oldE.isGroup;

                // clear children
                this.currentNode.Nodes.Clear();

                // A group stays a group. The multiple (8), parse (64), anchor (512) and link
                // (65536) flags are cleared because the new element carries none of those settings
                // and the child nodes that showed them are gone.
                if (oldE.isGroup)
                {
                    this.currentNode.xtype |= 4L;
                }
                this.currentNode.xtype &= ~8L;
                this.currentNode.xtype &= ~64L;
                this.currentNode.xtype &= ~512L;
                this.currentNode.xtype &= ~65536L;
                this.currentNode.SetIcon();

                // The model swaps oldE for newE, so the tree node and the model keep referring to
                // the same object.
                this.model.replaceElement(oldE, newE);

                // refresh anchors, next link candidates
                this.refreshNode.SetIcon();
            }
        }

        /// <summary>
        /// Resets queryUrl to the starting url and navigates there with the model, so navigated
        /// turns false and the "Go to 1st page" item disappears.
        /// </summary>
        protected void menu1stPageGo(System.Object sender, System.EventArgs args)
        {
            navigated = false;
            // display starting url
            this.model.queryUrl = this.model.url;
            ((Designer)this.browser.FindForm()).NavigateWithModel(this.model.url);
        }

        /// <summary>
        /// Follows a navigation link candidate. An INPUT element, or any element whose outerHTML
        /// contains ONCLICK in any case, is clicked in place; an A element without onclick
        /// navigates to its href. Example: a span with onclick takes the click branch, and a plain
        /// link takes the href branch; other tags only recalculate the model.
        /// </summary>
        protected void menuNavigationLinkGo(System.Object sender, System.EventArgs args)
        {
            navigated = true;
            // recalculate, because the 'next' element may change dynamically
            this.model.Calculate();

            if (this.currentNode.pageElement.element.tagName == "INPUT" || this.currentNode.pageElement.element.outerHTML.ToUpper().IndexOf("ONCLICK") != -1)
            {
                // set url to first page so, cannot back to search results page
                this.model.queryUrl = this.model.url;
                // indicates that user want to navigate within same page
                ((Designer)this.browser.FindForm()).preparingNavigation = true;
                ((Designer)this.browser.FindForm()).NavigateWithModel(null);
                // The click runs after NavigateWithModel(null) and after preparingNavigation is set
                // on the form, which reads the click as navigation within the same page.
                this.currentNode.pageElement.element.click();
            }
            else if (this.currentNode.pageElement.element.tagName == "A")
            {
                // remember url clicking on this element would produce
                this.model.queryUrl = ((IHTMLAnchorElement)this.currentNode.pageElement.element).href;
                ((Designer)this.browser.FindForm()).NavigateWithModel(this.model.queryUrl);
            }
        }

        /// <summary>
        /// Makes this candidate the next link filter, then rebuilds the candidate list from the
        /// model's filtered nextpageElementsArray.
        /// </summary>
        protected void menuSelectNavigationLink(System.Object sender, System.EventArgs args)
        {
            // The model narrows nextpageElementsArray using this candidate. The tree is then
            // rebuilt from that array below.
            this.model.SetNextElementFilter(this.currentNode.pageElement);

            // remove link element candidate flag
            this.currentNode.xtype &= ~131072L;

            // mark as navigation link
            this.currentNode.xtype |= 8192L;

            // remove all navigation link candidates
            int i;
            // Removing from the last index down keeps the indices of the remaining nodes valid
            // during removal.
            for (i = nextPageNode.Nodes.Count - 1; i >= 0; i--)
            {
                nextPageNode.Nodes.RemoveAt(i);
            }

            // add navigation candidate text
            string v;
            // Every remaining entry becomes a navigation link node (8192), so after this step
            // there are no next link candidates (131072) left to choose from.
            foreach (PageElement ntv in this.model.nextpageElementsArray)
            {
                v = ntv.range == null ? "" : ntv.range.text;
                if (v == null || v == "")
                {
                    v = "Image";
                }
                else
                {
                    v = v.Replace("\n", "").Replace("\r", "");
                }

                ElementTreeNode node = new ElementTreeNode(v, ntv, 8192);
                nextPageNode.Nodes.Add(node);
            }

            this.refreshNode.SetIcon();
        }

        /// <summary>
        /// Builds navigation from the current selection: it clears any next link filter, lets the
        /// model compute navigation, and lists the resulting candidates under Next Page. When
        /// NeedNavigationInfo is true, candidates get flag 131072 so the user can pick one;
        /// otherwise they get 8192.
        /// </summary>
        protected void menuSetNavigation(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            PageElement newNavE = new PageElement(this.document.selection);
            this.model.nextElementFilter = null; // remove next link

            this.model.SetNavigation(newNavE);
            bool needNavInfo = this.model.NeedNavigationInfo();
            if (this.model.nextpageElementsArray.Count > 0)
            {
                if (nextPageNode == null)
                {
                    this.pageNode.Nodes.Insert(0, new ElementTreeNode("Next Page", newNavE, 4096L));
                    this.Refresh();
                }
                else
                {
                    nextPageNode.Nodes.Clear();
                    nextPageNode.pageElement = newNavE;
                    // The old anchor belonged to the previous navigation element. Its node was
                    // removed by Clear, so the flag is dropped as well.
                    nextPageNode.xtype &= ~512L;
                }

                // add navigation candidate text
                string v;
                ElementTreeNode node;
                foreach (PageElement ntv in this.model.nextpageElementsArray)
                {
                    v = ntv.range == null ? "" : ntv.range.text;
                    if (v == null || v == "")
                    {
                        v = "Image";
                    }
                    else
                    {
                        v = v.Replace("\n", "").Replace("\r", "");
                    }

                    // Example: with NeedNavigationInfo true, a candidate "Next >" gets flag 131072
                    // and its menu offers "Select As Next Link"; with it false, the candidate gets
                    // 8192 and its menu offers "Go".
                    node = new ElementTreeNode(v, ntv, needNavInfo ? 131072L : 8192L);
                    nextPageNode.Nodes.Add(node);
                }

                // If the user answers No, every candidate is relisted as a navigation link (8192),
                // which means all of them are followed.
                this.refreshNode.SetIcon();

                // give information how to set navigation
                if (needNavInfo && MessageBox.Show("GalroNex needs additional information to calculate next page link.\n\nUnder the Next Page in the map there are several nodes. If you can\nidentify one node that corresponds to the Next link, click Yes, and\nin the context menu of this node select 'Set As Next Link'.\nNext link might be word 'Next' in your language or an arrow.\n\nIf you cannot identify a Next link, click No. GalroNex will\nextract data from all pages listed under Next Page in the map.", "Set Next Page", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.No)
                {
                    // remove current links, and add all links
                    nextPageNode.Nodes.Clear();
                    foreach (PageElement ntv in this.model.nextpageElementsArray)
                    {
                        v = ntv.range == null ? "" : ntv.range.text;
                        if (v == null || v == "")
                        {
                            v = "Image";
                        }
                        else
                        {
                            v = v.Replace("\n", "").Replace("\r", "");
                        }

                        node = new ElementTreeNode(v, ntv, 8192L);
                        nextPageNode.Nodes.Add(node);
                    }
                }
            }
            else if (this.model.navigationElement == null || this.model.navigationElement.element == null)
            {
                MessageBox.Show("Your selection does not appear to have any elements that navigate to the next page. Plese try different selection.", "Set Navigation", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Runs on the second instance container node (16384), whose parent holds the first
        /// instance. A new element from the selection becomes the parent's prototype, unless it
        /// refers to the same element as the first instance.
        /// </summary>
        protected void menuSetMultiple(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            // update current element if it is different from the previous one
            PageElement ne = new PageElement(this.document.selection);
            PageElement ne0 = ((ElementTreeNode)this.currentNode.Parent).pageElement;
            if (ne.element != ne0.element)
            {
                this.currentNode.pageElement = ne;
                ne.name = this.currentNode.Text;
                ne0.prototype = ne;
            }
            else
            {
                MessageBox.Show("A second instance of multiple element cannot be the same as the first instance.", "Set Multiple", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// parseDelimiters slot 0 holds the start delimiter and slot 1 the end. The Field setters
        /// build a PageElement from the selection; the Text setters build a PageTextElement.
        /// </summary>
        protected void menuSetFieldStart(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            // update current element
            PageElement element = new PageElement(this.document.selection);
            element.isParseStart = true;
            element.name = this.currentNode.Text;
            this.currentNode.pageElement = element;
            // update parseStart in parent node
            ((ElementTreeNode)this.currentNode.Parent).pageElement.parseDelimiters[0] = element;
        }

        protected void menuSetFieldEnd(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            // update current element
            PageElement element = new PageElement(this.document.selection);
            element.isParseEnd = true;
            element.name = this.currentNode.Text;
            this.currentNode.pageElement = element;
            // update parseEnd in parent node
            ((ElementTreeNode)this.currentNode.Parent).pageElement.parseDelimiters[1] = element;
        }

        /// <summary>
        /// Same as menuSetFieldStart, except the delimiter is a PageTextElement built from the
        /// selection.
        /// </summary>
        protected void menuSetTextStart(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            // update current element
            PageElement element = new PageTextElement(this.document.selection);
            element.isParseStart = true;
            element.name = this.currentNode.Text;
            this.currentNode.pageElement = element;
            // update parseStart in parent node
            ((ElementTreeNode)this.currentNode.Parent).pageElement.parseDelimiters[0] = element;
        }

        protected void menuSetTextEnd(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            // update current element
            PageElement element = new PageTextElement(this.document.selection);
            PageElement parent = ((ElementTreeNode)this.currentNode.Parent).pageElement;
            // This setter checks that the delimiter lies inside the parent element. If it does
            // not, the node and parent are left unchanged.
            if (!parent.IsElementInside(element))
            {
                MessageBox.Show("A parse delimiter must be inside the element. Please select again.", "Set Parse delimiter", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            element.isParseEnd = true;
            element.name = this.currentNode.Text;
            this.currentNode.pageElement = element;
            // update parseEnd in parent node
            ((ElementTreeNode)this.currentNode.Parent).pageElement.parseDelimiters[1] = element;
        }

        /// <summary>
        /// Sets an anchor for a field or for the next page node from the selection. Several images
        /// in the selection become candidate nodes for the user to choose from. One image is used
        /// directly, and no images falls back to a text anchor. A non-unique image only triggers a
        /// message; processing continues.
        /// </summary>
        protected void menuSetAnchor(System.Object sender, System.EventArgs args)
        {
            if (this.document.selection.type == "None")
            {
                MessageBox.Show("Please make a selection before setting an anchor.", "Set Anchor", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            scriptChanged = true;
            PageElement anchor = null;
            bool notUnique;
            ElementArray list = PageElement.CreateImageAnchor(this.document.selection, out notUnique);
            if (notUnique)
            {
                MessageBox.Show("Cannot use this image as an anchor because the image is not unique on a page.", "Set Anchor", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // With several candidates, no anchor is set here; menuSelectAnchor finishes the job
            // when one candidate is chosen.
            if (list.Count > 1)
            {
                // there are more than one image/text in the selection; the candidates go under the
                // field, also when Set was chosen on its anchor node (1024)
                TreeNode candidatesNode = this.currentNode.Is(1024L) ? this.currentNode.Parent : this.currentNode;
                for (int i = 0; i < list.Count; i++)
                {
                    // Example: three images produce "*Anchor 0", "*Anchor 1" and "*Anchor 2". The
                    // leading "*" blocks renaming.
                    ElementTreeNode anchorNode = new ElementTreeNode("*Anchor " + i, list[i], 2048L);
                    anchorNode.xtype = 2048L;
                    candidatesNode.Nodes.Add(anchorNode);
                }
                candidatesNode.Expand();
                MessageBox.Show("There are several images in your selection. Please select one of them as an anchor.", "Set Anchor", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (list.Count == 1)
            {
                anchor = list[0];
            }
            else if (list.Count == 0)
            {
                anchor = PageElement.CreateTextAnchor(this.document.selection);
            }

            if (anchor != null)
            {
                ElementTreeNode fieldNode = null;
                // Set can be chosen on the field itself or on its existing anchor node (1024). In
                // the second case the field is the anchor node's parent.
                if (this.currentNode.Is(1024L))
                {
                    fieldNode = (ElementTreeNode)this.currentNode.Parent;
                }
                else
                {
                    fieldNode = this.currentNode;
                }

                // AddAnchor can refuse an anchor. In that case no flag or node changes.
                bool added = fieldNode.pageElement.AddAnchor(anchor);
                if (!added)
                {
                    MessageBox.Show("Cannot set an anchor: this anchor will not be useful in navigating to the field", "Set Anchor", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    fieldNode.pageElement.anchorElement.name = "Anchor";

                    fieldNode.xtype |= 512L;
                    fieldNode.SetIcon();

                    if (this.currentNode.Is(1024L))
                    {
                        // this was a candidate, so change text and flags
                        this.currentNode.pageElement = fieldNode.pageElement.anchorElement;
                    }
                    else
                    {
                        ElementTreeNode anchorNode = new ElementTreeNode("Anchor", fieldNode.pageElement.anchorElement, 1024L);
                        fieldNode.Nodes.Add(anchorNode);
                        fieldNode.Expand();
                    }
                }

                // refresh anchors, next link candidates
                this.refreshNode.SetIcon();
            }
        }

        /// <summary>
        /// Runs on an anchor candidate node (2048). Its parent field tries to accept the
        /// candidate's element as its anchor.
        /// </summary>
        protected void menuSelectAnchor(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            ElementTreeNode parentNode = (ElementTreeNode)this.currentNode.Parent;
            bool added = parentNode.pageElement.AddAnchor(this.currentNode.pageElement);
            if (added)
            {
                // All candidate nodes (2048) are removed, iterating backwards, once one is
                // accepted, and so is the anchor node (1024) of an anchor it replaces.
                for (int i = parentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    // The mask test matches any node with either flag, so candidates and an older
                    // anchor node go in the same pass.
                    if ((((ElementTreeNode)parentNode.Nodes[i]).xtype & (2048L | 1024L)) > 0)
                    {
                        parentNode.Nodes[i].Remove();
                    }
                }

                parentNode.pageElement.anchorElement.name = "Anchor";
                ElementTreeNode newNode = new ElementTreeNode("Anchor", parentNode.pageElement.anchorElement, 1024L);
                parentNode.xtype |= 512L;
                parentNode.SetIcon();
                parentNode.Nodes.Add(newNode);
            }
            else
            {
                MessageBox.Show("Cannot set an anchor: this anchor will not be useful in navigating to the field", "Set Anchor", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Works on a field or next page node with flag 512. The flag and icon are cleared even
        /// when anchorElement is already null; in that case nothing else changes.
        /// </summary>
        protected void menuRemoveAnchor(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            PageElement anchor = this.currentNode.pageElement.anchorElement;
            this.currentNode.xtype &= ~512L;
            this.currentNode.SetIcon();

            if (anchor != null)
            {
                for (int i = this.currentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    // Only the first child whose element equals the anchor is removed; parse nodes
                    // have no element.
                    if (anchor.Equals(((ElementTreeNode)this.currentNode.Nodes[i]).pageElement))
                    {
                        this.currentNode.Nodes[i].Remove();
                        break;
                    }
                }

                this.currentNode.pageElement.anchorElement = null;

                // refresh anchors, next link candidates
                this.refreshNode.SetIcon();
            }
        }

        /// <summary>
        /// Removes a field or group from the collection that holds it (pageElement.parent) and then
        /// from the tree. It asks for confirmation only when the node has children.
        /// </summary>
        protected void menuDelete(object sender, System.EventArgs args)
        {
            // check if selected node is field or text
            if (((ElementTreeNode)base.SelectedNode).Is(2) || ((ElementTreeNode)base.SelectedNode).Is(4))
            {
                if (base.SelectedNode.Nodes.Count == 0 || MessageBox.Show("All children nodes will be deleted!", "Remove", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    scriptChanged = true;
                    ((ElementTreeNode)base.SelectedNode).pageElement.parent.Remove(((ElementTreeNode)base.SelectedNode).pageElement);
                    base.SelectedNode.Remove();

                    // refresh anchors, next link candidates
                    this.refreshNode.SetIcon();
                }
            }
        }

        /// <summary>
        /// Computes every instance of the multiple element and then rebuilds the whole tree with
        /// Repopulate. currentNode and any other held node refer to detached nodes afterwards.
        /// </summary>
        protected void menuShowAllMultiple(System.Object sender, System.EventArgs args)
        {
            Cursor.Current = Cursors.WaitCursor;
            scriptChanged = true;
            this.currentNode.pageElement.CalculateAllMultiple();
            this.model.Calculate();
            this.model.Realize();
            Repopulate();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Removes only the instance nodes (16) and clears the element's list. The model is not
        /// recalculated, and the prototype node (16384) stays.
        /// </summary>
        protected void menuHideAllMultiple(System.Object sender, System.EventArgs args)
        {
            Cursor.Current = Cursors.WaitCursor;
            scriptChanged = true;
            for (int i = this.currentNode.Nodes.Count - 1; i >= 0; i--)
            {
                if (((ElementTreeNode)this.currentNode.Nodes[i]).Is(16L))
                {
                    this.currentNode.Nodes.RemoveAt(i);
                }
            }
            // Clearing multipleElements switches the popup back to "Show All Multiple".
            this.currentNode.pageElement.multipleElements.Clear();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Toggles next page navigation on the root. Turning it off clears the model's navigation
        /// and removes the Next Page node. Turning it on inserts a Next Page node at index 0
        /// holding the current navigationElement, which may be null until navigation is set.
        /// </summary>
        protected void menuPageMultiple(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            if (this.currentNode.Is(8L))
            {
                this.currentNode.xtype &= ~8L;
                // setting navigation to null will remove collection and multiple flags from previous navigation set
                this.model.SetNavigation(null);

                // remove next page node
                nextPageNode.Remove();
                nextPageNode = null;
            }
            else
            {
                this.currentNode.xtype |= 8L;

                // add next page node
                nextPageNode = new ElementTreeNode("Next Page", this.model.navigationElement, 4096L);
                this.currentNode.Nodes.Insert(0, nextPageNode);
                this.currentNode.Expand();
            }

            this.currentNode.SetIcon();
        }

        /// <summary>
        /// Toggles multiple mode. Turning it off removes instance (16) and second instance (16384)
        /// nodes. Turning it on adds a second instance placeholder holding the current prototype,
        /// which may be null until menuSetMultiple runs.
        /// </summary>
        protected void menuMultiple(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            // isMultiple is the node's multiple toggle, kept in step with flag 8.
            if (this.currentNode.isMultiple)
            {
                this.currentNode.isMultiple = false;
                this.currentNode.xtype &= ~8L;
                for (int i = this.currentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    if (((ElementTreeNode)this.currentNode.Nodes[i]).Is(16L) || ((ElementTreeNode)this.currentNode.Nodes[i]).Is(16384L))
                    {
                        this.currentNode.Nodes[i].Remove();
                    }
                }
            }
            else
            {
                this.currentNode.isMultiple = true;
                this.currentNode.xtype |= 8L;
                this.currentNode.Nodes.Add(new ElementTreeNode("*Second instance of Multiple", this.currentNode.pageElement.prototype, 16384L));
                this.currentNode.Expand();
            }

            this.currentNode.SetIcon();
        }

        /// <summary>
        /// Switches a field between plain and link mode by putting a new element at the same index
        /// in its parent collection and on the node. If the element is not found there (index -1),
        /// only the icon is refreshed.
        /// </summary>
        protected void menuLink(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            int i = this.currentNode.pageElement.parent.IndexOf(this.currentNode.pageElement);
            if (i != -1)
            {
                PageElement clone;
                if (this.currentNode.Is(65536L))
                {
                    // Leaving link mode rebuilds a plain PageElement from the stored range.
                    clone = new PageElement(this.currentNode.pageElement.range);
                    this.currentNode.xtype &= ~65536L;
                }
                else
                {
                    clone = new PageLinkElement(this.currentNode.pageElement);
                    this.currentNode.xtype |= 65536L;
                    // Link and parse modes are not combined: the popup offers no Parse item under
                    // flag 65536, so parse is switched off here first.
                    if (this.currentNode.Is(64L))
                    {
                        // remove parse
                        this.menuParse(sender, args);
                    }
                }
                clone.name = this.currentNode.pageElement.name;
                this.currentNode.pageElement.parent[i] = clone;
                this.currentNode.pageElement = clone;
            }
            this.currentNode.SetIcon();
        }

        /// <summary>
        /// Toggles parse mode. Turning it on adds start and end placeholders with no element until
        /// Set Field or Set Text is used on them; turning it off removes them and reselects the
        /// field in the browser.
        /// </summary>
        protected void menuParse(System.Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            if (this.currentNode.isParse)
            {
                this.currentNode.isParse = false;
                this.currentNode.xtype &= ~64L;
                for (int i = this.currentNode.Nodes.Count - 1; i >= 0; i--)
                {
                    // Delimiter nodes are found by their flags (128, 256), so the "*P Start" and
                    // "*P End" nodes loaded by showParse go as well as the "*Parse" ones.
                    if (((ElementTreeNode)this.currentNode.Nodes[i]).Is(128L) || ((ElementTreeNode)this.currentNode.Nodes[i]).Is(256L))
                    {
                        this.currentNode.Nodes[i].Remove();
                    }
                }
                this.currentNode.pageElement.Select();
            }
            else
            {
                this.currentNode.isParse = true;
                this.currentNode.xtype |= 64L;
                this.currentNode.Nodes.Add(new ElementTreeNode("*Parse Start", null, 128L));
                this.currentNode.Nodes.Add(new ElementTreeNode("*Parse End", null, 256L));
                this.currentNode.Expand();
            }

            this.currentNode.SetIcon();
        }

        /// <summary>
        /// Restores parse mode for a loaded element. It adds start and end nodes from
        /// parseDelimiters; either node can hold null if no delimiter has that role.
        /// </summary>
        private void showParse(PageElement element, ElementTreeNode node)
        {
            if (element.isParse)
            {
                node.isParse = true;
                node.xtype |= 64L;
                node.SetIcon();

                PageElement ecs = null;
                PageElement ece = null;

                // When several entries set isParseStart or isParseEnd, the last one wins.
                foreach (PageElement ne in element.parseDelimiters)
                {
                    if (ne != null)
                    {
                        if (ne.isParseStart)
                        {
                            ecs = ne;
                        }

                        if (ne.isParseEnd)
                        {
                            ece = ne;
                        }
                    }
                }

                node.Nodes.Add(new ElementTreeNode("*P Start", ecs, 128L));
                node.Nodes.Add(new ElementTreeNode("*P End", ece, 256L));
            }
        }

        /// <summary>
        /// Lists a group's member elements as field nodes, adding 65536 when GetLink is true, and
        /// shows their parse delimiters. It is also used for prototypes and multiple instances.
        /// </summary>
        private void showGroup(PageElement element, ElementTreeNode node)
        {
            if (element.isGroup)
            {
                foreach (PageElement ne in element.groupElements)
                {
                    ElementTreeNode newNode = new ElementTreeNode(ne.name, ne, 2L | (ne.GetLink() ? 65536L : 0L));
                    node.Nodes.Add(newNode);
                    this.showParse(ne, newNode);
                }
            }
        }

        /// <summary>
        /// Shows a multiple element: the prototype as a 16384 node, then each computed instance as
        /// a 16 node with its group members. Example: a field named "Price" with two instances
        /// shows "Price 1" and "Price 2".
        /// </summary>
        private void showMultiple(PageElement element, ElementTreeNode node)
        {
            if (element.isMultiple)
            {
                // set multiple template
                node.xtype |= 8L;
                node.SetIcon();

                if (element.prototype != null)
                {
                    ElementTreeNode child2M = new ElementTreeNode(element.prototype.name, element.prototype, 16384L);
                    node.Nodes.Add(child2M);
                    this.showGroup(element.prototype, child2M);
                }

                if (element.multipleElements != null)
                {
                    int i = 0;
                    foreach (PageElement ne in element.multipleElements)
                    {
                        i++;
                        ElementTreeNode newNode = new ElementTreeNode(ne.name + " " + i, ne, 16L);
                        node.Nodes.Add(newNode);
                        this.showGroup(ne, newNode);
                        newNode.PropagateType(32L);
                    }
                }
            }
        }

        /// <summary>
        /// Adds an anchor node and sets flag 512 on the field. SetIcon is not called here, unlike
        /// in the menu handlers.
        /// </summary>
        private void showAnchor(PageElement element, ElementTreeNode node)
        {
            if (element.anchorElement != null)
            {
                ElementTreeNode anchorNode = new ElementTreeNode("Anchor", element.anchorElement, 1024L);
                node.Nodes.Add(anchorNode);
                node.xtype |= 512L;
            }
        }

        /// <summary>
        /// Rebuilds the whole tree from the model; does nothing while no model is set. Runs inside
        /// BeginUpdate/EndUpdate so the control repaints once, and resets pageNode, refreshNode and
        /// nextPageNode, so nodes held from an earlier build are detached afterwards.
        /// </summary>
        public void Repopulate()
        {
            if (this.model != null)
            {
                base.BeginUpdate();

                base.Nodes.Clear();
                // The root carries flag 32768 and, when the model has a navigationElement, also
                // flag 8, so the popup's "Multiple" item on the root shows as checked exactly when
                // a next page node exists.
                this.pageNode = new ElementTreeNode("*Page", null, 32768L | (this.model.navigationElement != null ? 8L : 0L));
                this.refreshNode = this.pageNode;
                this.pageNode.model = this.model;
                base.Nodes.Add(this.pageNode);
                nextPageNode = null;
                // add next page node
                if (this.model.navigationElement != null)
                {
                    nextPageNode = new ElementTreeNode("Next Page", this.model.navigationElement, 4096L);
                    this.pageNode.Nodes.Insert(0, nextPageNode);
                    if (this.model.nextpageElementsArray != null)
                    {
                        string v;
                        foreach (PageElement ntv in this.model.nextpageElementsArray)
                        {
                            // Candidate labels fall back to "Image" when range is null or its text
                            // is empty, and line breaks are stripped so a multi-line link text
                            // fits on one tree line. The same rule is repeated in
                            // menuSetNavigation and menuSelectNavigationLink, so change all of
                            // them together.
                            v = ntv.range == null ? "" : ntv.range.text;
                            if (v == null || v == "")
                            {
                                v = "Image";
                            }
                            else
                            {
                                v = v.Replace("\n", "").Replace("\r", "");
                            }

                            nextPageNode.Nodes.Add(new ElementTreeNode(v, ntv, 8192L));
                        }
                    }

                    if (this.model.navigationElement.anchorElement != null)
                    {
                        nextPageNode.Nodes.Add(new ElementTreeNode("Anchor", this.model.navigationElement.anchorElement, 1024L));
                        nextPageNode.xtype |= 512L;
                    }
                }

                // Children of each model element are added in this order: group members, multiple
                // nodes, parse delimiters, then the anchor node.
                foreach (PageElement e in this.model.elements)
                {
                    ElementTreeNode node = new ElementTreeNode(e.name, e, (e.isGroup ? 4L : 2L) | (e.GetLink() ? 65536L : 0L));
                    this.pageNode.Nodes.Add(node);
                    this.showGroup(e, node);
                    this.showMultiple(e, node);
                    this.showParse(e, node);
                    this.showAnchor(e, node);
                }

                // Every level is expanded after the rebuild, so groups, instances and candidates
                // are all visible.
                this.pageNode.ExpandAll();
                base.EndUpdate();
            }
        }

        private void InitializeComponent()
        {
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ElementTreeView_KeyDown);
        }
        /// <summary>
        /// The Delete key removes the selected field or group through menuDelete. While LabelEdit
        /// is true the key is left to the label editor instead.
        /// </summary>
        public void ElementTreeView_KeyDown(Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && !this.LabelEdit)
            {
                this.menuDelete(null, null);
            }
        }
    }
}
