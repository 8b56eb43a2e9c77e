/*
 * Lets a designer attach an integer help ID to any control and opens context help for it. The
 * designer reads and writes the ID through GetHelpID and SetHelpID, which keep a table keyed by
 * control. A nonzero ID also hooks the control's HelpRequested event. When the user asks for help,
 * the handler looks up the ID and launches a help URL through the shell.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
namespace BrowserControls
{
	[Description("calnera context help provider")]
	[ToolboxBitmap(typeof(System.Windows.Forms.HelpProvider))]
	[ProvideProperty("HelpID", typeof(Control))]
	public class ContextHelpProvider : System.ComponentModel.Component, IExtenderProvider
	{
		/// <summary>
		/// Maps each control to its boxed int help ID; controls with ID 0 are removed rather than
		/// stored.
		/// </summary>
		private Hashtable m_hashTable;

		public ContextHelpProvider()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			m_hashTable = new Hashtable();
		}
		public ContextHelpProvider(System.ComponentModel.IContainer container)
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			container.Add(this);
			InitializeComponent();

			m_hashTable = new Hashtable();
		}

		[System.Runtime.InteropServices.DllImport("User32.dll")]
		public static extern int AllowSetForegroundWindow(int processId);

		/// <summary>
		/// Builds a custom-scheme URL that carries the ID and starts it with shell execute, so
		/// whatever the system has registered for that scheme opens it. Any exception from the
		/// launch is swallowed and reported as false.
		/// </summary>
		public static bool ShowHelp(int contextHelpId)
		{
			try
			{
				var url = $"zenlelio-help:/?f1={contextHelpId}&l=en&c={4667240971}";
				Process.Start(new ProcessStartInfo
				{
					FileName = url,
					UseShellExecute = true
				});
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool ShowHelp(Control control)
		{
			if (control == null)
				return false;

			int helpId = GetHelpID(control);

			// Zero means no entry in the table, and negative IDs are treated the same way, so
			// neither launches anything.
			if(helpId <= 0)
				return false;

			return ShowHelp(helpId);
		}

		#region IExtenderProvider members

		public bool CanExtend(object extendee)
		{
			return ( extendee is System.Windows.Forms.Control );
		}

		[DefaultValue((string)null), Description("The unique context help identifier for this control. White space characters and \"(quotation mark) are not allowed."), Category("ContextHelp")]
		public int GetHelpID(Control control)
		{
			// A missing key gives null, and the nullable cast turns that into 0.
			return (int)(m_hashTable[control] as System.Nullable<int> ?? 0);
		}

		public void SetHelpID(Control control, int value)
		{
			if (control == null)
				return;

			// Zero clears the ID, so the entry and the event hook are both dropped.
			if (value == 0) {
				m_hashTable.Remove(control);
				control.HelpRequested -= OnHelpRequested;
				return;
			}

			m_hashTable[control] = value;

			// Unsubscribing first leaves exactly one handler even when the ID is set repeatedly.
			control.HelpRequested -= OnHelpRequested;
			control.HelpRequested += OnHelpRequested;
		}


		private void OnHelpRequested(object sender, HelpEventArgs helpEvent)
		{
			Control control = sender as Control;
			ShowHelp(control);

			// Marking the event handled stops it from travelling further, whether or not a URL was
			// launched.
			helpEvent.Handled = true;
		}

		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		private System.ComponentModel.IContainer components;
	}
}
