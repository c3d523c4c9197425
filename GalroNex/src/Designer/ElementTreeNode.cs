using System;
using System.Windows.Forms;
using GalroNex.Common;

namespace GalroNex.Designer
{
	public partial class ElementTreeView
	{
		/// <summary>
		/// A node of the mapping tree: a label, the page element it shows and its roles
		/// (PageElementType flags).
		/// </summary>
		public class ElementTreeNode : TreeNode
		{
			public PageElement pageElement;
			public long xtype;
			public PageModel model;

			public ElementTreeNode(string text, PageElement pageElement, long xtype) : base(text)
			{
				this.pageElement = pageElement;
				this.xtype = xtype;
				SetIcon();
			}

			public bool isGroup
			{
				get { return pageElement != null && pageElement.isGroup; }
			}

			public bool isMultiple
			{
				get { return pageElement != null && pageElement.isMultiple; }
				// An element that is no longer multiple keeps no instances.
				set { pageElement.isMultiple = value; if (!value) pageElement.multipleElements.Clear(); }
			}

			public bool isParse
			{
				get { return pageElement != null && pageElement.isParse; }
				set { pageElement.isParse = value; }
			}

			public bool Is(long type)
			{
				return (xtype & type) != 0;
			}

			/// <summary>
			/// The icon follows the node's strongest role: the tree's image list holds one image per
			/// role, in the order below.
			/// </summary>
			public void SetIcon()
			{
				int index = 0;
				if (Is(PageElementType.PAGE)) index = 1;
				else if (Is(PageElementType.GROUP)) index = 2;
				else if (Is(PageElementType.NAVIGATION_ELEMENT) || Is(PageElementType.NAVIGATIONLINK_CHILD) || Is(PageElementType.SELECT_NEXTPAGE_LINK)) index = 3;
				else if (Is(PageElementType.ANCHOR_ELEMENT) || Is(PageElementType.ANCHOR_CANDIDATE)) index = 4;
				else if (Is(PageElementType.LINK)) index = 5;
				else if (Is(PageElementType.PARSE_START) || Is(PageElementType.PARSE_END)) index = 6;
				ImageIndex = index;
				SelectedImageIndex = index;
			}

			/// <summary>
			/// Adds the flag to every node below this one.
			/// </summary>
			public void PropagateType(long type)
			{
				foreach (ElementTreeNode node in Nodes)
				{
					node.xtype |= type;
					node.PropagateType(type);
				}
			}
		}

		private void onAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			this.LabelEdit = false;
			// A null label means the edit ended with no change; an empty name is refused the same way.
			if (string.IsNullOrEmpty(e.Label))
			{
				e.CancelEdit = true;
				return;
			}
			ElementTreeNode node = (ElementTreeNode)e.Node;
			string oldName = node.pageElement.name;
			// The same element in the other variants is renamed too, while the old name still finds it.
			foreach (PageModel m in _models)
			{
				if (!m.Equals(_currentModel))
				{
					PageElement pel = m.FindMatchingElement(_currentModel, node.pageElement);
					if (pel != null) pel.name = e.Label;
				}
			}
			node.pageElement.name = e.Label;
			// The shown instances of a multiple hold copies of the names: they and their nodes follow.
			ElementTreeNode owner = node.isMultiple ? node : node.Parent as ElementTreeNode;
			if (owner != null && owner.pageElement != null)
			{
				int field = owner == node ? -1 : owner.pageElement.groupElements.IndexOf(node.pageElement);
				int n = 0;
				foreach (ElementTreeNode record in owner.Nodes)
					if (record.Is(PageElementType.MULTIPLE_RECORD))
					{
						n++;
						if (field < 0)
							record.Text = (record.pageElement.name = e.Label) + " " + n;
						else
						{
							record.pageElement.groupElements[field].name = e.Label;
							record.Nodes[field].Text = e.Label;
						}
					}
			}
			((Designer)_webBrowser1.FindForm()).GetFilterGrid().RenameElement(oldName, e.Label, node.isGroup);
			scriptChanged = true;
		}
	}
}
