/*
 * Shows the designer's current page model as a tree and turns context-menu commands into edits of
 * that model, mostly driven by the web browser's current selection. The host sets webBrowser1 and
 * models and picks a variant. onDocumentComplete binds the models to the loaded document, and
 * Repopulate rebuilds every node from _currentModel: a "*Page" root, an optional "Next Page" node,
 * and one node per element with group, multiple, parse and anchor children. onMouseDown records
 * selectedNode, and onMenuPopup rebuilds the menu from that node's type bits each time it opens.
 * Most handlers then patch nodes in place rather than rebuilding, and mark scriptChanged.
 */
using GalroNex;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using mshtml;

using GalroNex.Common;

namespace GalroNex.Designer
{
	/// <summary>
	/// Tree view class displays model loaded into Designer.
	/// </summary>
	public partial class ElementTreeView : System.Windows.Forms.TreeView
	{
		/// <summary>
		/// Write-only. The browser is read for its Document on each load and used to find the
		/// Designer form for navigation and variant commands.
		/// </summary>
		public AxSHDocVw.AxWebBrowser webBrowser1 {set{this._webBrowser1=value;}}

		private AxSHDocVw.AxWebBrowser _webBrowser1;
		/// <summary>
		/// Document whose selection every Add, Set and anchor command reads. It is replaced on each
		/// document load and when the variant changes.
		/// </summary>
		private IHTMLDocument2 _currentDocument=null;
		/// <summary>
		/// One model per variant, indexed by _variant. Only variant 0 offers Rename and Remove on
		/// fields and groups.
		/// </summary>
		private PageModel[] _models=null;
		public PageModel[] models {set{this._models=value;}}
		private PageModel _currentModel=null;
		/// <summary>
		/// The value must be a valid index into _models, or the indexer throws. With no models the
		/// current model becomes null and Repopulate leaves the tree empty; otherwise the tree is
		/// rebuilt from the chosen model and its document.
		/// </summary>
		public int currentVariant{set{_variant=value;
			if(_models!=null) {_currentModel=_models[_variant];_currentDocument=_currentModel.doc;}
			else _currentModel=null;
			Repopulate();}}
		/// <summary>
		/// Set by every editing command, even ones that later show a rejection message. In this
		/// class only NewScript resets it.
		/// </summary>
		public bool scriptChanged=false;
		/// <summary>
		/// Set after "Go" on a next-page link so the Next Page node offers "Go to 1st page".
		/// Cleared by that command and by NewScript.
		/// </summary>
		private bool prepareNavigation=false;

		private int _variant=0;
		/// <summary>
		/// Node last hit by a mouse press. Most menu handlers act on it, while Rename and Remove
		/// act on the TreeView's SelectedNode, which onMouseDown sets to the same node.
		/// </summary>
		private ElementTreeNode selectedNode=null;
		/// <summary>
		/// Repopulate points this at the same node as _pageNode. Handlers call SetIcon on it after
		/// edits that change the model.
		/// </summary>
		private ElementTreeNode _variantNode=null;
		private ElementTreeNode _pageNode=null;
		/// <summary>
		/// Null whenever the model has no navigation element. Repopulate, SetNavigation and
		/// menuPageMultiple create it.
		/// </summary>
		private ElementTreeNode _navigationNode=null;
		/// <summary>
		/// Single menu instance whose items are cleared and rebuilt on every Popup, so the two
		/// items added in init are replaced the first time it opens.
		/// </summary>
		private ContextMenu menu = new ContextMenu();

		public ElementTreeView()
		{
			init();
		}

		/// <summary>
		/// Wires the mouse, label-edit and popup events and attaches the menu. It runs once, from
		/// the constructor.
		/// </summary>
		private void init()
		{
			// Add eventhandlers
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.onMouseDown);
			this.AfterLabelEdit+=new System.Windows.Forms.NodeLabelEditEventHandler(this.onAfterLabelEdit);
			this.BeforeLabelEdit+=new System.Windows.Forms.NodeLabelEditEventHandler(this.onBeforeLabelEdit);
			this.menu.Popup += new EventHandler(this.onMenuPopup);
			this.ContextMenu=menu;
			MenuItem item1=new MenuItem("Rename", new EventHandler(this.menuRename),Shortcut.F2);
			menu.MenuItems.Add(item1);
			MenuItem item2=new MenuItem("Remove", new EventHandler(this.menuDelete));
			menu.MenuItems.Add(item2);
			this.Nodes.Clear();
		}


		/// <summary>
		/// Clears the nodes and both flags but keeps _models and _currentModel, so a later
		/// Repopulate brings the tree back.
		/// </summary>
		public void NewScript()
		{
			this.Nodes.Clear();
			scriptChanged=false;
			prepareNavigation=false;
		}

		/// <summary>
		/// With a model, every variant is bound to the same new document and realized, and the
		/// first model becomes current whatever _variant holds. Without one, only the document is
		/// refreshed before the tree is rebuilt from the existing current model.
		/// </summary>
		internal void onDocumentComplete(bool documentWithModel)
		{
			_currentDocument=(IHTMLDocument2)_webBrowser1.Document;
			if(documentWithModel)
			{
				foreach(PageModel model in _models)
				{
					model.doc=_currentDocument;
					model.Realize();
				}
				_currentModel=_models[0];
			}
			Repopulate();
		}

		/// <summary>
		/// Reuses an existing Next Page node. Otherwise a new one is appended after the page's
		/// other children, whereas Repopulate and menuPageMultiple insert it first. It then runs
		/// the Set command on it, so _navigationNode is non-null when menuSetNavigation runs.
		/// </summary>
		internal void SetNavigation()
		{
			if(_navigationNode==null)
			{
				// Needs _currentModel and _pageNode from a prior Repopulate, since neither is
				// checked here.
				_navigationNode=new ElementTreeNode("Next Page",_currentModel.navigationElement, PageElementType.NAVIGATION_ELEMENT); 
				_pageNode.Nodes.Add(_navigationNode);
			}
			selectedNode=_navigationNode;
			menuSetNavigation(null, null);
		}


