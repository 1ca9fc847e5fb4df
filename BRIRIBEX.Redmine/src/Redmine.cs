/*
 * Turns an Issue into a MIME mail message and posts it as form data to the server's mail-handler
 * URL. The constructor normalizes that URL once. PostIssue checks the required fields, builds the
 * message with CDO using MakeBody for the text, reads the raw message back as text, URL-encodes it
 * into the email field and sends it synchronously.
 */
using System;
using System.Web;
using System.IO;

namespace BRIRIBEX.Redmine
{
	public class Redmine
	{
		/// <summary>
		/// HTTP status codes; PostIssue treats any status other than NOERROR as failure.
		/// </summary>
		public enum ErrorCode
		{
			NOERROR = 201,
			INVALID_KEY = 403,
			UNPROCESSABLE_ENTITY = 422
		}

		public const string PostURL = "mail_handler";

		private string RedmineUrl = null;
		private string ApiKey = null;
		private string FromAddress = null;

		public Redmine(string RedmineUrl, string ApiKey, string FromAddress)
		{
			this.ApiKey = ApiKey;
			this.FromAddress = FromAddress;
			this.RedmineUrl = RedmineUrl;

			if(!RedmineUrl.EndsWith(PostURL))
			{
				if(RedmineUrl.Substring(RedmineUrl.Length - 1, 1) != @"/")
				{
					this.RedmineUrl += @"/";
				}
				this.RedmineUrl += PostURL;
			}
		}

		public void PostIssue(Issue issue)
		{
			// Project and Subject are required because MakeBody always writes the Project line and
			// the subject becomes the mail subject; other fields may stay null.
			if(issue.Project == null)
			{
				throw new ArgumentException("プロジェクト識別子が未設定です");
			}
			if(issue.Subject == null)
			{
				throw new ArgumentException("題名が未設定です");
			}

			// メールコンポーネントの設定
			CDO.Configuration config = new CDO.ConfigurationClass();
			config.Load(CDO.CdoConfigSource.cdoDefaults, null);

			// メールメッセージの設定
			CDO.Message message = new CDO.MessageClass();
			message.Configuration = config;
			message.From = FromAddress;
			message.Subject = issue.Subject;
			message.TextBody = MakeBody(issue);
			CDO.IBodyPart bodyTextPart = message.TextBodyPart;
			// UTF-8 in base64 keeps non-ASCII body text intact in the serialized message.
			bodyTextPart.Charset = "utf-8";
			bodyTextPart.ContentTransferEncoding = "base64";

			// 添付ファイルを追加
			if(issue.AttachFile != null)
			{
				message.AddAttachment(issue.AttachFile, null, null);
			}

			// メッセージのストリームを取得
			ADODB.Stream InputStream = message.GetStream();
			
			// POST文字列作成
			string PostData = "key=" + ApiKey + "&allow_override=tracker,category,priority&email=";
			// Reads the message in chunks of up to 1048576 characters until an empty read,
			// URL-encoding each chunk before appending it to the email parameter.
			while(true)
			{
				string str = InputStream.ReadText(1048576);
				if(str.Length == 0)
				{
					break;
				}
				PostData += HttpUtility.UrlEncode(str);
			}

			// POST送信
			MSXML2.XMLHTTP30Class objHTTP = new MSXML2.XMLHTTP30Class();
			// The false argument makes the call synchronous, so status is set once send returns.
			objHTTP.open("POST", RedmineUrl, false, null, null);
			objHTTP.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
			objHTTP.send(PostData);
			// Any status other than 201 is thrown with the code as its message.
			if(objHTTP.status != (int)ErrorCode.NOERROR)
			{
				throw new Exception(objHTTP.status.ToString());
			}
		}

		private string MakeBody(Issue issue)
		{
			// Emits one CRLF-terminated "Key: value" line per non-null attribute, then the bare
			// description; for example, with only Project and Tracker set, the result is two
			// lines.
			string body = "Project: " + issue.Project + "\r\n";
			if(issue.Tracker != null)
			{
				body += "Tracker: " + issue.Tracker + "\r\n";
			}
			if(issue.Priority != null)
			{
				body += "Priority: " + issue.Priority + "\r\n";
			}
			if(issue.Category != null)
			{
				body += "Category: " + issue.Category + "\r\n";
			}
			if(issue.Description != null)
			{
				body += issue.Description + "\r\n";
			}

			return body;
		}
	}
}
