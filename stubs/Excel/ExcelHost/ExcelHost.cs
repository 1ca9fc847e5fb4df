// Stand-in for Excel as the add-in's host: loads ThisAddIn into the stand-in Excel and raises
// Startup, then reads commands from standard input until its end, which raises Shutdown:
//   a button's caption       clicks that button
//   set ROW COL TEXT         writes a cell of the newest workbook's first sheet
//   dblclick ROW COL         double-clicks one
//   show                     prints that sheet as tab-separated rows
using System;
using System.Linq;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
	public static class Program
	{
		public static void Main()
		{
			Excel.Application application = new Excel.Application();
			ExcelTracAddIn.ThisAddIn addIn = new ExcelTracAddIn.ThisAddIn(application);
			addIn.OnStartup();
			Console.WriteLine("command bars: " + string.Join(", ", application.CommandBars.Select(bar => bar.Name + " [" + string.Join(" ", bar.Controls.Select(c => c.Caption)) + "]")));

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Trim().Split(new[] { ' ' }, 4);
				Excel.Worksheet sheet = application.Workbooks.Count == 0 ? null : (Excel.Worksheet)application.Workbooks.Last().Worksheets[1];
				CommandBarButton button = application.CommandBars.SelectMany(bar => bar.Controls).OfType<CommandBarButton>().FirstOrDefault(b => b.Caption == line.Trim());
				if (button != null)
				{
					button.Execute();
				}
				else if (sheet == null)
				{
					Console.WriteLine("no workbook");
				}
				else if (words[0] == "set" && words.Length >= 3)
				{
					sheet.Cells[int.Parse(words[1]), int.Parse(words[2])].Value = words.Length == 4 ? words[3] : null;
				}
				else if (words[0] == "dblclick" && words.Length == 3)
				{
					sheet.DoubleClick(sheet.Cells[int.Parse(words[1]), int.Parse(words[2])]);
				}
				else if (words[0] == "show")
				{
					int columns = 0;
					while (sheet.Cells[1, columns + 1].Text.ToString() != "")
					{
						columns++;
					}
					for (int row = 1; ; row++)
					{
						string[] cells = Enumerable.Range(1, columns).Select(column => sheet.Cells[row, column].Text.ToString()).ToArray();
						if (cells.All(cell => cell == ""))
						{
							break;
						}
						Console.WriteLine(string.Join("\t", cells));
					}
				}
				else
				{
					Console.WriteLine("unknown command: " + line);
				}
			}

			addIn.OnShutdown();
			Console.WriteLine("command bars: " + application.CommandBars.Count);
		}
	}
}