		/// <summary>
		/// Turns the browser selection into a group element, stores it in the model and adds a
		/// GROUP node directly under the page. A missing selection, a selection with no element, or
		/// an IMG element each only show a message.
		/// </summary>
		internal void AddGroup()
		{
			if(_currentModel==null || _pageNode==null) return;
			// "None" is the MSHTML selection type when nothing is highlighted.
			if(_currentDocument.selection.type != "None")
			{
				scriptChanged = true;
				var element=new PageElement(_currentDocument.selection);
				if (element.element!=null)
				{
					if (element.element.tagName !="IMG")
					{
						element.isGroup=true;
						// Names are cut to at most 25 characters. For example, a 40-character name
						// keeps its first 25, and a 10-character name is unchanged.
						element.name=element.name.Substring(0,Math.Min(element.name.Length,25));
						_currentModel.addElement(element);
						ElementTreeNode gnode = new ElementTreeNode(element.name,element,PageElementType.GROUP);
						_pageNode.Nodes.Add(gnode);
						_pageNode.Expand();
					}
					else
						MessageBox.Show("Cannot add an image as a group.","Add Group",MessageBoxButtons.OK,MessageBoxIcon.Information);
				}
				else
					MessageBox.Show("Cannot add selection as a group.","Add Group",MessageBoxButtons.OK,MessageBoxIcon.Information);
				
			}
			else
				MessageBox.Show("Please make a selection before adding a group.","Add Group",MessageBoxButtons.OK,MessageBoxIcon.Information);
		}

