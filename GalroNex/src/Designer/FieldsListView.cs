/*
 * Shows the elements of a PageModel as rows of a details-view list, with the name in the first
 * column and one or more value columns. Assigning PageModel rebuilds the list through Repopulate,
 * which builds each row with CreateItem and adds value columns as more values appear. Each row's
 * Tag holds the PageElement it shows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalroNex.Common;

namespace GalroNex.Designer
{
    /// <summary>
    /// Summary description for FieldsListView.
    /// </summary>
    public class FieldsListView : ListView
    {
        PageModel pageModel;
        public PageModel PageModel
        {
            get { return pageModel; }
            set
            {
                pageModel = value;
                Repopulate();
            }
        }

        public FieldsListView()
        {
            View = View.Details;
            GridLines = true;
            HeaderStyle = ColumnHeaderStyle.Nonclickable;

            AfterLabelEdit+=new LabelEditEventHandler(this.onAfterLabelEdit);
        }

        /// <summary>
        /// Removes only the rows; the columns stay until Repopulate rebuilds them.
        /// </summary>
        public void Clear()
        {
            this.Items.Clear();
        }

        /// <summary>
        /// Names a group child "parent.child". A single element, or a multiple one with no entries,
        /// gets one value cell; otherwise each entry adds a cell, in order.
        /// </summary>
        protected ListViewItem CreateItem(PageElement parent, PageElement element)
        {
            ListViewItem item;
            string valueText;
            if(parent==null)
                item = new ListViewItem(element.name);
            else
                item = new ListViewItem(parent.name+"."+element.name);
            try
            {
                if(!element.isMultiple||element.multipleElements==null||element.multipleElements.Count==0)
                {
                    valueText = element.text;
                    item.SubItems.Add(valueText); 
                }
                else
                {
                    foreach(PageElement item1 in element.multipleElements)
                    {
                        valueText = item1.text;
                        item.SubItems.Add(valueText); 
                    }
                }
            }
            catch(System.Runtime.InteropServices.COMException)
            {
                // gets exception when window status changes
            }
            item.ImageIndex=0;
            return item;
        }

        /// <summary>
        /// Does nothing without a model. Otherwise it clears rows and columns and starts again with
        /// Name and one value column.
        /// </summary>
        public void Repopulate()
        {
            if(pageModel==null)
                return;
            this.Items.Clear();
            this.Columns.Clear();
            this.Columns.Add("Name", 200, HorizontalAlignment.Center);
            this.Columns.Add("Value 1", 200, HorizontalAlignment.Left);

			ListViewItem item;

            foreach(PageElement element in pageModel.elements)
            {
				if(!element.isGroup)
				{
					item  = CreateItem(null, element);
					item.UseItemStyleForSubItems=false;
					item.Tag  = element;
					if(element.isMultiple)
					{
						// SubItems counts the name cell too, so an element with 3 values has 4
						// sub-items. With 2 columns present, the loop adds Value 2 and Value 3.
						int count = this.Columns.Count;
						for(int z=0; z<item.SubItems.Count-count; z++)
							this.Columns.Add("Value "+(z+count), 150, HorizontalAlignment.Left);
					}
					this.Items.Add(item);
					continue;
				}

				if(element.isMultiple)
				{
					if(element.multipleElements!=null && element.multipleElements.Count>0)
					{
						// add groups
						int j=0;
						// index is where the first group's rows will start, so that later groups
						// can find those rows.
						int index = this.Items.Count;
						int count = this.Columns.Count;
						// One column per group plus the name column: with 3 groups and 2 columns
						// present, the loop adds Value 2 and Value 3.
						for(int z=0; z<(element.multipleElements.Count+1-count);z++)
							this.Columns.Add("Value "+(z+count), 200, HorizontalAlignment.Left);

						foreach(PageElement group in element.multipleElements)
						{
							if(j==0)
							{	// first group
								foreach(PageElement childElement in group.groupElements)
								{
									item  = CreateItem(element, childElement);
									item.UseItemStyleForSubItems=false;
									item.Tag  = childElement;
									this.Items.Add(item);
								}
							}
							else
							{	//other groups
								// Later groups add their values by position, so the i-th child
								// lands on the row made for the i-th child of the first group.
								int i=0;
								foreach(PageElement childElement in group.groupElements)
								{
									string valueText = childElement.text; // may throw exception if the element removed
									this.Items[index+i].SubItems.Add(valueText);
									i++;
								}
							}
							j++;
						}
						continue;
					}
				}

				// A group that is not multiple, or a multiple one with no entries, lists its own
				// child elements, one row each.
				foreach(PageElement childElement in element.groupElements)
				{
					item  = CreateItem(element, childElement);
					item.UseItemStyleForSubItems=false;
					item.Tag  = childElement;
					this.Items.Add(item);
				}
            }
        }

        private void onAfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // Tag holds the PageElement, so editing the label renames the element itself. A
            // cancelled edit has no label.
            if(e.Label==null)
                return;
            PageElement item = (PageElement)Items[e.Item].Tag;
            item.name = e.Label;
        }
        
		/// <summary>
		/// Shows the text of the row under the cursor as a tooltip on the list, using a new ToolTip
		/// each time.
		/// </summary>
		private void listViewFields_MouseHover(object sender, System.EventArgs e)
		{
			Point p = PointToClient(Cursor.Position);
            
			ListViewItem item = GetItemAt(p.X, p.Y);

			if( item != null)
			{

				ToolTip toolTip = new ToolTip();
				toolTip.RemoveAll();
				toolTip.SetToolTip(this, item.Text);
				toolTip.AutoPopDelay = 2000;
			}
		}

		private void listViewFields_MouseLeave(object sender, System.EventArgs e)
		{
		}

		private void InitializeComponent()
		{
			this.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.SelectedIndexChanged += new System.EventHandler(this.FieldsListView_SelectedIndexChanged);
		}

		private void FieldsListView_SelectedIndexChanged(object sender, EventArgs e)
		{
		}
    }
}
