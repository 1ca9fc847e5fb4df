// Stand-in for Microsoft.Office.Core (Office's command bars) and Microsoft.Office.Tools (the
// add-in runtime), which can't run here: only the members the add-in calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
	public enum MsoBarPosition
	{
		msoBarLeft = 0,
		msoBarTop = 1,
		msoBarRight = 2,
		msoBarBottom = 3,
		msoBarFloating = 4
	}

	public enum MsoControlType
	{
		msoControlButton = 1
	}

	public enum MsoButtonStyle
	{
		msoButtonCaption = 2
	}

	public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

	public class CommandBars : List<CommandBar>
	{
		/// <summary>
		/// MenuBar and Temporary are ignored, so the bar stays listed until Delete, whereas Office
		/// removes a temporary bar when the application closes.
		/// </summary>
		public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
		{
			CommandBar bar = new CommandBar(this) { Name = (string)Name, Position = (MsoBarPosition)Position };
			Add(bar);
			return bar;
		}
	}

	public class CommandBar
	{
		private readonly CommandBars bars;

		internal CommandBar(CommandBars bars)
		{
			this.bars = bars;
		}

		public string Name { get; set; }
		public MsoBarPosition Position { get; set; }
		public int Left { get; set; }
		public int Top { get; set; }
		public bool Visible { get; set; }
		public CommandBarControls Controls { get; } = new CommandBarControls();

		public void Delete()
		{
			bars.Remove(this);
		}
	}

	public class CommandBarControls : List<CommandBarControl>
	{
		public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
		{
			// Type is ignored: every control added is a button, whatever type Office would create.
			CommandBarControl control = new CommandBarButton();
			Add(control);
			return control;
		}
	}

	public class CommandBarControl
	{
		public string Caption { get; set; }
	}

	public class CommandBarButton : CommandBarControl
	{
		public MsoButtonStyle Style { get; set; }

		public event _CommandBarButtonEvents_ClickEventHandler Click;

		public void Execute()
		{
			bool cancelDefault = false;
			Click?.Invoke(this, ref cancelDefault);
		}
	}
}

namespace Microsoft.Office.Tools
{
	public class AddInBase
	{
		public event EventHandler Startup;
		public event EventHandler Shutdown;

		/// <summary>Called by the host once the add-in is loaded.</summary>
		public void OnStartup()
		{
			Startup?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Called by the host before it closes.</summary>
		public void OnShutdown()
		{
			Shutdown?.Invoke(this, EventArgs.Empty);
		}
	}
}
