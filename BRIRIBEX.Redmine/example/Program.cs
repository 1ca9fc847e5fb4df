/*
 * Builds one issue from the command-line arguments and posts it through Redmine. It returns 2 for
 * fewer than five arguments, 1 when posting throws, and 0 after a post that doesn't throw.
 */
using System;
using BRIRIBEX.Redmine;

namespace BRIRIBEX.Redmine.Example
{
	/// <summary>
	/// Posts one issue: URL APIKEY FROM PROJECT SUBJECT [TRACKER [PRIORITY [CATEGORY [DESCRIPTION [FILE]]]]]
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 5)
			{
				Console.WriteLine("usage: example URL APIKEY FROM PROJECT SUBJECT [TRACKER [PRIORITY [CATEGORY [DESCRIPTION [FILE]]]]]");
				return 2;
			}

			Issue issue = new Issue();
			issue.Project = args[3];
			issue.Subject = args[4];
			issue.Tracker = Arg(args, 5);
			issue.Priority = Arg(args, 6);
			issue.Category = Arg(args, 7);
			issue.Description = Arg(args, 8);
			issue.AttachFile = Arg(args, 9);

			try
			{
				new Redmine(args[0], args[1], args[2]).PostIssue(issue);
				Console.WriteLine("posted: 201");
				return 0;
			}
			catch (Exception e)
			{
				Console.WriteLine("failed: " + e.Message);
				return 1;
			}
		}

		private static string Arg(string[] args, int index)
		{
			// An argument that is absent or empty gives null. For example, passing "" as TRACKER
			// sets Tracker to null, while the later arguments still count by position.
			return args.Length > index && args[index] != "" ? args[index] : null;
		}
	}
}
