/*
 * Sets up the add-in when the host starts it: it adds a top command bar with four caption buttons,
 * loads the saved options, which also place the bar, and then shows the bar. CreateNewWookbooks
 * asks Trac for its ticket fields and writes their names as headings in row 1 of a new workbook's
 * first sheet, optionally led by an id column. It keeps the fields, the id flag and the sheet in
 * fields of the add-in and hooks the sheet's double-click and change events.
 */
using System;
using System.IO;
using Microsoft.Office.Core;

using Excel = Microsoft.Office.Interop.Excel;
using CookComputing.XmlRpc;

namespace ExcelTracAddIn
{
	public partial class ThisAddIn
	{
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            OptionPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ExcelTracAddIn.xml");

            // コマンドバーを追加
            menubar = Application.CommandBars.Add(commandBarName, MsoBarPosition.msoBarTop, missing, true);
            btnCreateNewWookbook = AddButton("新規作成", CommandBarButton_CreateClick);
            btnDownload = AddButton("ダウンロード", CommandBarButton_DownloadClick);
            btnUpload = AddButton("アップロード", CommandBarButton_UploadClick);
            btnOption = AddButton("設定", CommandBarButton_OptionClick);

            // 保存した設定を読み込み、コマンドバーをその位置に置く
            Option = ExcelTracAddInOption.Load(OptionPath, menubar);
            // The bar is shown only after Load has set its position, Left and Top.
            menubar.Visible = true;
        }

        private CommandBarButton AddButton(string caption, _CommandBarButtonEvents_ClickEventHandler click)
        {
            CommandBarButton button = (CommandBarButton)menubar.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);
            button.Style = MsoButtonStyle.msoButtonCaption;
            button.Caption = caption;
            button.Click += click;
            return button;
        }

        // Trac のフィールド名を見出しにしたブックを作成する
        private void CreateNewWookbooks(bool enableID)
        {
            // Each field struct's "name" entry becomes one heading, in the order Trac returns
            // them.
            FieldNames = trac.Ticket.GetTicketFields();
            EnableID = enableID;

            Excel.Workbook book = Application.Workbooks.Add(missing);
            TracData = (Excel.Worksheet)book.Worksheets[1];
            TracData.Name = "TracData";

            int column = 1;
            if (EnableID)
            {
                // With the id column, the field headings start at column 2: three fields fill B1
                // to D1, while without it they fill A1 to C1.
                TracData.Cells[1, column++].Value = "id";
            }
            foreach (XmlRpcStruct field in FieldNames)
            {
                TracData.Cells[1, column++].Value = field["name"];
            }

            TracData.BeforeDoubleClick += new Excel.DocEvents_BeforeDoubleClickEventHandler(Sheet1_BeforeDoubleClick);
            TracData.Change += new Excel.DocEvents_ChangeEventHandler(Sheet1_ChangeEventHandler);
        }
	}
}
