/*
 * Plain string fields describing one issue, null until set, read by Redmine.PostIssue.
 */
namespace BRIRIBEX.Redmine
{
	public class Issue
	{
		public string Project = null;
		public string Tracker = null;
		public string Subject = null;
		public string Priority = null;
		public string Category = null;
		public string Description = null;
		public string AttachFile = null;
	}
}
