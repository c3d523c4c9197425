using System;
using System.Collections;
using System.Data;

namespace GalroNex.Common
{
	public class FilterDataSet : DataSet
	{
		public class FilterDataTable : DataTable, IEnumerable
		{
			public int Count { get { throw new NotImplementedException(); } }
			public void AddFilterRow(string Operator, bool Numeric, string FieldName, string Operation, string Value) { throw new NotImplementedException(); }
			public IEnumerator GetEnumerator() { throw new NotImplementedException(); }
		}
		public class FilterRow : DataRow
		{
			internal FilterRow(DataRowBuilder rb) : base(rb) { }
			public string Operator { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
			public bool Numeric { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
			public string FieldName { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
			public string Operation { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
			public string Value { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		}
	}
}
