using System;
using System.Collections;
using System.Data;

namespace GalroNex.Common
{
	/// <summary>
	/// Typed DataSet of a script's filter: one table "Filter" with the columns 0 Operator,
	/// 1 Numeric, 2 FieldName, 3 Operation, 4 Value. FilterGrid binds to it and saves it with
	/// WriteXml; ReadXml into a new FilterDataSet reads a saved filter back.
	/// </summary>
	public class FilterDataSet : DataSet
	{
		public FilterDataSet()
		{
			this.DataSetName = "FilterDataSet";
			this.Tables.Add(new FilterDataTable());
		}

		public class FilterDataTable : DataTable, IEnumerable
		{
			public FilterDataTable() : base("Filter")
			{
				this.Columns.Add("Operator", typeof(string));
				// A row added through the grid's new-row line starts as not numeric.
				this.Columns.Add("Numeric", typeof(bool)).DefaultValue = false;
				this.Columns.Add("FieldName", typeof(string));
				this.Columns.Add("Operation", typeof(string));
				this.Columns.Add("Value", typeof(string));
			}

			public int Count { get { return this.Rows.Count; } }

			public void AddFilterRow(string Operator, bool Numeric, string FieldName, string Operation, string Value)
			{
				this.Rows.Add(new object[] { Operator, Numeric, FieldName, Operation, Value });
			}

			public IEnumerator GetEnumerator() { return this.Rows.GetEnumerator(); }

			protected override Type GetRowType() { return typeof(FilterRow); }

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new FilterRow(builder); }

			protected override DataTable CreateInstance() { return new FilterDataTable(); }
		}

		/// <summary>
		/// The text columns read an empty cell (DBNull) as null.
		/// </summary>
		public class FilterRow : DataRow
		{
			internal FilterRow(DataRowBuilder rb) : base(rb) { }
			public string Operator { get { return this[0] as string; } set { this[0] = value; } }
			public bool Numeric { get { return (bool)this[1]; } set { this[1] = value; } }
			public string FieldName { get { return this[2] as string; } set { this[2] = value; } }
			public string Operation { get { return this[3] as string; } set { this[3] = value; } }
			public string Value { get { return this[4] as string; } set { this[4] = value; } }
		}
	}
}
