/*
 * Tests FilterGrid on its own, hosted on a plain form, through its "Filter" table, which holds one
 * row per field with Operator, Numeric, FieldName, Operation and Value. Each test sets Fields and
 * calls Init, edits rows or grid properties, then reads the table back. Rows flattens each row to
 * "Operator|Numeric|FieldName|Operation|Value" so that one equality check compares them all. Saved
 * files go to a folder made for each test instance, and Dispose deletes that folder with the form.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GalroNex.Common;
using GalroNex.Designer;
using Xunit;
using FilterRow = GalroNex.Common.FilterDataSet.FilterRow;

namespace GalroNex.Tests
{
	public class FilterTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets its own folder.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), "GalroNexFilter" + Guid.NewGuid().ToString("N"));
		readonly Form form = new Form();
		readonly FilterGrid grid = new FilterGrid();

		// The grid sits on a form, as in the Designer, where it gets its binding context.
		public FilterTests()
		{
			Directory.CreateDirectory(folder);
			form.Controls.Add(grid);
		}

		public void Dispose()
		{
			form.Dispose();
			Directory.Delete(folder, true);
		}

		FilterDataSet.FilterDataTable Table { get { return (FilterDataSet.FilterDataTable)grid.Data.Tables["Filter"]; } }

		string[] Rows()
		{
			// A fresh row for "title" reads "OR|False|title||": the operator defaults to OR,
			// Numeric is false, and Operation and Value are empty.
			return Table.Cast<FilterRow>().Select(r => r.Operator + "|" + r.Numeric + "|" + r.FieldName + "|" + r.Operation + "|" + r.Value).ToArray();
		}

		void Start(params string[] fields)
		{
			// Fields must be set before Init, which builds one empty row per field.
			grid.Fields = fields;
			grid.Init();
		}

		[Fact]
		public void SavedFilterReadsBackIntoFilterDataSet()
		{
			Start("news.title", "news.price");
			FilterRow price = (FilterRow)Table.Rows[1];
			price.Numeric = true;
			price.Operation = "Greater Than";
			price.Value = "10";
			grid.Operator = "AND";
			string file = Path.Combine(folder, "news.xml");

			grid.Save(file);

			FilterDataSet ds = new FilterDataSet();
			ds.ReadXml(file);
			FilterDataSet.FilterDataTable table = ds.Tables["Filter"] as FilterDataSet.FilterDataTable;
			// Only the price row is written, because the title row has no operation.
			Assert.Equal(1, table.Count);
			FilterRow row = table.Cast<FilterRow>().Single();
			Assert.Equal(new object[] { "AND", true, "news.price", "Greater Than", "10" },
				new object[] { row.Operator, row.Numeric, row.FieldName, row.Operation, row.Value });

			FilterGrid reopened = new FilterGrid();
			form.Controls.Add(reopened);
			// Init with a data set restores its rows, and the operator is read back from them.
			reopened.Init(ds, new[] { "news.title", "news.price" });
			Assert.Equal("AND", reopened.Operator);
		}

		[Fact]
		public void InitGivesEveryFieldAnEmptyRowAndOperatorAppliesToAll()
		{
			Start("title", "price");
			Assert.True(grid.Enabled);
			Assert.Equal(new[] { "OR|False|title||", "OR|False|price||" }, Rows());

			grid.Operator = "AND";
			Assert.Equal(new[] { "AND|False|title||", "AND|False|price||" }, Rows());

			// With no fields at all, the grid is disabled and the table left empty.
			Start();
			Assert.False(grid.Enabled);
			Assert.Empty(Rows());
		}

		[Fact]
		public void FieldsKeepRenameToMultipleOrDeleteRows()
		{
			Start("title", "price", "gone");
			((FilterRow)Table.Rows[1]).Operation = "Changed";

			// As asserted: "title" is kept, "price" is matched to "price - multiple" and keeps its
			// Operation, "gone" is dropped, and "author" gets a new empty row.
			grid.Fields = new[] { "title", "price - multiple", "author" };

			Assert.Equal(new[] { "OR|False|title||", "OR|False|price - multiple|Changed|", "OR|False|author||" }, Rows());
		}

		[Fact]
		public void RemoveEmptyRowsKeepsRowsWithAnOperationAndAValueOrAValuelessOperation()
		{
			Start();
			foreach (string[] r in new[] {
				new[] { "a", "", "x" }, new[] { "b", "Contains", " " }, new[] { "c", "Contains", "x" },
				new[] { "d", "Changed", "" }, new[] { "e", "New Items", "" }, new[] { "f", "Removed Items", "" } })
				Table.AddFilterRow("OR", false, r[0], r[1], r[2]);

			// c has both an operation and a value; d, e and f have operations that need no value.
			// a has no operation, and b's value is only a space.
			grid.RemoveEmptyRows();

			Assert.Equal(new[] { "c", "d", "e", "f" }, Table.Cast<FilterRow>().Select(r => r.FieldName));
		}

		[Fact]
		public void SaveWithoutCompleteRowsDeletesTheFile()
		{
			Start("title");
			string file = Path.Combine(folder, "news.xml");
			File.WriteAllText(file, "old filter");

			// The only row is incomplete, so nothing is written and the old file is removed.
			grid.Save(file);

			Assert.False(File.Exists(file));
		}

		[Fact]
		public void RenameElementChangesATopLevelNameOrTheGroupOrTheFieldPartOfDottedNames()
		{
			Start("news.title", "news.price", "shop.title", "title", "a.b.title");

			// With false, only the last part of a name changes, and only in one-part names or
			// group.field names; "a.b.title" has two dots and stays as it is. With true, the group
			// part changes.
			grid.RenameElement("title", "headline", false);
			grid.RenameElement("news", "paper", true);

			Assert.Equal(new[] { "paper.headline", "paper.price", "shop.headline", "headline", "a.b.title" },
				Table.Cast<FilterRow>().Select(r => r.FieldName));
		}

		[Fact]
		public void NumericOrAValuelessOperationClearsTheValueOfTheRowChangedOnly()
		{
			Start("title", "price");
			foreach (FilterRow row in Table)
				row.Value = "pp";

			((FilterRow)Table.Rows[1]).Numeric = true;
			Assert.Equal(new[] { "OR|False|title||pp", "OR|True|price||" }, Rows());

			((FilterRow)Table.Rows[1]).Value = "5";
			((FilterRow)Table.Rows[1]).Operation = "Changed";
			Assert.Equal(new[] { "OR|False|title||pp", "OR|True|price|Changed|" }, Rows());
		}
	}
}
