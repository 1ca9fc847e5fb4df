/*
 * Connects a worksheet to a Trac server through XML-RPC, driven by command bar buttons for
 * options, workbook creation, download and upload. Each action calls Login, which builds the trac
 * connection once and caches it. Any exception resets trac to null, so the next action reconnects.
 * Row 1 of TracData holds field names, and ticket rows start at row 2 and end at the first row
 * whose summary is empty. Download appends open tickets below the existing rows. Upload creates or
 * updates tickets row by row. A change handler fills in default values, and it stays off while
 * IsDownload is set.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

using Excel = Microsoft.Office.Interop.Excel;
using CookComputing.XmlRpc;

namespace ExcelTracAddIn
{
	public partial class ThisAddIn
	{
        private const string commandBarName = "ExcelTracAddIn";
        private Microsoft.Office.Core.CommandBarButton btnCreateNewWookbook;
        private Microsoft.Office.Core.CommandBarButton btnDownload;
        private Microsoft.Office.Core.CommandBarButton btnUpload;
        private Microsoft.Office.Core.CommandBarButton btnOption;
        private Microsoft.Office.Core.CommandBar menubar;

        /// <summary>
        /// Every read and write of ticket data goes through this sheet; its header row names the
        /// Trac field that each column holds.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Worksheet TracData;
        private Microsoft.Office.Interop.Excel.Worksheet ImportData;

        private string OptionPath;
        private ExcelTracAddInOption Option = new ExcelTracAddInOption();
        private TracProxy.TicketManager trac;

        /// <summary>
        /// Each entry is read here through its "name" key and, for defaults, its "value" key. The
        /// names decide which columns are sent on create and compared on update.
        /// </summary>
        private XmlRpcStruct[] FieldNames;
        /// <summary>
        /// When true, download writes ticket ids and upload goes through the per-row
        /// create-or-update path; when false, upload only creates.
        /// </summary>
        private bool EnableID;
        /// <summary>
        /// Raised during a download so that the change handler does not fill defaults into cells as
        /// tickets are written.
        /// </summary>
        private bool IsDownload;

        private object missing = System.Type.Missing;

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
		{
            // Options are saved before the command bar is deleted, because Save receives the
            // menubar.
            Option.Save(OptionPath, menubar);

            // コマンドバーを削除
            menubar.Delete();
            menubar = null;
		}

        private void CommandBarButton_OptionClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            FormOption frmOption;

            try
            {
                frmOption = new FormOption(Option);
                DialogResult result = frmOption.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // 設定後はログアウト状態に戻す
                    trac = null;

                    // 設定を保存する
                    Option = frmOption.Option;
                    Option.Save(OptionPath, menubar);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void CommandBarButton_CreateClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                bool result = Login();
                if (result == false)
                {
                    return;
                }

                CreateNewWookbooks(false);
            }
            catch (Exception exp)
            {
                // Clearing the connection after any failure forces a fresh login on the next
                // click.
                trac = null;
                MessageBox.Show(exp.Message);
            }
        }

        private void CommandBarButton_DownloadClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                bool result = Login();
                if (result == false)
                {
                    return;
                }

                // 取得中は初期値の設定を行わない
                IsDownload = true;
                CreateNewWookbooks(true);
                // The Trac query selects every ticket whose status is not closed.
                DownloadTicket("status!=closed");
            }
            catch (Exception exp)
            {
                trac = null;
                MessageBox.Show(exp.Message);
            }
            finally
            {
                // Reset in finally so that later manual edits get defaults again even after a
                // failed download.
                IsDownload = false;
            }
        }

        private void CommandBarButton_UploadClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                if (Option.UploadVerify)
                {
                    // Button2 (No) is the default, so pressing Enter cancels the upload.
                    DialogResult answer = MessageBox.Show(Option.SelectedAccount.Url + " へチケットを登録します。よろしいですか？", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (answer != DialogResult.Yes)
                    {
                        return;
                    }
                }

                bool result = Login();
                if (result == false)
                {
                    return;
                }

                if (EnableID)
                {
                    UpdateTicket();
                }
                else
                {
                    CreateTicket();
                }
            }
            catch (Exception exp)
            {
                trac = null;
                MessageBox.Show(exp.Message);
            }
        }

        private bool Login()
        {
            if (trac == null)
            {
                string url;

                if (Option.Selected == -1)
                {
                    throw new Exception("サーバ情報を設定してください");
                }

                url = Option.SelectedAccount.Url;
                if (url[url.Length - 1] != '/')
                {
                    url += "/";
                }
                url += "login/xmlrpc";

                trac = new TracProxy.TicketManager();
                trac.Connect(url, Option.SelectedAccount.UserName, Option.SelectedAccount.Password);
            }

            return true;
        }

        // 列番号を名前を検索する
        private int FindColumn(string columnName)
        {
            string cell;
            // Scans row 1 from column 1 to the right until the header matches or an empty cell (a
            // null Value2) is reached, and returns the 1-based column. For example, with headers
            // id, summary, status, "summary" gives 2, while "owner" reaches the empty column 4 and
            // throws.
            int itemCount = 1;

            do
            {
                cell = (string)TracData.Cells[1, itemCount].Value2;
                if (cell == columnName)
                {
                    break;
                }
                itemCount++;
            }
            while (cell != null);

            if (cell == null)
            {
                throw new Exception(columnName + "が見つかりません");
            }

            return itemCount;
        }

        private void DownloadTicket(string quiery)
        {
            string summary;

            int summaryColumn = FindColumn("summary");

            // Skips past the rows that are already filled, so downloaded tickets are appended
            // after the last row with a summary.
            int destRow = 2;
            while(true)
            {
                summary = (string)TracData.Cells[destRow, summaryColumn].Value2;
                if (summary == null)
                {
                    break;
                }
                destRow++;
            }

            TracProxy.ITicket ticketproc = trac.Ticket;

            int[] ids = ticketproc.Query(quiery);

            using(ProgressDlg dlg = new ProgressDlg(0, ids.Length))
            {
                dlg.Show();

                foreach (int id in ids)
                {
                    dlg.Value += 1;
                    dlg.Text = "Trac からダウンロード中 (" + dlg.Value + "/" + dlg.Maximum + ")";

                    // Element 0 is the ticket id and element 3 is the struct of field values.
                    object[] ticket = ticketproc.GetTicket(id);

                    if (EnableID)
                    {
                        Excel.Range range = TracData.Cells[destRow, FindColumn("id")];
                        range.Value = ticket[0];
                    }

                    XmlRpcStruct fields = (XmlRpcStruct)ticket[3];

                    foreach (System.Collections.DictionaryEntry entry in fields)
                    {
                        // Every returned field name must have a header column. Otherwise
                        // FindColumn throws partway through, and the rows already written stay on
                        // the sheet.
                        Excel.Range range = TracData.Cells[destRow, FindColumn((string)entry.Key)];
                        // The text format "@" stops Excel from turning values such as numbers or
                        // dates into other types.
                        range.NumberFormatLocal = "@";
                        range.Value = entry.Value;
                    }

                    destRow++;
                }
            }
	    }

        /// <summary>
        /// Summary and description are passed as separate arguments. Every other name in FieldNames
        /// is read from its column as displayed text, so each of those names needs a header.
        /// </summary>
        private void CreateTicket(Excel.Range cells, int row)
        {
            string summary = ((Excel.Range)TracData.Cells[row, FindColumn("summary")]).Text.ToString();
            string description = ((Excel.Range)TracData.Cells[row, FindColumn("description")]).Text.ToString();

            XmlRpcStruct attri = new XmlRpcStruct();

            foreach (XmlRpcStruct item in FieldNames)
            {
                string name = item["name"].ToString();
                if (name != "summary" && name != "description")
                {
                    attri[name] = ((Excel.Range)TracData.Cells[row, FindColumn(name)]).Text.ToString();
                }
            }

            trac.Ticket.Create(summary, description, attri);
        }

        /// <summary>
        /// Fetches the current ticket and compares each field's displayed cell text with the server
        /// value as a string. Only differing fields are sent. For example, server priority "major"
        /// with cell "minor" sends {priority: "minor"}. If nothing differs, no update call is made.
        /// Fields the server ticket lacks are skipped, and so is id.
        /// </summary>
        private void UpdateTicket(Excel.Range cells, int row, string comment)
        {
            // A non-numeric id cell makes int.Parse throw, and the upload handler's catch reports
            // it.
            int id = int.Parse(((Excel.Range)TracData.Cells[row, FindColumn("id")]).Text.ToString());

            Object[] ticket = trac.Ticket.GetTicket(id);
            XmlRpcStruct attri = (XmlRpcStruct)ticket[3];
            XmlRpcStruct diffattri = null;

            foreach (XmlRpcStruct item in FieldNames)
            {
                string name = item["name"].ToString();
                if (name != "id" && attri.ContainsKey(name))
                {
                    string value = ((Excel.Range)TracData.Cells[row, FindColumn(name)]).Text.ToString();
                    if (value != attri[name].ToString())
                    {
                        if (diffattri == null)
                        {
                            diffattri = new XmlRpcStruct();
                        }

                        diffattri[name] = value;
                    }
                }
            }

            if (diffattri != null)
            {
                trac.Ticket.Update(id, comment, diffattri);
            }
        }

        /// <summary>
        /// Counts rows first so the progress maximum is known, then creates one ticket per row.
        /// Rows below the first blank summary are never uploaded.
        /// </summary>
        private void CreateTicket()
        {
            int rows = 0;
            int destRow = 2;

            // 行数を取得
            while (true)
            {
                Excel.Range cell = (Excel.Range)TracData.Cells[destRow, FindColumn("summary")];
                if (cell.Text.ToString() == "")
                {
                    break;
                }
                destRow++;
                rows++;
            }

            // 作成
            using(ProgressDlg dlg = new ProgressDlg(0, rows))
            {
                dlg.Show();

                int count = 0;
                destRow = 2;

                while (count < rows)
                {
                    dlg.Value += 1;
                    dlg.Text = "Trac へアップロード中 (" + dlg.Value + "/" + dlg.Maximum + ")";

                    CreateTicket(TracData.Cells, destRow);

                    count++;
                    destRow++;
                }

            }
        }

        /// <summary>
        /// Counts rows the same way, then treats each row according to its id cell: a blank id
        /// creates a new ticket, any other id updates that ticket with a fixed comment.
        /// </summary>
        private void UpdateTicket()
        {
            int rows = 0;
            int destRow = 2;

            // 行数を取得
            while (true)
            {
                Excel.Range cell = (Excel.Range)TracData.Cells[destRow, FindColumn("summary")];
                if (cell.Text.ToString() == "")
                {
                    break;
                }
                destRow++;
                rows++;
            }

            // 作成
            using(ProgressDlg dlg = new ProgressDlg(0, rows))
            {
                dlg.Show();

                int count = 0;
                destRow = 2;

                while (count < rows)
                {
                    dlg.Value += 1;
                    dlg.Text = "Trac へアップロード中 (" + dlg.Value + "/" + dlg.Maximum + ")";

                    Excel.Range id = (Excel.Range)TracData.Cells[destRow, FindColumn("id")];
                    if (id.Text.ToString() == "")
                    {
                        CreateTicket(TracData.Cells, destRow);
                    }
                    else
                    {
                        UpdateTicket(TracData.Cells, destRow, "ExcelTracAddIn から更新");
                    }

                    count++;
                    destRow++;
                }

            }
        }

        private delegate string[] GetAllitem();

        /// <summary>
        /// ダブルクリック時の動作
        /// </summary>
        /// <param name="Target">操作対象のセル</param>
        /// <param name="Cancel">キャンセル</param>
        private void Sheet1_BeforeDoubleClick(Microsoft.Office.Interop.Excel.Range Target, ref bool Cancel)
        {
            // The header cell of the clicked column decides whether this column holds dates.
            Excel.Range cells = (Excel.Range)TracData.Cells[1, Target.Column];

            // 予定期限をダブルクリックした場合 カレンダ表示へ
            if (cells.Text.ToString() == "due_assign" || cells.Text.ToString() == "due_close")
            {
                Calendar calendar = new Calendar();
                calendar.StartPosition = FormStartPosition.Manual;
                // Placing the calendar at the mouse pointer keeps it next to the cell that was
                // double-clicked.
                calendar.Location = Cursor.Position;

                DialogResult result = calendar.ShowDialog();
                if (result == DialogResult.OK)
                {
                    Target.NumberFormatLocal = "@";
                    // Stored as text in the current culture's short date format, and the text
                    // format keeps Excel from converting it.
                    Target.Value = calendar.SelectDate.ToShortDateString();
                }
                // Cancelling stops Excel's in-cell editing, but only for the date columns; other
                // columns keep normal double-click behaviour.
                Cancel = true;
            }
        }

        /// <summary>
        /// 内容を変更つされた時の処理。初期値のインポートを実装
        /// </summary>
        /// <param name="Target">変更されたセル</param>
        private void Sheet1_ChangeEventHandler(Microsoft.Office.Interop.Excel.Range Target)
        {
            // Edits to the header row are not ticket data, so they get no defaults.
            if (Target.Row == 1)
            {
                return;
            }

            // Trac から取得した時は以下の処理はスルーすること
            if (IsDownload == true)
            {
                return;
            }

            try
            {
                // Walks the header columns until it reaches an empty one and finds the FieldNames
                // entry with the same name. A header with no entry is written to Trace and then
                // throws. The fill uses the first row of the changed range.
                int toCol = 1;

                while (true)
                {
                    Excel.Range cells = (Excel.Range)TracData.Cells[1, toCol];

                    string label = cells.Text.ToString();
                    if (label == "")
                    {
                        break;
                    }

                    // Defaults are never applied to these two columns.
                    if (label == "resolution" || label == "id")
                    {
                        toCol += 1;
                        continue;
                    }

                    XmlRpcStruct result = null;
                    for (int i = 0; i < FieldNames.Length; i++)
                    {
                        if (FieldNames[i]["name"].ToString() == label)
                        {
                            result = FieldNames[i];
                            break;
                        }
                    }

                    if (result == null)
                    {
                        Trace.WriteLine(label);
                        throw new Exception("フィールドの項目が不足しています");
                    }

                    if (label == "reporter" || label == "owner")
                    {
                        Excel.Range change = (Excel.Range)TracData.Cells[Target.Row, toCol];
                        if (change.Text.ToString() == "")
                        {
                            // An empty reporter or owner cell gets the logged-in account's user
                            // name.
                            change.Value = Option.SelectedAccount.UserName;
                        }
                    }
                    else if (result["value"] != null)
                    {
                        Excel.Range change = (Excel.Range)TracData.Cells[Target.Row, toCol];
                        // Only empty cells are filled, and only with a non-empty default, so
                        // values the user already typed are never overwritten.
                        if (change.Text.ToString() == "" && result["value"].ToString() != "")
                        {
                            change.Value = result["value"].ToString();
                        }
                    }

                    toCol += 1;
                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        #region VSTO で生成されたコード

        /// <summary>
        /// デザイナのサポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InternalStartup()
        {
            // Startup and shutdown handlers are attached here; shutdown saves options and removes
            // the command bar.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
