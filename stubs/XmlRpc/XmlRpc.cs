// Stand-in for CookComputing.XmlRpc (XML-RPC.NET), which NuGet does not serve here: only the
// members the project calls, doing real XML-RPC over HTTP.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace CookComputing.XmlRpc
{
	public class XmlRpcStruct : Hashtable
	{
	}

	public class XmlRpcClientProtocol
	{
		private const string DateFormat = "yyyyMMdd'T'HH':'mm':'ss";

		public string Url { get; set; }
		public ICredentials Credentials { get; set; }
		public IWebProxy Proxy { get; set; }

		public object Invoke(string methodName, params object[] args)
		{
			XDocument call = new XDocument(new XElement("methodCall", new XElement("methodName", methodName),
				new XElement("params", args.Select(arg => new XElement("param", ToXml(arg))))));
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
			request.Method = "POST";
			request.ContentType = "text/xml";
			request.Credentials = Credentials;
			request.PreAuthenticate = true;
			if (Proxy != null)
			{
				request.Proxy = Proxy;
			}
			using (var writer = new System.IO.StreamWriter(request.GetRequestStream()))
			{
				call.Save(writer);
			}
			XDocument answer;
			using (WebResponse response = request.GetResponse())
			{
				answer = XDocument.Load(response.GetResponseStream());
			}
			XElement fault = answer.Root.Element("fault");
			if (fault != null)
			{
				// A fault raises a plain Exception whose message is only the faultString in this
				// stub, unlike XML-RPC.NET, which throws XmlRpcFaultException carrying both
				// FaultCode and FaultString.
				throw new Exception((string)((XmlRpcStruct)FromXml(fault.Element("value")))["faultString"]);
			}
			return FromXml(answer.Root.Element("params").Element("param").Element("value"));
		}

		private static XElement ToXml(object value)
		{
			XElement typed;
			if (value is int || value is bool)
			{
				typed = new XElement(value is int ? "i4" : "boolean", value is bool ? ((bool)value ? 1 : 0) : value);
			}
			else if (value is double)
			{
				typed = new XElement("double", ((double)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is DateTime)
			{
				typed = new XElement("dateTime.iso8601", ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture));
			}
			else if (value is byte[])
			{
				typed = new XElement("base64", Convert.ToBase64String((byte[])value));
			}
			else if (value is IDictionary)
			{
				typed = new XElement("struct", ((IDictionary)value).Cast<DictionaryEntry>().Select(entry =>
					new XElement("member", new XElement("name", entry.Key), ToXml(entry.Value))));
			}
			else if (value is IList)
			{
				typed = new XElement("array", new XElement("data", ((IList)value).Cast<object>().Select(ToXml)));
			}
			else
			{
				typed = new XElement("string", Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			return new XElement("value", typed);
		}

		private static object FromXml(XElement value)
		{
			XElement typed = value.Elements().FirstOrDefault();
			if (typed == null)
			{
				return value.Value;
			}
			switch (typed.Name.LocalName)
			{
				case "i4":
				case "int":
					return int.Parse(typed.Value, CultureInfo.InvariantCulture);
				case "boolean":
					return typed.Value.Trim() == "1";
				case "double":
					return double.Parse(typed.Value, CultureInfo.InvariantCulture);
				case "dateTime.iso8601":
					return DateTime.ParseExact(typed.Value.Trim(), DateFormat, CultureInfo.InvariantCulture);
				case "base64":
					return Convert.FromBase64String(typed.Value);
				case "struct":
					XmlRpcStruct result = new XmlRpcStruct();
					foreach (XElement member in typed.Elements("member"))
					{
						result[member.Element("name").Value] = FromXml(member.Element("value"));
					}
					return result;
				case "array":
					return typed.Element("data").Elements("value").Select(FromXml).ToArray();
				default:
					return typed.Value;
			}
		}
	}
}
