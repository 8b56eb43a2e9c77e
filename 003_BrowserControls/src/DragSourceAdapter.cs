using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace BrowserControls
{
	/// <summary>
	/// Raises a DoDrag event when the mouse is dragged from a control or tool strip item.
	/// </summary>
	public class DragSourceAdapter : Component
	{
		/// <summary>
		/// Set by a qualifying mouse down and cleared when a drag is raised, so each mouse down
		/// yields at most one DoDrag.
		/// </summary>
		private bool m_active					= false;
		/// <summary>
		/// Rectangle.Empty means any point of the source accepts a mouse down.
		/// </summary>
		private Rectangle m_dragSourceRegion	= Rectangle.Empty;
		private Control m_dragSourceControl		= null;
		private ToolStripItem m_dragSourceItem	= null;
		private Point m_mouseDownPos			= Point.Empty;
		/// <summary>
		/// The box is centered on the mouse-down point, and moving outside it with the left button
		/// starts the drag.
		/// </summary>
		private Rectangle m_mouseDownDragBox	= Rectangle.Empty;

		public DragSourceAdapter()
		{
		}

		/// <summary>
		/// Sets the control to be used as the drag source.
		/// </summary>
		/// <param name="control">The intended drag source control</param>
		/// <seealso cref="Region"/>
		/// <seealso cref="SetDragSourceItem(ToolStripItem)"/>
		public void SetDragSourceControl(Control control)
		{
			// prepare for the switch
			ClearDragSource();

			// Set up the drag source control
			m_dragSourceControl = control;
			// Passing null just detaches the previous source.
			if( m_dragSourceControl != null )
			{
				// There is only one source at a time, because ClearDragSource has already unhooked
				// any control or item.
				m_dragSourceControl.MouseDown += new MouseEventHandler(handleMouseDown);
				m_dragSourceControl.MouseMove += new MouseEventHandler(handleMouseMove);
			}
		}

		/// <summary>
		/// Sets the ToolStripItem to be used as the drag source.  The item's Owner property
		/// must not be null or the drag source item will not be hooked up properly.
		/// </summary>
		/// <param name="item">The intended drag source item</param>
		/// <seealso cref="Region"/>
		/// <seealso cref="SetDragSourceControl(Control)"/>
		public void SetDragSourceItem( ToolStripItem item )
		{
			// prepare for the switch
			ClearDragSource();

			// cleanup any old one
			if (m_dragSourceItem != null)
			{
				m_dragSourceItem.MouseDown -= new MouseEventHandler(handleMouseDown);
				m_dragSourceItem.MouseMove -= new MouseEventHandler(handleMouseMove);
			}

			// Install the new one
			m_dragSourceItem = item;
			if (m_dragSourceItem != null)
			{
				m_dragSourceItem.MouseDown += new MouseEventHandler(handleMouseDown);
				m_dragSourceItem.MouseMove += new MouseEventHandler(handleMouseMove);
			}
		}

		/// <summary>
		/// Defines the region of the source control that may be used to initiate a drag event.
		/// </summary>
		[Browsable(true)]
		[DefaultValue(typeof(Rectangle), "0, 0, 0, 0")]
		[Description("he region of the dragSource control that may initiate a DoDrag event.")]
		public Rectangle Region
		{
			// This is tested against mouse event locations, so it uses the same coordinates as
			// those events.
			get { return m_dragSourceRegion; }
			set { m_dragSourceRegion = value; }
		}

		/// <summary>
		/// Event is fired when a drag operation is initiated.
		/// </summary>
		[Browsable(true)]
		[Description("Occurse when a drag operation is initiated on the DragSource")]
		public event DoDragEventHandler DoDrag;

		// Since the WindowsControl doesn't let us interact with the mouse events directly, we'll have
		// to do this ourselves.
		private void handleMouseDown(object sender, MouseEventArgs args)
		{
			m_active = false;
			// make sure the region contains this click point
			if (m_dragSourceRegion != Rectangle.Empty &&
				!m_dragSourceRegion.Contains(args.Location))
				return;

			// Remember the point where the mouse down click was.
			m_mouseDownPos = args.Location;

			// Determine the drag size and box
			Size dragSize = SystemInformation.DragSize;
			// With a DragSize of 4 by 4 and a press at (10,10), the box is (8,8,4,4). Contains
			// covers x 8 to 11, so moving to x 12 or x 7 starts the drag.
			m_mouseDownDragBox = new Rectangle(
				new Point(args.X - (dragSize.Width / 2),
				args.Y - (dragSize.Height / 2)), dragSize);

			// looks like we're good to go...
			m_active = true;
		}

		private void handleMouseMove(object sender, MouseEventArgs args)
		{
			// if no mouse down has prepared a drag, just bale out
			if (!m_active)
				return;

			// make sure this is the correct button
			if (args.Button != MouseButtons.Left)
				return;

			// see if the point is even in the right place to start a drag
			if (m_mouseDownDragBox.Contains(args.Location))
				return;

			// the mouse has left the drag box, so start the drag
			m_active = false;
			// The flag is cleared before raising, so further moves do nothing until the next mouse
			// down. The args carry the mouse-down point, not the current pointer position.
			if (DoDrag != null)
				DoDrag(this, new DoDragEventArgs(m_mouseDownPos));
		}

		// Tidy up the mouse event handling
		private void ClearDragSource()
		{
			if (m_dragSourceControl != null)
			{
				// Removing a new delegate instance works because delegates compare equal by target
				// and method.
				m_dragSourceControl.MouseDown -= new MouseEventHandler(handleMouseDown);
				m_dragSourceControl.MouseMove -= new MouseEventHandler(handleMouseMove);
				m_dragSourceControl = null;
			}

			// cleanup any old one
			if (m_dragSourceItem != null)
			{
				m_dragSourceItem.MouseDown -= new MouseEventHandler(handleMouseDown);
				m_dragSourceItem.MouseMove -= new MouseEventHandler(handleMouseMove);
				m_dragSourceItem = null;
			}
		}
	}

	// Provides data for the DoDragEvent 
	public class DoDragEventArgs
	{
		private Point m_location = Point.Empty;

		public DoDragEventArgs(Point location)
		{
			m_location = location;
		}

		private Point Location
		{
			get { return m_location; }
		}
	}
}
