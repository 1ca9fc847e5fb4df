// Stand-in for SourceSafe as the plug-in's host: VSSHost ACTION SPEC VERSION COMMENT creates the
// plug-in, calls Init, and raises the action's Before event and then, unless a sink cancels, its
// After event on every sink of the connection point. ACTION is Add, Checkin, Branch, Rename (COMMENT is the old name),
// Checkout or UndoCheckout.
using System;
using System.Linq;
using Microsoft.VisualStudio.SourceSafe.Interop;

namespace VSSHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("usage: VSSHost ACTION SPEC VERSION [COMMENT]");
				return 2;
			}
			string action = args[0], spec = args[1], comment = args.Length > 3 ? args[3] : "";
			VSSItem item = new VSSItem { Spec = spec, VersionNumber = int.Parse(args[2]) };
			VSSApp app = new VSSApp();
			new VSSLog2Trac.VSSLog2Trac().Init(app);

			foreach (IVSSEvents sink in app.Events.Sinks.Values.ToArray())
			{
				switch (action)
				{
					case "Add": if (sink.BeforeAdd(item, spec, comment)) sink.AfterAdd(item, spec, comment); break;
					case "Checkin": if (sink.BeforeCheckin(item, spec, comment)) sink.AfterCheckin(item, spec, comment); break;
					case "Branch": if (sink.BeforeBranch(item, comment)) sink.AfterBranch(item, comment); break;
					case "Rename": if (sink.BeforeRename(item, comment)) sink.AfterRename(item, comment); break;
					case "Checkout": if (sink.BeforeCheckout(item, spec, comment)) sink.AfterCheckout(item, spec, comment); break;
					case "UndoCheckout": if (sink.BeforeUndoCheckout(item, spec)) sink.AfterUndoCheckout(item, spec); break;
					default:
						Console.WriteLine("unknown action: " + action);
						return 2;
				}
			}
			Console.WriteLine(action + " " + spec + " " + args[2] + " done");
			return 0;
		}
	}
}
