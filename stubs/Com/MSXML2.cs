// Stand-in for MSXML2.XMLHTTP (Microsoft XML Core Services 3.0), a Windows COM component that
// can't be had here: only the members Redmine.cs calls, doing a real HTTP request.
using System.IO;
using System.Net;
using System.Text;

namespace MSXML2
{
	public class XMLHTTP30Class
	{
		private HttpWebRequest request;

		public int status { get; private set; }

		public void open(string bstrMethod, string bstrUrl, bool varAsync, string bstrUser, string bstrPassword)
		{
			request = (HttpWebRequest)WebRequest.Create(bstrUrl);
			request.Method = bstrMethod;
		}

		public void setRequestHeader(string bstrHeader, string bstrValue)
		{
			if (bstrHeader == "Content-Type")
			{
				request.ContentType = bstrValue;
			}
			else
			{
				request.Headers[bstrHeader] = bstrValue;
			}
		}

		public void send(object varBody)
		{
			byte[] body = Encoding.UTF8.GetBytes((string)varBody ?? "");
			using (Stream stream = request.GetRequestStream())
			{
				stream.Write(body, 0, body.Length);
			}
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					status = (int)response.StatusCode;
				}
			}
			catch (WebException e) when (e.Response != null)
			{
				status = (int)((HttpWebResponse)e.Response).StatusCode;
				e.Response.Close();
			}
		}
	}
}
