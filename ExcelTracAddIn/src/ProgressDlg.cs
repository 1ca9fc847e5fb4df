/*
 * A progress dialog without a control box whose bar range is fixed at construction. Callers move
 * it through Value, which has to stay between min and max, or ProgressBar throws.
 */
using System;
using System.Windows.Forms;

namespace ExcelTracAddIn
{
	/// <summary>
	/// 処理中の進み具合を表示するモードレスのダイアログ
	/// </summary>
	public class ProgressDlg : System.Windows.Forms.Form
	{
        private System.Windows.Forms.ProgressBar progressBar;

        public ProgressDlg(int min, int max)
		{
			InitializeComponent();

            progressBar.Minimum = min;
            progressBar.Maximum = max;
        }

		#region Windows フォーム デザイナで生成されたコード
		private void InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 12);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(268, 23);
            this.progressBar.TabIndex = 0;
            // 
            // ProgressDlg
            // 
            this.ClientSize = new System.Drawing.Size(292, 47);
            this.Controls.Add(this.progressBar);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProgressDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);

        }
        #endregion

        public int Value
        {
            get { return progressBar.Value; }
            set { progressBar.Value = value; }
        }

        public int Maximum
        {
            get { return progressBar.Maximum; }
        }
    }
}