		/// <summary>
		/// Chooses the source in order: the highlighted selection, then the element passed in (the
		/// one under the mouse), which is also highlighted. Any exception on that path is reported
		/// as a field with no text. The result is rejected if null, an image, or without an
		/// element. Otherwise it is named and filed under the page or under a containing group.
		/// </summary>
		internal void AddElement(IHTMLElement currentElement)
		{
			if(_currentModel==null || _pageNode==null) return;
			scriptChanged=true;
			PageElement newelement=null;
			if(_currentDocument.selection.type != "None")
			{
				newelement=PageElement.Create(_currentDocument.selection);
			}
			else if(currentElement!=null)
			{
				try
				{
					newelement=PageElement.Create(currentElement);
					newelement.Select();
				}
				catch(Exception)
				{
					MessageBox.Show("Cannot add this field because it does not contain text.","Add Field",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return;
				}
			}
			else
			{
				MessageBox.Show("Please highlight a field or place mouse over a field.","Add Field",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return;
			}
			if (newelement == null)
			{
				MessageBox.Show("Cannot add data as a field.","Add Field",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return;
			}

			if (newelement.element!=null && newelement.element.tagName=="IMG")
			{
				MessageBox.Show("Cannot add an image as a field.","Add Field",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return;
			}
			// The null case already returned above, so only a missing element reaches this
			// message.
			if(newelement==null || newelement.element==null)
			{
				MessageBox.Show("Field cannot be calculated, please try to highlight and add again.","Add Field",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return;
			}
			newelement.isGroup=false;
			if(newelement.name!=null && newelement.name.Length>0)
				newelement.name=newelement.name.Substring(0,Math.Min(newelement.name.Length,25));
			else newelement.name="Empty field";
			ElementTreeNode etn=new ElementTreeNode(newelement.name,newelement,PageElementType.FIELD);
			System.Windows.Forms.TreeNode parentNode=_pageNode;
			// Only direct children of the page node are tested. When several groups contain the
			// field, the last one in node order is kept.
			foreach(ElementTreeNode node in _pageNode.Nodes)
			{
				if(node.pageElement != null && node.isGroup)
				{
					if(node.pageElement.IsElementInside(etn.pageElement))
					{
						parentNode=node;
					}
				}
			}
			// When no group claimed it, the field goes into the model's top-level list. Otherwise
			// it goes into that group's groupElements, and the tree node follows the same parent.
			if(parentNode.Equals(_pageNode))
			{
				_currentModel.addElement(newelement);
			}
			else
				((ElementTreeNode)parentNode).pageElement.groupElements.Add(newelement);
			parentNode.Nodes.Add(etn);
			parentNode.Expand();
		}

		/// <summary>
		/// Highlights a field in the page without changing the model. The selection is used only
		/// when it and the element under the mouse contain one another; otherwise the hovered
		/// element wins. For example, a selection with nothing under the mouse leaves el null and
		/// shows the "place mouse" message.
		/// </summary>
		internal void SelectElement(IHTMLElement currentElement)
		{
			PageElement myelement=null;
			PageElement el_curr=null;
			PageElement el=null;
			try
			{
				if(_currentDocument.selection.type != "None")
				{
					myelement=PageElement.Create(_currentDocument.selection);
				}
				if(currentElement!=null)
				{
					el_curr = PageElement.Create(currentElement);
				}
				if(myelement!=null && el_curr!=null &&
					(myelement.IsElementInside(el_curr) ||
					el_curr.IsElementInside(myelement)))
				{
					el=myelement;
				}
				else el=el_curr;
				if(el!=null)
					el.Select();
				else
				{
					MessageBox.Show("Please place mouse over a field.","Select Field",MessageBoxButtons.OK,MessageBoxIcon.Information);
					_currentDocument.selection.clear();
				}
			}
			catch(Exception)
			{
				MessageBox.Show("Cannot select a field because it does not contain text.","Select Field",MessageBoxButtons.OK,MessageBoxIcon.Information);
				_currentDocument.selection.clear();
			}
			
		}
		
		/// <summary>
		/// Any button updates selectedNode, so a right click prepares the node whose menu opens
		/// next. Only a left click also highlights the element in the page, and nodes without an
		/// element, such as "*Page", empty the selection instead.
		/// </summary>
		private void onMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TreeNode node=this.GetNodeAt(e.X,e.Y);
			// Compares the exact runtime type name, so only nodes whose class is exactly
			// ElementTreeNode are handled.
			if(node != null && node.GetType().Name == "ElementTreeNode")
			{
				selectedNode=(ElementTreeNode) node;
				this.SelectedNode=selectedNode;
				if(e.Button.Equals(MouseButtons.Left))
				{
					if(selectedNode.pageElement!=null)
					{
						selectedNode.pageElement.Select();
					}
					else 
					{
						_currentDocument.selection.empty();
					}
				}
			}
		}
		
		/// <summary>
		/// Editing is enabled only for FIELD or GROUP nodes, and it is switched on just before
		/// BeginEdit.
		/// </summary>
		private void menuRename(Object sender, System.EventArgs e)
		{
			if(((ElementTreeNode)this.SelectedNode).Is(PageElementType.FIELD) || ((ElementTreeNode)this.SelectedNode).Is(PageElementType.GROUP))
			{
				this.LabelEdit=true;
				this.SelectedNode.BeginEdit();
			}
		}
		/// <summary>
		/// Labels starting with "*" mark fixed placeholder nodes such as "*Page", "*Parse Start" or
		/// "*Anchor 0". Their edit is cancelled and label editing is switched off again.
		/// </summary>
		private void onBeforeLabelEdit(Object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			if(this.SelectedNode.Text.StartsWith("*"))
			{
				e.CancelEdit=true;
				this.LabelEdit=false;
			}
		}

		/// <summary>
		/// The checks run in order, and several can add items to one menu. ROOT gets nothing. PAGE
		/// gets its own items and stops. Record nodes and their direct children get nothing. The
		/// rest add items by each matching type bit.
		/// </summary>
		protected void onMenuPopup(Object sender, System.EventArgs e)
		{
			menu.MenuItems.Clear();
			if(selectedNode!=null)
			{
				if(selectedNode.Is(PageElementType.ROOT)) return;
				if(selectedNode.Is(PageElementType.PAGE))
				{
					
					MenuItem set=new MenuItem("Multiple", new EventHandler(this.menuPageMultiple));
					set.Checked=selectedNode.Is(PageElementType.MULTIPLE);
					menu.MenuItems.Add(set);
					MenuItem variant=new MenuItem("Add Variant",new EventHandler(this.menuAddVariant));
					menu.MenuItems.Add(variant);
					// Removing is offered only while at least two variants exist.
					if(_models.Length>1)
					{
						MenuItem variantremove=new MenuItem("RemoveVariant",new EventHandler(this.menuRemoveVariant));
						menu.MenuItems.Add(variantremove);
					}
					return;
				}
                if (selectedNode.Is(PageElementType.MULTIPLE_RECORD) ||
                    ((ElementTreeNode)selectedNode.Parent).Is(PageElementType.MULTIPLE_RECORD))
                    return;
				if(selectedNode.Is(PageElementType.ANCHOR_CANDIDATE))
				{
					menu.MenuItems.Add("Select As Anchor", new EventHandler(this.menuSelectAnchor));
				}
				if(selectedNode.Is(PageElementType.SELECT_NEXTPAGE_LINK))
				{
					menu.MenuItems.Add("Select As Next Link", new EventHandler(this.menuSelectNavigationLink));
				}
				if(selectedNode.Is(PageElementType.ANCHOR_ELEMENT))
				{
					menu.MenuItems.Add("Set", new EventHandler(this.menuSetAnchor));
				}
				if(selectedNode.Is(PageElementType.MULTIPLE_FIELD))
				{
					menu.MenuItems.Add("Set", new EventHandler(this.menuSetMultiple));
				}
				if(selectedNode.Is(PageElementType.PARSE_START))
				{
					menu.MenuItems.Add("Set Field",new EventHandler(this.menuSetFieldStart));
					menu.MenuItems.Add("Set Text", new EventHandler(this.menuSetTextStart));
				}
				if(selectedNode.Is(PageElementType.PARSE_END))
				{
					menu.MenuItems.Add("Set Field",new EventHandler(this.menuSetFieldEnd));
					menu.MenuItems.Add("Set Text", new EventHandler(this.menuSetTextEnd));
				}
				if(!(selectedNode.Is(PageElementType.GROUP)||selectedNode.Is(PageElementType.FIELD)))
				{
					MenuItem rename=new MenuItem("Rename", new EventHandler(this.menuRename),Shortcut.F2);
					menu.MenuItems.Add(rename);
					rename.Visible=false; //disable Rename
					MenuItem delete=new MenuItem("Remove", new EventHandler(this.menuDelete));
					delete.Visible=false; //disable Remove
					menu.MenuItems.Add(delete);
				}
				// Set is always offered. Rename and Remove appear only on variant 0. Multiple
				// appears when the node already has the bit or its parent is not a group. Parse is
				// offered unless the node is a group or a link, Get Link when a field's element
				// has a link, and anchor items only for direct children of the page.
				if(selectedNode.Is(PageElementType.GROUP) || selectedNode.Is(PageElementType.FIELD))
				{
					menu.MenuItems.Add("Set", new EventHandler(this.menuSet));
					if(_variant==0)
					{
						MenuItem setrename=new MenuItem("Rename", new EventHandler(this.menuRename),Shortcut.F2);
						menu.MenuItems.Add(setrename);
						MenuItem setdelete=new MenuItem("Remove", new EventHandler(this.menuDelete));
						menu.MenuItems.Add(setdelete);
					}
					if(selectedNode.Is(PageElementType.MULTIPLE))
					{
						MenuItem multiple=new MenuItem("Multiple", new EventHandler(this.menuMultiple));
						multiple.Checked=selectedNode.pageElement.isMultiple;
						menu.MenuItems.Add(multiple);
						// An empty record list offers Show, and a filled one offers Hide.
						if (selectedNode.pageElement.multipleElements.Count == 0)
							menu.MenuItems.Add("Show All Multiple", new EventHandler(this.menuShowAllMultiple));
						else
							menu.MenuItems.Add("Hide All Multiple", new EventHandler(this.menuHideAllMultiple));
					}
					else if(!((ElementTreeNode)selectedNode.Parent).Is(PageElementType.GROUP))
					{
						MenuItem multiple=new MenuItem("Multiple", new EventHandler(this.menuMultiple));
						multiple.Checked=selectedNode.pageElement.isMultiple;
						menu.MenuItems.Add(multiple);
					}
                    if (!selectedNode.Is(PageElementType.GROUP) && !selectedNode.Is(PageElementType.LINK))
                    {
                        MenuItem parse = new MenuItem("Parse", new EventHandler(this.menuParse));
                        parse.Checked = selectedNode.Is(PageElementType.PARSE);
                        menu.MenuItems.Add(parse);
                    }
					if(selectedNode.pageElement.hasLink && selectedNode.Is(PageElementType.FIELD))
					{
						MenuItem link=new MenuItem("Get Link", new EventHandler(this.menuLink));
						link.Checked=selectedNode.Is(PageElementType.LINK);
						menu.MenuItems.Add(link);
					}
					if(((ElementTreeNode)selectedNode.Parent).Is(PageElementType.PAGE))
					{
						if(selectedNode.Is(PageElementType.ANCHOR))
						{
							menu.MenuItems.Add("Remove Anchor", new EventHandler(this.menuRemoveAnchor));
						}
						else if(selectedNode.pageElement.element!=null)
						{
							menu.MenuItems.Add("Set Anchor", new EventHandler(this.menuSetAnchor));
						}
					}
				}
				// The Next Page node gets Set, an add or remove anchor toggle, and "Go to 1st
				// page" only while prepareNavigation is set.
				if(selectedNode.Is(PageElementType.NAVIGATION_ELEMENT))
				{
					menu.MenuItems.Add("Set", new EventHandler(this.menuSetNavigation));
					if(selectedNode.Is(PageElementType.ANCHOR))
					{
						menu.MenuItems.Add("Remove Anchor", new EventHandler(this.menuRemoveAnchor));
					}
					else if(selectedNode.pageElement!=null)
					{
						menu.MenuItems.Add("Set Anchor", new EventHandler(this.menuSetAnchor));
					}
					if(prepareNavigation)
					{
						menu.MenuItems.Add("Go to 1st page", new EventHandler(this.menu1stPageGo));
					}
				}
				if(selectedNode.Is(PageElementType.NAVIGATIONLINK_CHILD))
				{
					menu.MenuItems.Add("Go", new EventHandler(this.menuNavigationLinkGo));
				}
			}
		}

		/// <summary>
		/// Rebuilds the node's element from the current selection and carries over the name, group,
		/// anchor, prototype, multiple and parse settings. It swaps the element in the model and
		/// then calls menuRemoveAnchor. Because the copied anchor is what that call finds and
		/// removes, the element always ends up without an anchor.
		/// </summary>
		protected void menuSet(Object sender, System.EventArgs args)
		{
			scriptChanged=true;
			PageElement cur=PageElement.Create(_currentDocument.selection);
			cur=new PageElement(_currentDocument.selection);
			PageElement old=selectedNode.pageElement;
			cur.name=old.name;
			cur.isGroup=old.isGroup;
			cur.anchorElement=old.anchorElement;
			cur.groupElements=old.groupElements;
			cur.prototype=old.prototype;
			cur.isMultiple=old.isMultiple;
			cur.isParse=old.isParse;
			cur.parseDelimiters=old.parseDelimiters;
			cur.isParseStart=old.isParseStart;
			cur.isParseEnd=old.isParseEnd;
			selectedNode.pageElement=cur;
            _currentModel.replaceElement(old, cur);
			menuRemoveAnchor(null,null);
			_variantNode.SetIcon();
		}


		/// <summary>
		/// Drops the prepared-navigation state and sends the browser back to the model's start URL,
		/// with queryUrl reset to it.
		/// </summary>
		protected void menu1stPageGo(Object sender, System.EventArgs args)
		{
			prepareNavigation=false;
			_currentModel.queryUrl = _currentModel.url;
			((Designer)_webBrowser1.FindForm()).NavigateWithModel(_currentModel.url);
		}
		/// <summary>
		/// The model is recalculated and the Designer is flagged and told to navigate with no URL
		/// before the link is clicked. This way those settings are already in place when the click
		/// navigates the page.
		/// </summary>
		protected void menuNavigationLinkGo(Object sender, System.EventArgs args)
		{
			prepareNavigation=true;
			_currentModel.Calculate();
			_currentModel.queryUrl = _currentModel.url;
			((Designer)_webBrowser1.FindForm()).preparingNavigation = true;
			((Designer)_webBrowser1.FindForm()).NavigateWithModel(null);
			selectedNode.pageElement.element.click();
		}
		
		/// <summary>
		/// The chosen candidate becomes the model's next-link filter and its node becomes a plain
		/// link. The Next Page children are then removed, last one first, and rebuilt from the
		/// model's list as "Go" links.
		/// </summary>
		protected void menuSelectNavigationLink(Object sender, System.EventArgs args)
		{
            _currentModel.SetNextElementFilter(selectedNode.pageElement);
			selectedNode.xtype &= ~PageElementType.SELECT_NEXTPAGE_LINK;
			selectedNode.xtype |= PageElementType.NAVIGATIONLINK_CHILD;

            while (_navigationNode.Nodes.Count > 0)
                _navigationNode.Nodes.RemoveAt(_navigationNode.Nodes.Count - 1);
			foreach(PageElement el in _currentModel.nextpageElementsArray)
			{
				// The label is the link's text with line breaks removed; no range or no text gives
				// "Image". For example, "Next\r\n" becomes "Next".
				string name = el.range == null ? "" : el.range.text;
				if(name == null || name == "") 
                    name = "Image";
				else name=name.Replace("\n","").Replace("\r","");
				ElementTreeNode enode=new ElementTreeNode(name, el, PageElementType.NAVIGATIONLINK_CHILD);
				_navigationNode.Nodes.Add(enode);
			}
			_variantNode.SetIcon();
		}

		/// <summary>
		/// Builds the navigation element from the selection with any earlier filter cleared.
		/// NeedNavigationInfo decides whether the listed links are only candidates for the user to
		/// choose from.
		/// </summary>
		protected void menuSetNavigation(Object sender, System.EventArgs args)
		{
			scriptChanged=true;
			PageElement enavigationElement=new PageElement(_currentDocument.selection);
			_currentModel.nextElementFilter=null;
			_currentModel.SetNavigation(enavigationElement);

			bool needToOverideArrays = _currentModel.NeedNavigationInfo();

			if(_currentModel.nextpageElementsArray.Count>0)
			{
                if (_navigationNode == null)
                {
					_pageNode.Nodes.Insert(0,new ElementTreeNode("Next Page",enavigationElement,PageElementType.NAVIGATION_ELEMENT));
					this.Refresh();
				}
				else
				{
					// Clearing drops the old children, including an Anchor node, so the ANCHOR bit
					// is cleared to match.
					_navigationNode.Nodes.Clear();
					_navigationNode.pageElement=enavigationElement;
					_navigationNode.xtype &= ~PageElementType.ANCHOR;
				}
				foreach(PageElement el in _currentModel.nextpageElementsArray)
				{
					string name = el.range == null ? "" : el.range.text;
					if(name == null || name == "") 
						name = "Image";
					else name=name.Replace("\n","").Replace("\r","");
					// Candidates get SELECT_NEXTPAGE_LINK so their menu offers choosing one as the
					// next link; otherwise they get NAVIGATIONLINK_CHILD, whose menu offers Go.
					ElementTreeNode enode=new ElementTreeNode(name, el,needToOverideArrays?PageElementType.SELECT_NEXTPAGE_LINK:PageElementType.NAVIGATIONLINK_CHILD);
					_navigationNode.Nodes.Add(enode);
				}
				_variantNode.SetIcon();
                if (needToOverideArrays)
                {
                    _navigationNode.ExpandAll();
                    // Yes leaves the candidates for the user to pick from. No rebuilds them all as
                    // plain links, so every listed page is used.
                    if (MessageBox.Show("GalroNex needs additional information to calculate next page link.\n\nUnder the Next Page in the map there are several nodes. If you can\nidentify one node that corresponds to the Next link, click Yes, and\nin the context menu of this node select 'Set As Next Link'.\nNext link might be word 'Next' in your language or an arrow.\n\nIf you cannot identify a Next link, click No. GalroNex will\nextract data from all pages listed under Next Page in the map."
                                       , "Set Next Page", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.No)
                    {
                        _navigationNode.Nodes.Clear();
                        foreach (PageElement el in _currentModel.nextpageElementsArray)
                        {
                            string name = el.range == null ? "" : el.range.text;
                            if (name == null || name == "")
                                name = "Image";
                            else name = name.Replace("\n", "").Replace("\r", "");
                            ElementTreeNode enode = new ElementTreeNode(name, el, PageElementType.NAVIGATIONLINK_CHILD);
                            _navigationNode.Nodes.Add(enode);
                        }
                    }
                }
            }
            else if (_currentModel.navigationElement == null ||
                _currentModel.navigationElement.element == null)
			{
				if(_navigationNode!=null)
					_navigationNode.Nodes.Clear();
				MessageBox.Show("Your selection does not appear to have any elements that navigate to the next page. Plese try different selection.", "Set Navigation", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Sets the second instance that defines the repeated record. It becomes the parent
		/// element's prototype unless it is the same element object as the parent's first instance.
		/// </summary>
		protected void menuSetMultiple(Object sender, System.EventArgs args)
		{
			scriptChanged=true;
			PageElement cur=new PageElement(_currentDocument.selection);
			PageElement parent=((ElementTreeNode)selectedNode.Parent).pageElement;
			if(cur.element != parent.element)
			{
				selectedNode.pageElement=cur;
				cur.name=selectedNode.Text;
				parent.prototype=cur;
			}
			else MessageBox.Show("A second instance of multiple element cannot be the same as the first instance.","Set Multiple",MessageBoxButtons.OK,MessageBoxIcon.Information);
		}
		/// <summary>
		/// Delimiter slot 0 holds the start and slot 1 the end. The Field variants build a
		/// PageElement from the selection, and the Text variants build a PageTextElement.
		/// </summary>
		protected void menuSetFieldStart(Object sender, System.EventArgs args)
		{
			scriptChanged=true;
			PageElement cur=new PageElement(_currentDocument.selection);
			cur.isParseStart=true;
			cur.name=selectedNode.Text;
			selectedNode.pageElement=cur;
			((ElementTreeNode)selectedNode.Parent).pageElement.parseDelimiters[0]=cur;
		}
		protected void menuSetFieldEnd(Object sender, System.EventArgs args)
		{
			scriptChanged=true;
			PageElement cur=new PageElement(_currentDocument.selection);
			cur.isParseEnd=true;
			cur.name=selectedNode.Text;
			selectedNode.pageElement=cur;
			((ElementTreeNode)selectedNode.Parent).pageElement.parseDelimiters[1]=cur;
		}
		protected void menuSetTextStart(Object sender, System.EventArgs args)
		{
			scriptChanged=true;
			PageElement cur=new PageTextElement(_currentDocument.selection);
			cur.isParseStart=true;
			cur.name=selectedNode.Text;
			selectedNode.pageElement=cur;
			((ElementTreeNode)selectedNode.Parent).pageElement.parseDelimiters[0]=cur;
		}
		/// <summary>
		/// Of the four delimiter setters, this one alone checks that the selection lies inside the
		/// parsed element, and it returns before changing anything.
		/// </summary>
		protected void menuSetTextEnd(Object sender, System.EventArgs args)
		{
			scriptChanged=true;
			PageElement cur=new PageTextElement(_currentDocument.selection);
			PageElement parent=((ElementTreeNode)selectedNode.Parent).pageElement;
			if(!parent.IsElementInside(cur))
			{
				MessageBox.Show("A parse delimiter must be inside the element. Please select again.","Set Parse delimiter",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return;
			}
			cur.isParseEnd=true;
			cur.name=selectedNode.Text;
			selectedNode.pageElement=cur;
			((ElementTreeNode)selectedNode.Parent).pageElement.parseDelimiters[1]=cur;
		}

        /// <summary>
        /// Tries image anchors first. Several images become "*Anchor n" candidate nodes for the
        /// user to pick. One image is used directly. No images fall back to a text anchor from the
        /// selection, even after the not-unique warning.
        /// </summary>
        protected void menuSetAnchor(Object sender, System.EventArgs args)
        {
            if (_currentDocument.selection.type == "None")
            {
                MessageBox.Show("Please make a selection before setting an anchor.", "Set Anchor", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            scriptChanged = true;

            PageElement anchor = null;
            ElementTreeNode node;

            bool cannotBeUsedAsAnchor;
            ElementArray curArray = PageElement.CreateImageAnchor(_currentDocument.selection, out cannotBeUsedAsAnchor);

            if (cannotBeUsedAsAnchor)
                MessageBox.Show("Cannot use this image as an anchor because the image is not unique on a page.", "Set Anchor",
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);

            if (curArray.Count > 1)
            {
                // The candidates go under the field, also when Set was chosen on its Anchor node.
                TreeNode candidatesNode = selectedNode.Is(PageElementType.ANCHOR_ELEMENT) ? selectedNode.Parent : selectedNode;
                // The candidates are numbered from 0, so three images give "*Anchor 0", "*Anchor
                // 1" and "*Anchor 2".
                for (int i = 0; i < curArray.Count; i++)
                {
                    node = new ElementTreeNode("*Anchor " + i, curArray[i], PageElementType.ANCHOR_CANDIDATE);
                    node.xtype = PageElementType.ANCHOR_CANDIDATE;
                    candidatesNode.Nodes.Add(node);
                }
                candidatesNode.Expand();

                MessageBox.Show("There are several images in your selection. Please select one of them as an anchor.", "Set Anchor",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (curArray.Count == 1)
            {
                anchor = curArray[0];
            }
            else if (curArray.Count == 0)
            {
                anchor = PageElement.CreateTextAnchor(_currentDocument.selection);
            }

            if (anchor != null)
            {
                ElementTreeNode fieldNode;

                if (selectedNode.Is(PageElementType.ANCHOR_ELEMENT))
                    fieldNode = (ElementTreeNode)selectedNode.Parent;
                else
                    fieldNode = selectedNode;

                // AddAnchor reports whether the anchor was accepted. On false, nothing in the tree
                // changes except the variant icon.
                bool worked = fieldNode.pageElement.AddAnchor(anchor);
                if (!worked)
                {
                    MessageBox.Show("Cannot set an anchor: this anchor will not be useful in navigating to the field",
                                    "Set Anchor", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    fieldNode.pageElement.anchorElement.name = "Anchor";
                    fieldNode.xtype |= PageElementType.ANCHOR;

                    fieldNode.SetIcon();

                    // Set on an existing Anchor node only rebinds that node, which avoids a second
                    // Anchor child.
                    if (selectedNode.Is(PageElementType.ANCHOR_ELEMENT))
                    {
                        selectedNode.pageElement = fieldNode.pageElement.anchorElement;
                    }
                    else
                    {
                        node = new ElementTreeNode("Anchor", fieldNode.pageElement.anchorElement, PageElementType.ANCHOR_ELEMENT);
                        fieldNode.Nodes.Add(node);
                        fieldNode.Expand();
                    }
                }
                _variantNode.SetIcon();
            }
        }

        /// <summary>
        /// The selected node is a candidate, and its parent's element receives it as the anchor.
        /// </summary>
        protected void menuSelectAnchor(Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            ElementTreeNode parentNode = (ElementTreeNode)selectedNode.Parent;
            
            bool worked = parentNode.pageElement.AddAnchor(selectedNode.pageElement);
            if (worked)
            {
                // All ANCHOR_CANDIDATE siblings are removed, including the chosen one, once the
                // anchor is accepted, and so is the Anchor node of an anchor it replaces. The loop
                // runs backward so removals don't shift the indexes still to visit.
                for (int i = parentNode.Nodes.Count - 1; i >= 0; i--)
                    if ((((ElementTreeNode)parentNode.Nodes[i]).xtype & (PageElementType.ANCHOR_CANDIDATE | PageElementType.ANCHOR_ELEMENT)) > 0)
                        parentNode.Nodes[i].Remove();

                parentNode.pageElement.anchorElement.name = "Anchor";
                ElementTreeNode node = new ElementTreeNode("Anchor", parentNode.pageElement.anchorElement, PageElementType.ANCHOR_ELEMENT);
                parentNode.xtype |= PageElementType.ANCHOR;
                parentNode.SetIcon();
                parentNode.Nodes.Add(node);
            }
            else MessageBox.Show("Cannot set an anchor: this anchor will not be useful in navigating to the field",
                                    "Set Anchor", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The ANCHOR bit and icon are reset even when the element had no anchor. The element's
        /// anchor is cleared only after its node is removed.
        /// </summary>
        protected void menuRemoveAnchor(Object sender, System.EventArgs args)
        {
            scriptChanged = true;
            PageElement oldanchor = selectedNode.pageElement.anchorElement;
            selectedNode.xtype &= ~PageElementType.ANCHOR;
            selectedNode.SetIcon();
            if (oldanchor != null)
            {
                // Only the child that holds the old anchor element is removed, matched by Equals.
                // Other children stay, parse nodes with no element among them.
                for (int i = selectedNode.Nodes.Count - 1; i >= 0; i--)
                    if (oldanchor.Equals(((ElementTreeNode)selectedNode.Nodes[i]).pageElement))
                    {
                        selectedNode.Nodes[i].Remove();
                        break;
                    }
                selectedNode.pageElement.anchorElement = null;
                _variantNode.SetIcon();
            }
        }
		
		/// <summary>
		/// Removes a field or group from every variant. Other models locate it through
		/// FindMatchingElement, and each match is removed from its own parent list. Confirmation is
		/// asked only when the node has children.
		/// </summary>
		protected void menuDelete(Object sender, System.EventArgs args)
		{
			if(((ElementTreeNode)this.SelectedNode).Is(PageElementType.FIELD) || ((ElementTreeNode)this.SelectedNode).Is(PageElementType.GROUP))
			{
				if(this.SelectedNode.Nodes.Count==0 || MessageBox.Show("All children nodes will be deleted!","Remove",MessageBoxButtons.OKCancel,MessageBoxIcon.Warning) == DialogResult.OK)
				{
					scriptChanged=true;
					foreach(PageModel m in _models)
					{
						if(!m.Equals(_currentModel))
						{
							// When no match is found in a model, that model is left unchanged.
							PageElement pel=m.FindMatchingElement(_currentModel, ((ElementTreeNode)this.SelectedNode).pageElement);
							if(pel!=null) pel.parent.Remove(pel);
						}
					}
					((ElementTreeNode)this.SelectedNode).pageElement.parent.Remove(((ElementTreeNode)this.SelectedNode).pageElement);
					// The model entry is removed before the node, since the element is read
					// through SelectedNode.
					this.SelectedNode.Remove();
					_variantNode.SetIcon();
				}
			}
		}

		/// <summary>
		/// Computes all repeated records, recalculates and realizes the model, then rebuilds the
		/// whole tree so showMultiple adds the record nodes.
		/// </summary>
		protected void menuShowAllMultiple(Object sender, System.EventArgs args)
		{
			Cursor.Current = Cursors.WaitCursor;
			scriptChanged=true;
			selectedNode.pageElement.CalculateAllMultiple();
			_currentModel.Calculate();
			_currentModel.Realize();
			Repopulate();
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Removes only the record nodes and empties the list, without a rebuild, so the next menu
		/// for this node offers Show again.
		/// </summary>
		protected void menuHideAllMultiple(Object sender, System.EventArgs args)
		{
			Cursor.Current = Cursors.WaitCursor;
			scriptChanged=true;
			//remove existing nodes
			for(int i=selectedNode.Nodes.Count-1;i>=0;i--)
			{
				if(((ElementTreeNode)selectedNode.Nodes[i]).Is(PageElementType.MULTIPLE_RECORD))
					selectedNode.Nodes.RemoveAt(i);
			}
			selectedNode.pageElement.multipleElements.Clear();
			Cursor.Current = Cursors.Default;
		}

		protected void menuAddVariant(Object sender, System.EventArgs args)
		{
			((Designer)_webBrowser1.FindForm()).AddVariant();
		}
		protected void menuRemoveVariant(Object sender, System.EventArgs args)
		{
			((Designer)_webBrowser1.FindForm()).RemoveVariant();
		}
		/// <summary>
		/// Toggles the page's MULTIPLE bit together with its Next Page node. Turning it on inserts
		/// the node first, bound to whatever navigation element the model already holds, which may
		/// be null.
		/// </summary>
		protected void menuPageMultiple(Object sender, System.EventArgs args)
		{
			scriptChanged=true;
			if(selectedNode.Is(PageElementType.MULTIPLE))
			{
				// Turning off page Multiple drops the navigation from the model and removes the
				// Next Page node.
				selectedNode.xtype &= ~PageElementType.MULTIPLE;
				_currentModel.SetNavigation(null);
				// Assumes a Next Page node exists whenever the page has the MULTIPLE bit.
				_navigationNode.Remove();
				_navigationNode=null;
			}
			else
			{
						
				selectedNode.xtype |= PageElementType.MULTIPLE;
				_navigationNode=new ElementTreeNode("Next Page",_currentModel.navigationElement,PageElementType.NAVIGATION_ELEMENT);
				selectedNode.Nodes.Insert(0,_navigationNode);
				selectedNode.Expand();
			}
			selectedNode.SetIcon();
		}
		
		/// <summary>
		/// Turning it off removes the record and second-instance nodes. Turning it on adds a
		/// placeholder bound to the current prototype, which may be null, for the Set command
		/// (menuSetMultiple) to fill.
		/// </summary>
		protected void menuMultiple(Object sender, System.EventArgs args)
		{
			scriptChanged=true;
			if(selectedNode.isMultiple)
			{
				selectedNode.isMultiple=false;
				selectedNode.xtype &= ~PageElementType.MULTIPLE;
				for(int i=selectedNode.Nodes.Count-1;i>=0;i--)
				{
					if(((ElementTreeNode)selectedNode.Nodes[i]).Is(PageElementType.MULTIPLE_RECORD) || ((ElementTreeNode)selectedNode.Nodes[i]).Is(PageElementType.MULTIPLE_FIELD))
						selectedNode.Nodes[i].Remove();
				}
			}
			else
			{
				selectedNode.isMultiple=true;
				selectedNode.xtype |= PageElementType.MULTIPLE;
				selectedNode.Nodes.Add(new ElementTreeNode("*Second instance of Multiple",selectedNode.pageElement.prototype,PageElementType.MULTIPLE_FIELD));
				selectedNode.Expand();
			}
			selectedNode.SetIcon();
		}
		/// <summary>
		/// Toggles whether the field yields its link. The element is swapped in place at its index
		/// in the parent list, and both the list and the node point to the new one. When the
		/// element is not found in its parent list, only the icon is refreshed.
		/// </summary>
		protected void menuLink(Object sender, System.EventArgs args)
		{
			scriptChanged=true;
			int index=selectedNode.pageElement.parent.IndexOf(selectedNode.pageElement);
			if(index != -1)//if original parent was foound
			{
				PageElement en;
				if(selectedNode.Is(PageElementType.LINK)) //if we have LINK already, set it to previous underlying element, remove it from LINK
				{
					en=new PageElement(selectedNode.pageElement.range);
					selectedNode.xtype &= ~PageElementType.LINK;
				}
				else
				{
					en=new PageLinkElement(selectedNode.pageElement);
					selectedNode.xtype |= PageElementType.LINK;
					// Turning the link on also calls menuParse, which toggles parse off here
					// because the node had the PARSE bit.
					if(selectedNode.Is(PageElementType.PARSE))
					{
						menuParse(sender,args);
					}
				}
				en.name=selectedNode.pageElement.name;
				selectedNode.pageElement.parent[index]=en;
				selectedNode.pageElement=en;
			}
			selectedNode.SetIcon();
		}
		
		/// <summary>
		/// Turning parse on adds "*Parse Start" and "*Parse End" placeholders with no element,
		/// which the Set Field and Set Text commands fill. Turning it off removes them and
		/// highlights the element again.
		/// </summary>
		protected void menuParse(Object sender, System.EventArgs args)
		{
			scriptChanged=true;
			if(selectedNode.isParse)
			{
				selectedNode.isParse=false;
				selectedNode.xtype &= ~PageElementType.PARSE;
				for(int i=selectedNode.Nodes.Count-1;i>=0;i--)
				{
					// Parse nodes are found by their role, so the "*P Start" and "*P End" nodes
					// rebuilt by showParse go as well as the "*Parse" ones added here.
					if(((ElementTreeNode)selectedNode.Nodes[i]).Is(PageElementType.PARSE_START|PageElementType.PARSE_END)) 
						selectedNode.Nodes[i].Remove();
				}
				selectedNode.pageElement.Select();
			}
			else
			{
				selectedNode.isParse=true;
				selectedNode.xtype |= PageElementType.PARSE;
				selectedNode.Nodes.Add(new ElementTreeNode("*Parse Start",null,PageElementType.PARSE_START));
				selectedNode.Nodes.Add(new ElementTreeNode("*Parse End",null,PageElementType.PARSE_END));
				selectedNode.Expand();
			}
			selectedNode.SetIcon();
		}

		/// <summary>
		/// Start and end are found by the element's isParseStart and isParseEnd flags, not by slot.
		/// Both nodes are added even when a delimiter is missing, and then carry a null element.
		/// </summary>
		private void showParse(PageElement element, ElementTreeNode node)
		{
			if(element.isParse)
			{
				node.xtype |= PageElementType.PARSE;
				node.SetIcon();
				PageElement start=null;
				PageElement end=null;
                foreach (PageElement el in element.parseDelimiters)
                {
                    if (el != null)
                    {
                        if (el.isParseStart) 
                            start = el;
                        
                        if (el.isParseEnd)
                            end = el;
                    }
                }
                node.Nodes.Add(new ElementTreeNode("*P Start", start, PageElementType.PARSE_START));
                node.Nodes.Add(new ElementTreeNode("*P End", end, PageElementType.PARSE_END));
			}
		}

		/// <summary>
		/// Members are always shown as fields, plus LINK when GetLink is true, with their parse
		/// children. A member's own groupElements are not walked.
		/// </summary>
		private void showGroup(PageElement element, ElementTreeNode node)
		{
			if(element.isGroup)
			{
				foreach(PageElement groupItem in element.groupElements)
				{
                    ElementTreeNode enode = new ElementTreeNode(groupItem.name, groupItem, PageElementType.FIELD | (groupItem.GetLink() ? PageElementType.LINK : PageElementType.NONE));
					node.Nodes.Add(enode);
					showParse(groupItem,enode);
				}
			}
		}

		/// <summary>
		/// The prototype node comes first, then the records numbered from 1. For example, three
		/// records named "Row" appear as "Row 1", "Row 2" and "Row 3". Each record node then gets
		/// MULTIPLE_CHILD through PropagateType.
		/// </summary>
		private void showMultiple(PageElement element, ElementTreeNode node)
		{
			if(element.isMultiple)
			{
				node.xtype |= PageElementType.MULTIPLE;
                node.SetIcon();
				if(element.prototype!=null)
				{
					ElementTreeNode prototypenode=new ElementTreeNode(element.prototype.name,element.prototype,PageElementType.MULTIPLE_FIELD);
					node.Nodes.Add(prototypenode);
					showGroup(element.prototype, prototypenode);
				}
				if(element.multipleElements!=null)
				{
					int index=0;
					ElementTreeNode enode;
					foreach(PageElement el in element.multipleElements)
					{
						index++;
						enode=new ElementTreeNode(el.name+" "+index,el,PageElementType.MULTIPLE_RECORD);
						node.Nodes.Add(enode);
						showGroup(el, enode);
						enode.PropagateType(PageElementType.MULTIPLE_CHILD);
					}
				}
			}
		}

		/// <summary>
		/// Adds an Anchor child and sets the ANCHOR bit only when the element has an anchor.
		/// </summary>
		private void showAnchor(PageElement element, ElementTreeNode node)
		{
			if(element.anchorElement != null)
			{
				ElementTreeNode anchornode=new ElementTreeNode("Anchor",element.anchorElement, PageElementType.ANCHOR_ELEMENT);
				node.Nodes.Add(anchornode);
				node.xtype |= PageElementType.ANCHOR;
			}
		}

		/// <summary>
		/// Discards every node and rebuilds them from _currentModel, drawing once between
		/// BeginUpdate and EndUpdate. With no model it returns before BeginUpdate and leaves an
		/// empty tree.
		/// </summary>
		public void Repopulate()
		{
			this.Nodes.Clear();
			if(_currentModel==null) return;
			
			this.BeginUpdate();
			// The page node starts with MULTIPLE when the model has a navigation element, so the
			// page menu shows Multiple as checked.
			_pageNode=new ElementTreeNode("*Page", null, PageElementType.PAGE | (_currentModel.navigationElement!=null ? PageElementType.MULTIPLE : PageElementType.NONE));
			_variantNode=_pageNode;
			_pageNode.model=_currentModel;
			
			this.Nodes.Add(_pageNode);
			// Resetting it keeps handlers from touching a Next Page node from the previous tree.
			_navigationNode=null;
			if(_currentModel.navigationElement!=null)
			{
				_navigationNode=new ElementTreeNode("Next Page",_currentModel.navigationElement,PageElementType.NAVIGATION_ELEMENT);
				_pageNode.Nodes.Insert(0,_navigationNode);
				if(_currentModel.nextpageElementsArray!=null)
				{
					foreach(PageElement el in _currentModel.nextpageElementsArray)
					{
						string name = el.range == null ? "" : el.range.text;
						if(name == null || name == "") 
                            name = "Image";
						else name=name.Replace("\n","").Replace("\r","");
						_navigationNode.Nodes.Add(new ElementTreeNode(name, el,PageElementType.NAVIGATIONLINK_CHILD));
					}
				}
				if(_currentModel.navigationElement.anchorElement !=null)
				{
					_navigationNode.Nodes.Add(new ElementTreeNode("Anchor",_currentModel.navigationElement.anchorElement, PageElementType.ANCHOR_ELEMENT));
					_navigationNode.xtype |= PageElementType.ANCHOR;
				}
			}
			// Each element's children come in a fixed order: group members, multiple records,
			// parse delimiters, then the anchor.
			foreach(PageElement el in _currentModel.elements)
			{
				ElementTreeNode enode=new ElementTreeNode(el.name,el, (el.isGroup ? PageElementType.GROUP : PageElementType.FIELD) | (el.GetLink() ? PageElementType.LINK : PageElementType.NONE));
				_pageNode.Nodes.Add(enode);
				showGroup(el,enode);
				showMultiple(el,enode);
				showParse(el,enode);
				showAnchor(el,enode);
			}
			_pageNode.ExpandAll();
			this.EndUpdate();
		}

		private void InitializeComponent()
		{
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ElementTreeView_KeyDown);
		}

		/// <summary>
		/// The Delete key runs the Remove command only while label editing is off. Label editing
		/// stays on after Rename until something switches it off.
		/// </summary>
		public void ElementTreeView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Delete && !this.LabelEdit)
			{
				menuDelete(null, null);
			}
		}

		/// <summary>
		/// Each value is a distinct bit, so one node's xtype can hold several roles at once. Roles
		/// are added with | and dropped with &amp; ~. For example, a field that yields its link has
		/// FIELD | LINK = 2 + 65536 = 65538.
		/// </summary>
		private static class PageElementType
		{
			public const long NONE = 0L;
			public const long ROOT = 1L;
			public const long FIELD = 2L;
			public const long GROUP = 4L;
			public const long MULTIPLE = 8L;
			public const long MULTIPLE_RECORD = 16L;
			public const long MULTIPLE_CHILD = 32L;
			public const long PARSE = 64L;
			public const long PARSE_START = 128L;
			public const long PARSE_END = 256L;
			public const long ANCHOR = 512L;
			public const long ANCHOR_ELEMENT = 1024L;
			public const long ANCHOR_CANDIDATE = 2048L;
			public const long NAVIGATION_ELEMENT = 4096L;
			public const long NAVIGATIONLINK_CHILD = 8192L;
			public const long MULTIPLE_FIELD = 16384L;
			public const long PAGE = 32768L;
			public const long LINK = 65536L;
			public const long SELECT_NEXTPAGE_LINK = 131072L;
		}
	}
}
