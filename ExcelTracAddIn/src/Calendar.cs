/*
 * Shows a date-picker dialog built around a MonthCalendar control. When the user picks a date, the
 * date is stored, the dialog result is set to OK and the form closes. The caller reads SelectDate
 * after ShowDialog returns OK.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ExcelTracAddIn
{
	public class Calendar : System.Windows.Forms.Form
	{
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;

        /// <summary>
        /// Starts as the default DateTime, which is 0001-01-01. SelectDate returns this value if
        /// the form closes without a date being picked.
        /// </summary>
        private System.DateTime select = new System.DateTime();
        private System.Windows.Forms.MonthCalendar monthCalendar;

        public Calendar()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
            
            // DateSelected fires only when the user explicitly picks a date, not when they just
            // move between months, so browsing does not close the dialog.
            monthCalendar.DateSelected += new DateRangeEventHandler(Calendar_DateSelected);
        }

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
        {
            this.monthCalendar = new System.Windows.Forms.MonthCalendar();
            this.SuspendLayout();
            // 
            // monthCalendar
            // 
            this.monthCalendar.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.monthCalendar.Location = new System.Drawing.Point(0, -1);
            this.monthCalendar.Name = "monthCalendar";
            this.monthCalendar.TabIndex = 0;
            // 
            // Calendar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(129, 123);
            this.Controls.Add(this.monthCalendar);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Calendar";
            this.ShowInTaskbar = false;
            this.Text = "日付";
            this.Activated += new System.EventHandler(this.Calendar_Activated);
            this.ResumeLayout(false);

        }
        #endregion

        private void Calendar_DateSelected(object sender, DateRangeEventArgs e)
        {
            select = monthCalendar.SelectionStart;
            // Setting DialogResult on a modal form ends ShowDialog with OK, which is the caller's
            // signal to read SelectDate.
            this.DialogResult = DialogResult.OK;
            Close();
        }

        public System.DateTime SelectDate
        {
            get
            {
                return select;
            }
        }

        private void Calendar_Activated(object sender, System.EventArgs e)
        {
            // The designer's fixed client size may not match the calendar's real size under the
            // current font and system settings, so the form is resized to fit the control each
            // time it is activated.
            this.ClientSize = monthCalendar.Size;
        }
    }
}
