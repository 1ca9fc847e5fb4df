// Stand-in for CDO (Collaboration Data Objects for Windows 2000), a Windows COM component that
// can't be had here: only the members Redmine.cs calls. The message is a real MIME mail, written
// by System.Net.Mail into a pickup folder and read back.
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;

namespace CDO
{
	public enum CdoConfigSource
	{
		cdoDefaults = -1
	}

	public class Configuration
	{
		// Only the defaults exist here: the mail is never sent over SMTP, so there is nothing to set.
		public void Load(CdoConfigSource source, string url)
		{
		}
	}

	public class ConfigurationClass : Configuration
	{
	}

	public interface IBodyPart
	{
		string Charset { get; set; }
		string ContentTransferEncoding { get; set; }
	}

	public class BodyPart : IBodyPart
	{
		public string Charset { get; set; }
		public string ContentTransferEncoding { get; set; }
	}

	public class Message
	{
		private readonly MailMessage mail = new MailMessage();
		private readonly BodyPart textBodyPart = new BodyPart { Charset = "us-ascii" };

		public Configuration Configuration { get; set; }
		public string From { get; set; }
		public string Subject { get; set; }
		public string TextBody { get; set; }
		public IBodyPart TextBodyPart { get { return textBodyPart; } }

		public void AddAttachment(string url, string userName, string password)
		{
			mail.Attachments.Add(new Attachment(url) { TransferEncoding = TransferEncoding.Base64 });
		}

		public ADODB.Stream GetStream()
		{
			Encoding encoding = Encoding.GetEncoding(textBodyPart.Charset);
			if (encoding.CodePage == 65001)
			{
				encoding = new UTF8Encoding(false);
			}
			mail.From = new MailAddress(From);
			mail.To.Add(mail.From);
			mail.Subject = Subject;
			mail.SubjectEncoding = Encoding.UTF8;
			// System.Net.Mail on Mono picks the body's transfer encoding from its charset (base64
			// for UTF-8), which is what Redmine.cs asks for.
			mail.Body = TextBody;
			mail.BodyEncoding = encoding;

			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			try
			{
				new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = folder }.Send(mail);
				return new ADODB.Stream(File.ReadAllText(Directory.GetFiles(folder)[0]));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}

	public class MessageClass : Message
	{
	}
}
