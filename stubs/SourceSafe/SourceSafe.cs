// Stand-in for Microsoft.VisualStudio.SourceSafe.Interop (SourceSafe's COM interop), which can't
// run here: only the members the plug-in calls, and the connection point the host raises events on.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace Microsoft.VisualStudio.SourceSafe.Interop
{
	public class VSSItem
	{
		public string Spec { get; set; }
		public int VersionNumber { get; set; }
	}

	public interface IVSSEventHandler
	{
		void Init(VSSApp app);
	}

	public interface IVSSEvents
	{
		bool BeforeAdd(VSSItem vssItem, string localSpec, string comment);
		void AfterAdd(VSSItem vssItem, string localSpec, string comment);
		bool BeforeCheckout(VSSItem vssItem, string localSpec, string comment);
		void AfterCheckout(VSSItem vssItem, string localSpec, string comment);
		bool BeforeCheckin(VSSItem vssItem, string localSpec, string comment);
		void AfterCheckin(VSSItem vssItem, string localSpec, string comment);
		bool BeforeUndoCheckout(VSSItem vssItem, string localSpec);
		void AfterUndoCheckout(VSSItem vssItem, string localSpec);
		bool BeforeRename(VSSItem vssItem, string oldName);
		void AfterRename(VSSItem vssItem, string oldName);
		bool BeforeBranch(VSSItem vssItem, string comment);
		void AfterBranch(VSSItem vssItem, string comment);
		bool BeforeEvent(int eventNum, VSSItem vssItem, string str, object var);
		void AfterEvent(int eventNum, VSSItem vssItem, string str, object var);
		bool BeginCommand(int unused);
		void EndCommand(int unused);
	}

	public class VSSApp : IConnectionPointContainer
	{
		public readonly VSSEventsPoint Events;

		public VSSApp()
		{
			Events = new VSSEventsPoint(this);
		}

		public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
		{
			// Any interface other than IVSSEvents gives null here, where COM fails the call with
			// CONNECT_E_NOCONNECTION.
			ppCP = riid == typeof(IVSSEvents).GUID ? Events : null;
		}

		public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
		{
			// Gives null instead of an enumerator, as EnumConnections does too.
			ppEnum = null;
		}
	}

	/// <summary>SourceSafe's IVSSEvents connection point: keeps the sinks that the plug-ins advise.</summary>
	public class VSSEventsPoint : IConnectionPoint
	{
		private readonly VSSApp app;
		private int lastCookie;

		public readonly Dictionary<int, IVSSEvents> Sinks = new Dictionary<int, IVSSEvents>();

		public VSSEventsPoint(VSSApp app)
		{
			this.app = app;
		}

		public void Advise(object pUnkSink, out int pdwCookie)
		{
			pdwCookie = ++lastCookie;
			Sinks[pdwCookie] = (IVSSEvents)pUnkSink;
		}

		public void Unadvise(int dwCookie)
		{
			Sinks.Remove(dwCookie);
		}

		public void GetConnectionInterface(out Guid pIID)
		{
			pIID = typeof(IVSSEvents).GUID;
		}

		public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
		{
			ppCPC = app;
		}

		public void EnumConnections(out IEnumConnections ppEnum)
		{
			ppEnum = null;
		}
	}
}
