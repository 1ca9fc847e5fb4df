/*
 * Declares the ticket calls of Trac's XML-RPC interface and implements them over the CookComputing
 * XmlRpcClientProtocol, casting each raw reply to the declared type. TicketManager builds that
 * proxy from a URL and network credentials. Ticket stays null until Connect has been called.
 */
using System;
using System.Net;
using CookComputing.XmlRpc;

namespace XmlRpcProxy
{
	/// <summary>
	/// XML-RPC の接続先、認証、プロキシ
	/// </summary>
	public interface IService
	{
		string Url { get; set; }
		ICredentials Credentials { get; set; }
		IWebProxy Proxy { get; set; }
	}
}

namespace TracProxy
{
	/// <summary>
	/// Trac の XML-RPC プラグインのチケット操作
	/// </summary>
	public interface ITicket
	{
		int[] Query(string qstr);
		object[] GetTicket(int id);
		int Create(string summary, string description, XmlRpcStruct attributes);
		object[] Update(int id, string comment, XmlRpcStruct attributes);
		object[] Update(int id, string comment);
		XmlRpcStruct[] GetTicketFields();
	}

	public class TicketProxy : XmlRpcClientProtocol, ITicket, XmlRpcProxy.IService
	{
		public int[] Query(string qstr)
		{
			// The reply comes back as an object[] of boxed ints. Each element is unboxed, so any
			// other element type throws InvalidCastException.
			return Array.ConvertAll((object[])Invoke("ticket.query", qstr), id => (int)id);
		}

		public object[] GetTicket(int id)
		{
			return (object[])Invoke("ticket.get", id);
		}

		public int Create(string summary, string description, XmlRpcStruct attributes)
		{
			return (int)Invoke("ticket.create", summary, description, attributes);
		}

		public object[] Update(int id, string comment, XmlRpcStruct attributes)
		{
			return (object[])Invoke("ticket.update", id, comment, attributes);
		}

		public object[] Update(int id, string comment)
		{
			return (object[])Invoke("ticket.update", id, comment);
		}

		public XmlRpcStruct[] GetTicketFields()
		{
			return Array.ConvertAll((object[])Invoke("ticket.getTicketFields"), field => (XmlRpcStruct)field);
		}
	}

	/// <summary>
	/// Trac の XML-RPC の URL とアカウントでチケットを扱う
	/// </summary>
	public class TicketManager
	{
		private ITicket ticket;

		public ITicket Ticket
		{
			get { return ticket; }
		}

		public void Connect(string url, string userName, string password)
		{
			TicketProxy proxy = new TicketProxy();
			proxy.Url = url;
			proxy.Credentials = new NetworkCredential(userName, password);
			// Each call replaces the previous proxy. No request is sent here, so a wrong URL or
			// password shows up only on the first ticket call.
			ticket = proxy;
		}
	}
}
