/*
 * Edits the rows of the Filter table of a FilterDataSet in a DataGrid. Each row pairs a field with
 * an operation and a value, plus a Numeric flag and an AND/OR operator that sits in a zero-width
 * first column. Init binds the table and, once per grid, builds the table style and lays combo
 * boxes over the name and operation cells. OnGotFocus records the cell being edited and fills the
 * matching combo, and OnComboLeave writes the combo text back to that cell. Filter_ColumnChanging
 * checks values as they change, and Save drops incomplete rows before writing the data set as XML.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using GalroNex.Common;
using FilterDataTable = GalroNex.Common.FilterDataSet.FilterDataTable;
using FilterRow = GalroNex.Common.FilterDataSet.FilterRow;
using System.IO;

namespace GalroNex.Designer
{
    /// <summary>
    /// Summary description for FilterGrid.
    /// </summary>
    public partial class FilterGrid : DataGrid
    {
		FilterDataTable filterTable;
		DataGridBoolColumn colNumeric;
		DataGridTextBoxColumn colName;
		DataGridTextBoxColumn colOperation;
		DataGridTextBoxColumn colValue;
		ComboBox comboOperation;
		ComboBox comboName;
        /// <summary>
        /// The cell that last got focus; OnGotFocus sets it and OnComboLeave uses it to know where
        /// the combo text goes.
        /// </summary>
        int      currentCol =0 , currentRow=0  ;
        string[] fields;
		Point    eventArgsLocation;
		private System.Data.DataSet dataSet;
        string operator1 = "OR";
        
        /// <summary>
        /// Setting it rewrites the operator of every existing row, so all rows share one AND/OR
        /// value, and rows added later take it too.
        /// </summary>
        public string Operator
        {
            get{ return operator1; }
            set
            {
                operator1 = value;
                if(filterTable!=null)
                    foreach(FilterRow row in filterTable)
                    {
                        row.Operator=operator1;
                    }
            } 
        }

		/// <summary>
		/// Setting it also picks up the Filter table and, when that table has rows, takes the
		/// operator from the first row.
		/// </summary>
		public System.Data.DataSet Data
		{
			get{return dataSet;}
			set
			{
				dataSet = value;
                if(dataSet!=null)
                {
                    filterTable = (dataSet.Tables["Filter"] as FilterDataTable);
                    if(filterTable.Rows.Count>0)
                        operator1=((FilterRow)filterTable.Rows[0]).Operator;
                }
			}
		}

		/// <summary>
		/// Setting it brings the rows in line with the names: rows for names no longer present are
		/// deleted, and each name without a row gets a blank one. The grid is enabled only when at
		/// least one name is given.
		/// </summary>
		public string[] Fields
		{
			get {return fields;}
			set 
			{
				fields = value;
                if(filterTable!=null && fields!=null)
                {
                    // Runs backwards because Delete removes a row that was added and not yet
                    // accepted, which would shift the later indices.
                    for(int i = filterTable.Rows.Count-1;i>=0;i--)
                    {
                        FilterRow row = (FilterRow)filterTable.Rows[i];
                        bool flag = false;
                        foreach(string name in fields)
                        {
                            if(row.FieldName == name)
                            {
                                flag = true;
                                break;
                            }
                            else if(row.FieldName==name.Replace(" - multiple", ""))
                            {
                                flag = true;
                                // A row for "Prices" matches the field "Prices - multiple" and is
                                // renamed to it, keeping its operation and value.
                                row.FieldName = name;
                                break;
                            }
                        }
                        if(!flag)
                            row.Delete();
                    }

                    bool found;
                    foreach(string name in fields)
                    {
                        found = false;
                        foreach(FilterRow row in filterTable.Rows)
                        {
                            if(name==row.FieldName)
                            {
                                found=true;
                                break;
                            }
                        }
                        if(!found)
                            filterTable.AddFilterRow(operator1, false, name, "", "");
                    }
                }

                this.Enabled = fields!=null && fields.Length>0;
			}  
		}

		public FilterGrid()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.AllowNavigation = false;
			this.AllowSorting = false;
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.onMouseUp);
			this.SizeChanged += new System.EventHandler(this.OnSizeChanged);
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
		}

		/// <summary>
		/// Starts a new FilterDataSet with one blank row per known field, using the current
		/// operator, then binds it.
		/// </summary>
		public void Init()
		{
			dataSet = new FilterDataSet();
			filterTable  = (dataSet.Tables["Filter"] as FilterDataTable);
            if(fields!=null)
                foreach(string name in fields)
                    filterTable.AddFilterRow(operator1, false, name, "", "");

			Init(dataSet);
            this.Enabled = fields!=null && fields.Length>0;
		}

		/// <summary>
		/// Stores the names directly, without the row syncing that the Fields setter does, before
		/// binding ds.
		/// </summary>
		public void Init(System.Data.DataSet ds, string[] fieldNames)
		{
			fields = fieldNames;
			
			Init(ds);
            this.Enabled = fieldNames!=null && fieldNames.Length>0;
		}

		public void Init(System.Data.DataSet ds)
		{
			Data = ds;
			ds.Tables["Filter"].ColumnChanging+=new DataColumnChangeEventHandler(Filter_ColumnChanging);

			// Bind to table "Filter" of the dataSet
			this.SetDataBinding(Data, "Filter");

			// The style, menu and combo boxes are built only the first time; later calls just
			// rebind the data.
			if(!this.TableStyles.Contains("Filter"))
			{
				this.ContextMenu =new ContextMenu();
				MenuItem mitem = new MenuItem("Remove row", new EventHandler(this.OnDeleteRow));
				this.ContextMenu.MenuItems.Add(mitem);
                    
				DataGridTableStyle cSheet = new DataGridTableStyle();
				cSheet.MappingName          = filterTable.TableName;

				this.TableStyles.Add(cSheet);
				cSheet.RowHeadersVisible = false;
				cSheet.AllowSorting = false;
				cSheet.PreferredRowHeight = 22;

				//GridColumnStylesCollection that contains GridColumnStyles
				GridColumnStylesCollection cols 
					= this.TableStyles[0].GridColumnStyles; 

				// Column order is operator, Numeric, field name, operation, value; the operator
				// column gets zero width, so it is not shown.
				cols[1].Width = 60 ; // Numeric column
				cols[2].Width = 220 ; // name
				cols[3].Width = 150 ; // Operation
				cols[4].Width = 150 ; // value
				cols[0].Width = 0 ; // AND / OR 

				comboName = new ComboBox();
                          
				comboName.Cursor   = System.Windows.Forms.Cursors.Arrow;
				comboName.DropDownStyle = ComboBoxStyle.DropDownList;
				comboName.Dock          = DockStyle.Fill;
                          
				comboOperation = new ComboBox();
                          
				comboOperation.Cursor   = System.Windows.Forms.Cursors.Arrow;
				comboOperation.DropDownStyle = ComboBoxStyle.DropDownList;
				comboOperation.Dock          = DockStyle.Fill;
				comboOperation.KeyDown+=new KeyEventHandler(ComboKeyDown);
                          
				// The casts rely on that same order: column 1 is the bool Numeric column and
				// columns 2 to 4 are text columns.
				colNumeric = (DataGridBoolColumn)this.TableStyles[0].GridColumnStyles[1];
				colName = (DataGridTextBoxColumn)this.TableStyles[0].GridColumnStyles[2];
				colOperation = (DataGridTextBoxColumn)this.TableStyles[0].GridColumnStyles[3];
				colValue = (DataGridTextBoxColumn)this.TableStyles[0].GridColumnStyles[4];
                          
                          
				colNumeric.AllowNull     = false;

				// Placing each combo inside the column's edit text box makes the combo cover the
				// cell while it is edited.
				colName.TextBox.Controls.Add(comboName);
				colOperation.TextBox.Controls.Add(comboOperation);

				comboName.Leave        += new EventHandler(OnComboLeave);
				comboOperation.Leave   += new EventHandler(OnComboLeave);
	
				colName.TextBox.GotFocus  += new EventHandler(OnGotFocus);
				colOperation.TextBox.GotFocus  += new EventHandler(OnGotFocus);
				colValue.TextBox.GotFocus   += new EventHandler(OnGotFocus);

                this.Enabled = fields!=null && fields.Length>0;
			}
		}

		public void Clear()
		{
			filterTable.Rows.Clear();
		}

        #region event handlers
    
        /// <summary>
        /// Records the cell being edited and prepares the combo box for it.
        /// </summary>
        private void OnGotFocus(object o, EventArgs e)
		{
			currentCol  = base.CurrentCell.ColumnNumber;
			currentRow = base.CurrentCell.RowNumber;

			// Editing the grid's empty new-row line first adds a real blank row, so the combo text
			// has a row to go to.
			if(currentRow==filterTable.Rows.Count)
			{
				filterTable.AddFilterRow(operator1, false, "", "", "");
                ((FilterRow)filterTable.Rows[filterTable.Count-1]).Numeric = false;
			}

			if(currentRow<filterTable.Rows.Count)
			{
				// fill combo name values from fields collection
				if(currentCol==2) // name column
				{
					comboName.Items.Clear();
					if(fields!=null)
						comboName.Items.AddRange(fields);

					// set combo box selection to current column value
					int index=comboName.FindStringExact((string)((FilterRow)filterTable.Rows[currentRow])[currentCol]);
					if(index!=-1)
						comboName.SelectedIndex = index;

					comboName.BringToFront();
					comboName.Focus();
				}
				else if(currentCol==3) // operation column
				{
					// The operations offered depend on the Numeric flag: comparisons for numeric
					// fields, text matching otherwise. The empty entry lets the operation be
					// cleared.
					if((bool)filterTable.Rows[base.CurrentCell.RowNumber]["Numeric"])
					{
						comboOperation.Items.Clear();
						comboOperation.Items.AddRange(new string[] { "", "Greater Than", "Less Than", "Equal", "Changed" });
					}
					else
					{
						comboOperation.Items.Clear();
						comboOperation.Items.AddRange(new string[] { "", "Contains", "Doesn't Contain", "Changed" });
					}

					// Only fields whose name ends in " - multiple" offer filtering on items that
					// appear or disappear.
					if(((string)filterTable.Rows[base.CurrentCell.RowNumber]["FieldName"]).EndsWith(" - multiple"))
					{
						comboOperation.Items.AddRange(new string[] { "New Items", "Removed Items" });
					}

					int index=comboOperation.FindStringExact((String)((FilterRow)filterTable.Rows[currentRow])[currentCol]);
					if(index!=-1)
						comboOperation.SelectedIndex = index;

                    
					comboOperation.BringToFront();
					comboOperation.Focus();
				}
			}
		}

		/// <summary>
		/// Runs before a cell value is stored and can replace e.ProposedValue. In ItemArray, index
		/// 1 is Numeric, 3 is Operation and 4 is Value.
		/// </summary>
		private void Filter_ColumnChanging(object sender, System.Data.DataColumnChangeEventArgs e)
		{
			if(e.Column.ColumnName.Equals("Value"))
			{
                try
                {
                    if((bool)e.Row.ItemArray[1] && !PageElement.IsValidInteger((string)e.ProposedValue))
				    {
					    // A non-integer value on a numeric row, such as "12a", is replaced by an
					    // empty value and a message is shown.
					    e.ProposedValue = "";
					    MessageBox.Show("Value must be integer for a numeric field.", "Validation", MessageBoxButtons.OK, MessageBoxIcon.Error);
				    }

				    if(((string)e.Row.ItemArray[3]=="Changed"
					    || (string)e.Row.ItemArray[3]  == "New Items"
					    || (string)e.Row.ItemArray[3] == "Removed Items")
					    && (string)e.ProposedValue!="")
				    {
					    e.ProposedValue = "";
					    MessageBox.Show("Value is not required for this operation.", "Validation", MessageBoxButtons.OK, MessageBoxIcon.Error);
				    }
                }
                catch(System.InvalidCastException)
                {	//happens when the user enters incorrect value
                }
			}
			else if(e.Column.ColumnName.Equals("Numeric"))
			{
				// Switching a row to numeric while its value is not an integer clears that value.
				if((bool)e.ProposedValue && !PageElement.IsValidInteger((string)e.Row.ItemArray[4]))
					((FilterRow)e.Row).Value="";
			}
			else if(e.Column.ColumnName.Equals("Operation"))
			{
				// Changed, New Items and Removed Items take no value, so any value is cleared.
				if((string)e.ProposedValue=="Changed"
					|| (string)e.ProposedValue=="New Items"
					|| (string)e.ProposedValue=="Removed Items")
					((FilterRow)e.Row).Value="";
			}
		}
        
		/// <summary>
		/// Gives the last column whatever width is left. Widths 0, 60, 220, 150 and 150 sum to 580,
		/// so a 700-pixel grid makes the value column 150 + 700 - 580 - 4 = 266.
		/// </summary>
		private void ResizeColumns()
		{
			if(base.TableStyles.Count>0)
			{
				GridColumnStylesCollection Cols = base.TableStyles[0].GridColumnStyles;
				int dif = 0;
				for(int i = 0 ; i<Cols.Count; i++)
					dif+=Cols[i].Width;

				Cols[Cols.Count-1].Width = Cols[Cols.Count-1].Width + base.Size.Width - dif-4;
			}
		}

		/// <summary>
		/// When the combo loses focus, writes its text into the cell that OnGotFocus recorded.
		/// </summary>
		private void OnComboLeave(object sender, System.EventArgs args)
		{
			if(currentRow<filterTable.Rows.Count)
				filterTable.Rows[currentRow][currentCol] = ((ComboBox)sender).Text;
		}

		/// <summary>
		/// Removes the row under the stored point eventArgsLocation outright rather than marking it
		/// deleted. A point outside the data rows removes nothing.
		/// </summary>
		private void OnDeleteRow(object sender, EventArgs e) 
		{
			// only delete selected
			DataGrid.HitTestInfo hti=this.HitTest(eventArgsLocation);
			int row=hti.Row;

			if(row>=0 && row<filterTable.Rows.Count)
				filterTable.Rows.RemoveAt(row);
		}

		private void OnSizeChanged(object sender, EventArgs e)
		{
			ResizeColumns();
		}

		/// <summary>
		/// Alt+Down opens the combo's drop-down list.
		/// </summary>
		private void ComboKeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode==Keys.Down && e.Alt)
			{
				((ComboBox)sender).DroppedDown=true;
			}
		}

		/// <summary>
		/// Incomplete rows are dropped first. If none remain, an existing file is deleted instead
		/// of written, so no empty filter is left behind.
		/// </summary>
		public void Save(string fileName)
		{
            RemoveEmptyRows();

            if (filterTable.Rows.Count > 0)
            {
                dataSet.WriteXml(fileName);
            }
            else if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
		}

		/// <summary>
		/// Moving the current cell down and back ends the edit in progress, so its text is in the
		/// row before the check. Row numbers in the message start at 1.
		/// </summary>
		public bool Validate()
		{
			base.CurrentCell= new DataGridCell(base.CurrentCell.RowNumber+1,base.CurrentCell.ColumnNumber);
			base.CurrentCell= new DataGridCell(base.CurrentCell.RowNumber-1,base.CurrentCell.ColumnNumber);
			
			int rowNum=0;
			foreach(FilterRow row in filterTable)
			{
				rowNum++;
				if(row.Numeric && !PageElement.IsValidInteger(row.Value.Trim()) )
				{
					MessageBox.Show("Value must be integer for a numeric field in a row "+rowNum, "Validation", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// A top-level field's name is renamed whole. In "group.element" names, isGroup renames the
		/// part before the dot, otherwise the part after it.
		/// </summary>
		public void RenameElement(string oldName, string newName, bool isGroup)
		{
			string[] name;

            foreach(FilterRow row in filterTable.Rows)
			{
				// For group "Prices" renamed to "Costs", "Prices.Amount" becomes "Costs.Amount".
				// Names with more than one dot are left alone.
				name = row.FieldName.Split('.');
				if(name.Length==1 && !isGroup && name[0]==oldName)
					row.FieldName = newName;
				else if(name.Length==2)
				{
					if(isGroup)
					{
						if(name[0]==oldName)
						{
							row.FieldName = newName+"."+name[1];
						}
					}
					else
					{
						if(name[1]==oldName)
						{
							row.FieldName = name[0]+"."+newName;
						}
					}
				}
			}
		}

		/// <summary>
		/// Deletes rows with no operation, and rows whose operation needs a value but has none. For
		/// example, "Contains" with a blank value is deleted, while "Changed" with a blank value
		/// stays.
		/// </summary>
		public void RemoveEmptyRows()
		{
			for(int i = filterTable.Rows.Count-1;i>=0;i--)
			{
				FilterRow row = (FilterRow)filterTable.Rows[i];
                if (row.Operation == null || row.Operation.Trim().Length == 0
                    || (row.Operation != "Changed" && row.Operation != "New Items" && row.Operation != "Removed Items"
                        && (row.Value == null || row.Value.Trim().Length == 0)
                    )
                )
                    row.Delete();                    
			}
		}

        /// <summary>
        /// True only when every character is a digit 0 to 9, so an empty string counts as numeric
        /// and a minus sign does not.
        /// </summary>
        private bool IsNumeric(string str)
        {
            char[] chars = str.ToCharArray();
            foreach (char c in chars)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }
		#endregion

    }
}
