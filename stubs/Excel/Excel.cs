// Stand-in for Microsoft.Office.Interop.Excel (Excel's COM interop), which can't run here: only
// the members the add-in calls. Setting a cell's value raises its sheet's Change, as Excel does.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
	public delegate void DocEvents_ChangeEventHandler(Range Target);
	public delegate void DocEvents_BeforeDoubleClickEventHandler(Range Target, ref bool Cancel);

	public class Application
	{
		public Workbooks Workbooks { get; } = new Workbooks();
		public Microsoft.Office.Core.CommandBars CommandBars { get; } = new Microsoft.Office.Core.CommandBars();
	}

	public class Workbooks : List<Workbook>
	{
		public Workbook Add(object Template)
		{
			Workbook book = new Workbook();
			base.Add(book);
			return book;
		}
	}

	public class Workbook
	{
		public Sheets Worksheets { get; } = new Sheets { new Worksheet() };
	}

	public class Sheets : List<Worksheet>
	{
		public new object this[int index]
		{
			get { return base[index - 1]; }
		}
	}

	public class Worksheet
	{
		internal readonly Dictionary<(int, int), object> Values = new Dictionary<(int, int), object>();
		internal readonly Dictionary<(int, int), object> Formats = new Dictionary<(int, int), object>();

		public event DocEvents_ChangeEventHandler Change;
		public event DocEvents_BeforeDoubleClickEventHandler BeforeDoubleClick;

		public string Name { get; set; } = "Sheet1";

		public Range Cells
		{
			get { return new Range(this, 1, 1); }
		}

		internal void OnChange(Range target)
		{
			Change?.Invoke(target);
		}

		/// <summary>What Excel does when the user double-clicks a cell; true when a handler cancelled editing.</summary>
		public bool DoubleClick(Range target)
		{
			bool cancel = false;
			BeforeDoubleClick?.Invoke(target, ref cancel);
			return cancel;
		}
	}

	public class Range
	{
		private readonly Worksheet sheet;

		public Range(Worksheet sheet, int row, int column)
		{
			this.sheet = sheet;
			Row = row;
			Column = column;
		}

		public int Row { get; }
		public int Column { get; }

		public Range this[int row, int column]
		{
			get { return new Range(sheet, Row + row - 1, Column + column - 1); }
		}

		public object Value
		{
			get { return sheet.Values.TryGetValue((Row, Column), out object value) ? value : null; }
			set
			{
				// The text format "@" keeps a value as it is typed.
				sheet.Values[(Row, Column)] = "@".Equals(NumberFormatLocal) && value != null ? Convert.ToString(value) : value;
				sheet.OnChange(this);
			}
		}

		public object Value2
		{
			get { return Value; }
			set { Value = value; }
		}

		public object Text
		{
			get { return Convert.ToString(Value); }
		}

		public object NumberFormatLocal
		{
			get { return sheet.Formats.TryGetValue((Row, Column), out object format) ? format : "G/標準"; }
			set { sheet.Formats[(Row, Column)] = value; }
		}
	}
}
