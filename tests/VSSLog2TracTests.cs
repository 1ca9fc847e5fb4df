extern alias plugin;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using Microsoft.VisualStudio.SourceSafe.Interop;
using Xunit;

namespace Tests
{
	// Raises SourceSafe's events on the plug-in through the stand-in's connection point, as VSSHost does.
	public class VSSLog2TracTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own ticket and Comments
		/// sees only that test's posts.
		/// </summary>
		private readonly int ticket = Trac.Tickets().Create("vss", "", new XmlRpcStruct());
		private readonly VSSItem item = new VSSItem { Spec = "$/proj/a.cs", VersionNumber = 7 };
		private readonly IVSSEvents sink;

		public VSSLog2TracTests()
		{
			VSSApp app = new VSSApp();
			new plugin::VSSLog2Trac.VSSLog2Trac().Init(app);
			// Single checks that Init registered exactly one sink.
			sink = app.Events.Sinks.Values.Single();
			Environment.SetEnvironmentVariable("TRAC", Trac.Url + ";" + Trac.User + ";" + Trac.Password);
		}

		private List<string> Raise(Action<IVSSEvents> raise)
		{
			return Trac.Answering(() => raise(sink), form => form.DialogResult = DialogResult.OK);
		}

		[Fact]
		public void CheckinCommentIsPostedToTheTicket()
		{
			// The first line, #id, names the ticket. The rest is posted with a blank line and
			// Checkin:spec:version appended, and no dialog appears.
			Assert.Empty(Raise(s => s.AfterCheckin(item, "a.cs", "#" + ticket + "\r\nfixed the header")));
			Assert.Equal("fixed the header" + Environment.NewLine + Environment.NewLine + "Checkin:$/proj/a.cs:7", ((IDictionary<string, object>)Trac.Comments(ticket).Single())["comment"]);
		}

		[Fact]
		public void CommentsThatNameNoTicketPostNothing()
		{
			// None of these three events leads to a comment, as the final check on the ticket
			// confirms.
			Assert.Empty(Raise(s => s.AfterAdd(item, "a.cs", "#" + ticket)));
			Assert.Empty(Raise(s => s.AfterBranch(item, "#x\r\ntext")));
			Assert.Empty(Raise(s => s.AfterRename(item, "#" + ticket + "\r\nold.cs")));
			Environment.SetEnvironmentVariable("TRAC", "nonsense");
			// A TRAC value without the expected form shows an error instead of posting.
			Assert.Contains("TRAC環境変数の形式が不正です", Raise(s => s.AfterCheckin(item, "a.cs", "#" + ticket + "\r\ntext")).Single());
			Environment.SetEnvironmentVariable("TRAC", null);
			// With TRAC unset, the check-in posts nothing and shows nothing.
			Assert.Empty(Raise(s => s.AfterCheckin(item, "a.cs", "#" + ticket + "\r\ntext")));
			Assert.Empty(Trac.Comments(ticket));
		}

		[Fact]
		public void TracErrorIsShownAndTheActionGoesOn()
		{
			// The server's error for an unknown ticket is shown in one dialog, and Raise still
			// returns normally.
			Assert.Contains("Ticket 999999 does not exist.", Raise(s => s.AfterCheckin(item, "a.cs", "#999999\r\ntext")).Single());
		}
	}
}
