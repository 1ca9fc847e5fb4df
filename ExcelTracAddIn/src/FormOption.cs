/*
 * A dialog that edits the given ExcelTracAddInOption object itself rather than a copy. The URL
 * combo lists the saved accounts, and picking one fills in its user name and password. Only the OK
 * handler writes the entered values back; Cancel leaves the object as it was. The caller reads the
 * result through Option.
 */
using System;
using System.Windows.Forms;

namespace ExcelTracAddIn
{
	/// <summary>
	/// Trac のアカウントとアップロードの確認を設定するダイアログ
	/// </summary>
	public class FormOption : System.Windows.Forms.Form
	{
        private ExcelTracAddInOption option;

        private System.Windows.Forms.Label labelUrl;
        private System.Windows.Forms.ComboBox comboUrl;
        private System.Windows.Forms.Label labelUserName;
        private System.Windows.Forms.TextBox textUserName;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.CheckBox checkUploadVerify;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        public FormOption(ExcelTracAddInOption option)
		{
			InitializeComponent();

            this.option = option;
            foreach (ExcelTracAddInOption.Account account in option.Accounts)
            {
                comboUrl.Items.Add(account.Url);
            }
            // With Selected at -1 the combo shows nothing chosen. A valid index raises
            // SelectedIndexChanged, already hooked in InitializeComponent, which fills in the user
            // name and password.
            comboUrl.SelectedIndex = option.Selected;
            checkUploadVerify.Checked = option.UploadVerify;
        }

		#region Windows フォーム デザイナで生成されたコード
		private void InitializeComponent()
        {
            this.labelUrl = new System.Windows.Forms.Label();
            this.comboUrl = new System.Windows.Forms.ComboBox();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textUserName = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.checkUploadVerify = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.labelUrl.Location = new System.Drawing.Point(12, 15);
            this.labelUrl.AutoSize = true;
            this.labelUrl.Text = "URL";
            this.comboUrl.Location = new System.Drawing.Point(98, 12);
            this.comboUrl.Name = "comboUrl";
            this.comboUrl.Size = new System.Drawing.Size(250, 20);
            this.comboUrl.TabIndex = 0;
            this.comboUrl.SelectedIndexChanged += new System.EventHandler(this.comboUrl_SelectedIndexChanged);
            this.labelUserName.Location = new System.Drawing.Point(12, 41);
            this.labelUserName.AutoSize = true;
            this.labelUserName.Text = "ユーザ名";
            this.textUserName.Location = new System.Drawing.Point(98, 38);
            this.textUserName.Name = "textUserName";
            this.textUserName.Size = new System.Drawing.Size(250, 19);
            this.textUserName.TabIndex = 1;
            this.labelPassword.Location = new System.Drawing.Point(12, 66);
            this.labelPassword.AutoSize = true;
            this.labelPassword.Text = "パスワード";
            this.textPassword.Location = new System.Drawing.Point(98, 63);
            this.textPassword.Name = "textPassword";
            this.textPassword.Size = new System.Drawing.Size(250, 19);
            this.textPassword.TabIndex = 2;
            this.textPassword.UseSystemPasswordChar = true;
            this.checkUploadVerify.Location = new System.Drawing.Point(98, 88);
            this.checkUploadVerify.Name = "checkUploadVerify";
            this.checkUploadVerify.Size = new System.Drawing.Size(250, 16);
            this.checkUploadVerify.TabIndex = 3;
            this.checkUploadVerify.Text = "アップロード前に確認する";
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(192, 114);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(273, 114);
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "キャンセル";
            // 
            // FormOption
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(360, 149);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelUrl, this.comboUrl, this.labelUserName, this.textUserName, this.labelPassword, this.textPassword, this.checkUploadVerify, this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormOption";
            this.ShowInTaskbar = false;
            this.Text = "設定";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// OK で閉じた時は編集した設定。選択中のアカウントは入力した URL のもの
        /// </summary>
        public ExcelTracAddInOption Option
        {
            get { return option; }
        }

        private void comboUrl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // 保存済みのアカウントを選んだ時はそのユーザ名とパスワードを表示する
            if (comboUrl.SelectedIndex >= 0)
            {
                textUserName.Text = option.Accounts[comboUrl.SelectedIndex].UserName;
                textPassword.Text = option.Accounts[comboUrl.SelectedIndex].Password;
            }
        }

        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            // Accounts are matched on the exact URL text, so re-entering a saved URL updates that
            // entry rather than adding a duplicate. For example, with two saved accounts, a new
            // URL is appended at index 2 and becomes Selected.
            int index = option.Accounts.FindIndex(account => account.Url == comboUrl.Text);
            if (index == -1)
            {
                option.Accounts.Add(new ExcelTracAddInOption.Account());
                index = option.Accounts.Count - 1;
            }
            option.Accounts[index].Url = comboUrl.Text;
            option.Accounts[index].UserName = textUserName.Text;
            option.Accounts[index].Password = textPassword.Text;
            option.Selected = index;
            option.UploadVerify = checkUploadVerify.Checked;
        }
    }
}
