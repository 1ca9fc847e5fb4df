/*
 * Holds the Trac accounts, the selected account, the upload-confirmation flag and the command
 * bar's placement, and round-trips them as XML through XmlSerializer. Load reads the file if it
 * exists and moves the given command bar to the stored placement. Save first copies the bar's
 * current placement in, so the file holds where the bar was at save time.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Office.Core;

namespace ExcelTracAddIn
{
	/// <summary>
	/// Trac のアカウントとアドインの設定。コマンドバーの位置と共にファイルへ保存する
	/// </summary>
	public class ExcelTracAddInOption
	{
		public class Account
		{
			public string Url;
			public string UserName;
			public string Password;
		}

		public List<Account> Accounts = new List<Account>();
		/// <summary>
		/// 選択中のアカウント。未選択は -1
		/// </summary>
		public int Selected = -1;
		/// <summary>
		/// アップロード前に確認する
		/// </summary>
		public bool UploadVerify = true;
		public MsoBarPosition Position = MsoBarPosition.msoBarTop;
		public int Left;
		public int Top;

		public Account SelectedAccount
		{
			// Valid only once Selected indexes an entry; at -1 or past the end, the list indexer
			// throws.
			get { return Accounts[Selected]; }
		}

		public void Save(string path, CommandBar menubar)
		{
			Position = menubar.Position;
			Left = menubar.Left;
			Top = menubar.Top;

			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (StreamWriter writer = new StreamWriter(path))
			{
				new XmlSerializer(typeof(ExcelTracAddInOption)).Serialize(writer, this);
			}
		}

		public static ExcelTracAddInOption Load(string path, CommandBar menubar)
		{
			ExcelTracAddInOption option = new ExcelTracAddInOption();
			if (File.Exists(path))
			{
				using (StreamReader reader = new StreamReader(path))
				{
					option = (ExcelTracAddInOption)new XmlSerializer(typeof(ExcelTracAddInOption)).Deserialize(reader);
				}
			}

			menubar.Position = option.Position;
			menubar.Left = option.Left;
			menubar.Top = option.Top;
			return option;
		}
	}
}
