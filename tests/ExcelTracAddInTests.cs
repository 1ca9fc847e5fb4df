/*
 * Tests ThisAddIn inside Excel against the running Trac server. Start points XDG_CONFIG_HOME at a
 * fresh temporary folder, builds the Excel application and add-in, and calls OnStartup, so the
 * saved settings and bar position land in home/ExcelTracAddIn.xml. The add-in's buttons are found
 * by caption on its single command bar and run through Trac.Answering, which answers each modal
 * dialog and returns the texts it showed. The sheet is the first worksheet of the newest workbook,
 * and cells are addressed by the header text in row 1.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExcelTracAddIn;
using Microsoft.Office.Core;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests
{
	// Drives the add-in in the stand-in Excel against the Trac stand-in, as ExcelHost does.
	public class ExcelTracAddInTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own settings folder and
		/// starts with no saved settings.
		/// </summary>
		private readonly string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private Excel.Application excel;
		private ThisAddIn addIn;

		private void Start()
		{
			// This must be set before the add-in is built, because the assertions read the
			// settings file from home.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
			excel = new Excel.Application();
			addIn = new ThisAddIn(excel);
			addIn.OnStartup();
		}

		private CommandBar Bar
		{
			// Single throws unless exactly one bar exists, so this also checks that startup added
			// one bar.
			get { return excel.CommandBars.Single(); }
		}

		private Excel.Worksheet Sheet
		{
			// Last is the workbook that the most recent new or download action opened.
			get { return (Excel.Worksheet)excel.Workbooks.Last().Worksheets[1]; }
		}

		private int Column(string header)
		{
			int column = 1;
			// The scan has no stop other than a match, so it depends on the header being present
			// in row 1.
			while (Sheet.Cells[1, column].Text.ToString() != header)
			{
				column++;
			}
			return column;
		}

		private string Cell(int row, string header)
		{
			return Sheet.Cells[row, Column(header)].Text.ToString();
		}

		private void Set(int row, string header, string value)
		{
			Sheet.Cells[row, Column(header)].Value = value;
		}

		private CommandBarButton Button(string caption)
		{
			return (CommandBarButton)Bar.Controls.Single(control => control.Caption == caption);
		}

		private System.Collections.Generic.List<string> Click(string caption, DialogResult answer = DialogResult.Yes)
		{
			// The default answer of Yes confirms any prompt, and setting DialogResult closes the
			// modal form; an empty result means no dialog appeared.
			return Trac.Answering(Button(caption).Execute, form => form.DialogResult = answer);
		}

		private void Configure(string password, bool verify)
		{
			Trac.Answering(Button("設定").Execute, form =>
			{
				// Controls are looked up by their Name, so these strings must match the settings
				// form's control names.
				form.Controls["comboUrl"].Text = Trac.Url;
				form.Controls["textUserName"].Text = Trac.User;
				form.Controls["textPassword"].Text = password;
				((CheckBox)form.Controls["checkUploadVerify"]).Checked = verify;
				((Button)form.Controls["buttonOK"]).PerformClick();
			});
		}

		[Fact]
		public void StartupAddsTheBarAndLoadsTheSavedSettings()
		{
			Start();
			Configure(Trac.Password, false);
			// The bar is moved to floating before shutdown so that the second Start can show the
			// position was saved and restored.
			Bar.Position = MsoBarPosition.msoBarFloating;
			addIn.OnShutdown();

			Start();
			Assert.Equal(new[] { "新規作成", "ダウンロード", "アップロード", "設定" }, Bar.Controls.Select(control => control.Caption));
			Assert.Equal(MsoBarPosition.msoBarFloating, Bar.Position);
			string url = null;
			Trac.Answering(Button("設定").Execute, form =>
			{
				url = form.Controls["comboUrl"].Text;
				// Cancel closes the dialog without saving, so the URL read here is the one loaded
				// from the settings file.
				form.DialogResult = DialogResult.Cancel;
			});
			Assert.Equal(Trac.Url, url);
		}

		[Fact]
		public void SettingsAreSavedAndLogOut()
		{
			Start();
			Configure(Trac.Password, false);
			Assert.Contains("<UserName>alice</UserName>", File.ReadAllText(Path.Combine(home, "ExcelTracAddIn.xml")));
			// An empty list means the workbook was made without any error dialog.
			Assert.Empty(Click("新規作成"));

			// Still logged in with the old password, the next workbook would be made.
			Configure("wrong", false);
			Assert.Contains("401", Click("新規作成").Single());
		}

		[Fact]
		public void NewWorkbookHasTracsFieldsAsHeader()
		{
			Start();
			Configure(Trac.Password, false);
			Click("新規作成");

			Assert.Equal("TracData", Sheet.Name);
			string[] fields = Trac.Tickets().GetTicketFields().Select(field => (string)field["name"]).ToArray();
			// The header must hold Trac's field names in the server's order, and the cell after
			// the last one must be empty, so no extra columns are written.
			Assert.Equal(fields, Enumerable.Range(1, fields.Length).Select(column => Sheet.Cells[1, column].Text.ToString()));
			Assert.Equal("", Sheet.Cells[1, fields.Length + 1].Text);
		}

		[Fact]
		public void DownloadListsEveryTicketThatIsNotClosed()
		{
			string summary = "open " + Guid.NewGuid();
			// Both tickets are made directly over XML-RPC before the add-in starts; the second is
			// created already closed.
			int open = Trac.Tickets().Create(summary, "", new CookComputing.XmlRpc.XmlRpcStruct());
			int closed = Trac.Tickets().Create("closed", "", new CookComputing.XmlRpc.XmlRpcStruct { { "status", "closed" } });
			Start();
			Configure(Trac.Password, false);
			Click("ダウンロード");

			Assert.Equal("id", Sheet.Cells[1, 1].Text);
			// Download is expected to fill rows 2 to N+1, one ticket per row, where N is the
			// server's count of non-closed tickets.
			string[] ids = Enumerable.Range(2, Trac.Tickets().Query("status!=closed").Length).Select(row => Cell(row, "id")).ToArray();
			Assert.Contains(open.ToString(), ids);
			Assert.DoesNotContain(closed.ToString(), ids);
			// Row = index + 2, because row 1 is the header and index 0 is row 2.
			Assert.Equal(summary, Cell(Array.IndexOf(ids, open.ToString()) + 2, "summary"));
		}

		[Fact]
		public void UploadCreatesNewTicketsAndSendsOnlyChangedFields()
		{
			string summary = "upload " + Guid.NewGuid();
			Start();
			Configure(Trac.Password, true);
			Click("新規作成");
			Set(2, "summary", summary);
			// With the verify option on, upload asks first; answering No gives that one dialog and
			// creates nothing on the server.
			Assert.Single(Click("アップロード", DialogResult.No));
			Assert.Empty(Trac.Tickets().Query("summary=" + summary));

			Assert.Single(Click("アップロード"));
			int created = Trac.Tickets().Query("summary=" + summary).Single();

			Click("ダウンロード");
			// First throws if the new id is not within the 10000 rows searched.
			int row = Enumerable.Range(2, 10000).First(r => Cell(r, "id") == created.ToString());
			Set(row, "owner", "bob");
			// The first empty summary is the row below the data, so filling it adds a second
			// ticket with the same summary.
			int rows = Enumerable.Range(2, 10000).First(r => Cell(r, "summary") == "");
			Set(rows, "summary", summary);
			Click("アップロード");

			IDictionary comment = (IDictionary)Trac.Comments(created).Last();
			Assert.Equal("ExcelTracAddIn から更新", comment["comment"]);
			// Only owner was edited, so unchanged cells of the row must not appear among the
			// ticket's changes.
			Assert.Equal(new[] { "owner" }, ((IDictionary)comment["changes"]).Keys.Cast<string>());
			// Two tickets now share the summary: the one created earlier and the row just added.
			Assert.Equal(2, Trac.Tickets().Query("summary=" + summary).Length);
		}

		[Fact]
		public void WritingARowFillsTheDefaults()
		{
			Start();
			Configure(Trac.Password, false);
			Click("新規作成");
			Set(2, "summary", "defaults");

			// Writing a summary alone fills these columns of the same row with the defaults shown.
			Assert.Equal(new[] { "alice", "alice", "defect", "new", "major", "component1", "" },
				new[] { "reporter", "owner", "type", "status", "priority", "component", "milestone" }.Select(header => Cell(2, header)));

			// Column 16 lies past the known fields, so the next row written lacks a field and
			// shows the missing-field message.
			Sheet.Cells[1, 16].Value = "unknown";
			Assert.Contains(Trac.Answering(() => Set(3, "summary", "x"), form => form.DialogResult = DialogResult.OK), text => text.Contains("フィールドの項目が不足しています"));
		}

		[Fact]
		public void DoubleClickingADueDateWritesThePickedDate()
		{
			Start();
			Configure(Trac.Password, false);
			Click("新規作成");
			Excel.Range due = Sheet.Cells[2, 14];
			Assert.Equal("due_assign", Sheet.Cells[1, 14].Text);
			DateTime date = new DateTime(2027, 3, 4);

			bool cancelled = false;
			// DoubleClick returns Excel's cancel flag. The protected OnDateSelected is called
			// through reflection to raise DateSelected as a user's click would.
			Trac.Answering(() => cancelled = Sheet.DoubleClick(due), form =>
			{
				MonthCalendar calendar = form.Controls.OfType<MonthCalendar>().Single();
				calendar.SelectionStart = date;
				typeof(MonthCalendar).GetMethod("OnDateSelected", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
					.Invoke(calendar, new object[] { new DateRangeEventArgs(date, date) });
			});

			// True means the add-in cancelled Excel's own double-click handling after writing the
			// date.
			Assert.True(cancelled);
			Assert.Equal(date.ToShortDateString(), due.Text);
			// Column 1 is not a due date, so no dialog appears and nothing is cancelled; Close
			// only ends a dialog if one opens anyway.
			Assert.Empty(Trac.Answering(() => Assert.False(Sheet.DoubleClick(Sheet.Cells[2, 1])), form => form.Close()));
		}

		[Fact]
		public void ShutdownSavesTheBarsPositionAndRemovesIt()
		{
			Start();
			Bar.Left = 120;
			addIn.OnShutdown();

			Assert.Empty(excel.CommandBars);
			// The bar's Left of 120 must be written to the settings file before the bar is
			// removed.
			Assert.Contains("<Left>120</Left>", File.ReadAllText(Path.Combine(home, "ExcelTracAddIn.xml")));
		}

		[Fact]
		public void ErrorsAreShown()
		{
			Start();
			// Answering joins the form text and its string fields with '|', so the error message
			// is picked out as the part starting with that character.
			Assert.Equal("サーバ情報を設定してください", Click("新規作成").Single().Split('|').First(text => text.StartsWith("サ")));

			Configure(Trac.Password, false);
			Click("ダウンロード");
			Set(2, "id", "999999");
			// The server's error for an unknown id is shown in a single dialog.
			Assert.Contains("Ticket 999999 does not exist.", Click("アップロード").Single());
		}
	}
}
