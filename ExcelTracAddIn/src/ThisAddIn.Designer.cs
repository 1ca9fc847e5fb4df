namespace ExcelTracAddIn
{
	public partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
	{
		internal Microsoft.Office.Interop.Excel.Application Application;

		/// <summary>
		/// ホストがアドインを読み込む時に呼ばれます。
		/// </summary>
		public ThisAddIn(Microsoft.Office.Interop.Excel.Application application)
		{
			this.Application = application;
			this.InternalStartup();
		}
	}
}
