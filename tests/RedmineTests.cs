/*
 * Tests Redmine.PostIssue against a live Redmine server and reads each result back through its
 * JSON REST API. Get fetches and deserializes a path. Newest takes the highest-numbered issue in
 * project demo as the one just posted. Because of that, the assembly turns off parallel tests, so
 * no other post can land in between.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using BRIRIBEX.Redmine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// Needs the Redmine that .ci/setup starts on 127.0.0.1:3000 (.ci/redmine.rb sets it up).
	public class RedmineTests
	{
		private const string Url = "http://127.0.0.1:3000";
		private const string Key = "testkey";
		private const string From = "reporter@example.com";

		private static IDictionary Get(string path)
		{
			// UTF-8 keeps the Japanese subjects intact. DeserializeObject yields dictionaries for
			// objects and object[] for arrays.
			return (IDictionary)new JavaScriptSerializer().DeserializeObject(new WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString(Url + path));
		}

		private static IDictionary Newest()
		{
			// Sorting by id descending with limit 1 gives the newest issue. The list omits
			// attachments, so the issue is fetched again with include=attachments.
			IDictionary newest = (IDictionary)((object[])Get("/issues.json?project_id=demo&sort=id:desc&limit=1")["issues"])[0];
			return (IDictionary)Get("/issues/" + newest["id"] + ".json?include=attachments")["issue"];
		}

		private static string Name(IDictionary issue, string field)
		{
			// Tracker, priority and category come back as objects, and their name is compared.
			return (string)((IDictionary)issue[field])["name"];
		}

		[Fact]
		public void PostIssueCreatesItWithItsFieldsAndAttachment()
		{
			string file = Path.Combine(Path.GetTempPath(), "添付.txt");
			File.WriteAllText(file, "attached");
			Issue issue = new Issue { Project = "demo", Subject = "題名 " + Guid.NewGuid(), Tracker = "Support", Priority = "Urgent", Category = "Mail", Description = "説明", AttachFile = file };

			new Redmine(Url, Key, From).PostIssue(issue);

			IDictionary posted = Newest();
			Assert.Equal(issue.Subject, posted["subject"]);
			Assert.Equal("Support", Name(posted, "tracker"));
			Assert.Equal("Urgent", Name(posted, "priority"));
			Assert.Equal("Mail", Name(posted, "category"));
			Assert.Contains("説明", (string)posted["description"]);
			Assert.Equal("添付.txt", ((IDictionary)((object[])posted["attachments"])[0])["filename"]);
		}

		[Fact]
		public void MissingProjectOrSubjectThrowsBeforeSending()
		{
			// Nothing listens on this short URL, so a send would fail differently.
			Redmine redmine = new Redmine("http://rm/", Key, From);
			// Each check leaves out one of project or subject and expects its own message.
			Assert.Equal("プロジェクト識別子が未設定です", Assert.Throws<ArgumentException>(() => redmine.PostIssue(new Issue { Subject = "s" })).Message);
			Assert.Equal("題名が未設定です", Assert.Throws<ArgumentException>(() => redmine.PostIssue(new Issue { Project = "demo" })).Message);
		}

		[Fact]
		public void RefusalsThrowTheirStatus()
		{
			// The HTTP status becomes the message: 403 for a wrong key, 422 for an unknown
			// project.
			Assert.Equal("403", Assert.Throws<Exception>(() => new Redmine(Url, "wrong", From).PostIssue(new Issue { Project = "demo", Subject = "s" })).Message);
			Assert.Equal("422", Assert.Throws<Exception>(() => new Redmine(Url, Key, From).PostIssue(new Issue { Project = "nosuch", Subject = "s" })).Message);
		}

		[Theory]
		[InlineData(Url)]
		[InlineData(Url + "/")]
		[InlineData(Url + "/mail_handler")]
		public void EveryUrlFormReachesTheMailHandler(string url)
		{
			// The subject carries the URL form, so each case finds its own issue.
			string subject = "URL " + url;
			new Redmine(url, Key, From).PostIssue(new Issue { Project = "demo", Subject = subject });
			Assert.Equal(subject, Newest()["subject"]);
		}
	}
}
