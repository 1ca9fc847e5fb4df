/*
 * Shared helpers for the tests. They make an XML-RPC ticket client for the Trac server, read the
 * comments that the server stores in its JSON file, and answer the modal dialogs that the code
 * under test opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using TracProxy;

namespace Tests
{
	// The Trac stand-in that .ci/setup starts, and the modal dialogs that the programs open.
	public static class Trac
	{
		public const string Url = "http://127.0.0.1:8000/trac";
		public const string User = "alice";
		public const string Password = "secret";

		public static ITicket Tickets()
		{
			TicketManager manager = new TicketManager();
			// The XML-RPC endpoint sits under /login, so the client logs in as alice.
			manager.Connect(Url + "/login/xmlrpc", User, Password);
			return manager.Ticket;
		}

		public static object[] Comments(int id)
		{
			// The file maps each ticket id, as a string, to its data, including a comments array.
			IDictionary tickets = (IDictionary)new JavaScriptSerializer().DeserializeObject(File.ReadAllText("/tmp/trac-tickets.json"));
			return (object[])((IDictionary)tickets[id.ToString()])["comments"];
		}

		/// <summary>Runs action, answering each modal dialog that it opens; returns the texts that they held.</summary>
		public static List<string> Answering(Action action, Action<Form> answer)
		{
			List<string> seen = new List<string>();
			// The Windows Forms timer ticks on the UI thread while ShowDialog pumps messages, so
			// it can reach a dialog that blocks action.
			using (Timer timer = new Timer { Interval = 100 })
			{
				timer.Tick += (sender, e) =>
				{
					// When no modal form is visible, the tick does nothing, so an action that
					// opens no dialog returns an empty list.
					Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
					if (form != null)
					{
						// The private string fields are read through reflection, because the
						// message text is kept there rather than in the form's caption.
						seen.Add(form.Text + "|" + string.Join("|", form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
							.Where(field => field.FieldType == typeof(string)).Select(field => field.GetValue(form))));
						answer(form);
					}
				};
				timer.Start();
				action();
			}
			return seen;
		}
	}
}
