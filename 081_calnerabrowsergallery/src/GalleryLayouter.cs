using System;
using System.Drawing;

namespace calnera.browser.gallery

{
	public class LayoutParameterChangedEventArgs
	{
		public LayoutParameterChangedEventArgs()
		{
		}
	}
	public class LayoutSizeChangedEventArgs
	{
		public LayoutSizeChangedEventArgs()
		{
		}
	}
	/// <summary>
	/// Carries one moved item with its old and new position, or, when Item is null, stands for a
	/// change to every item at once.
	/// </summary>
	public class PositionChangedEventArgs
	{
		private GalleryItemReference m_item;
		private Point m_oldPos;
		private Point m_newPos;
		public PositionChangedEventArgs(GalleryItemReference item,Point oldPos,Point newPos)
		{
			m_item = item;
			m_oldPos = oldPos;
			m_newPos = newPos;
		}
		public PositionChangedEventArgs()
		{
			m_item = null;
		}
		public GalleryItemReference Item
		{
			get
			{
				return m_item;
			} //[CS]
			set
			{
				m_item = value;
			} //[CS]
		}
		public Point OldPosition
		{
			get
			{
				return m_oldPos;
			} //[CS]
			set
			{
				m_oldPos = value;
			} //[CS]
		}
		public Point NewPosition
		{
			get
			{
				Point p;
				p = m_newPos;
				return p;
			} //[CS]
			set
			{
				Point p;
				p = value;
				m_newPos = p;
			} //[CS]
		}
		/// <summary>
		/// True when no single item is named. onPositionsChanged sends args in this form to mean
		/// that every position may have changed.
		/// </summary>
		public bool AllItems
		{
			get
			{
				bool b = m_item == null;//[CS]
				System.GC.KeepAlive(this);//[CS]
				return b;//[CS]
			} //[CS]
		}
	}
	/// <summary>
	/// Layouts items in a window.
	/// </summary>
	/// <remarks>
	/// <para>
	/// For the implementation of this object the <see cref="TileSize"/> is the most important property. It contains the size of one tile.
	/// The attribute <see cref="LayoutSize"/> has to be set to the size where all items are visible.
	/// </para>
	/// </remarks>
	public abstract class GalleryLayouter
	{
		public delegate void LayoutParameterChangedEventHandler(GalleryLayouter sender, LayoutParameterChangedEventArgs args);
		public delegate void LayoutSizeChangedEventHandler(GalleryLayouter sender, LayoutSizeChangedEventArgs args);
		public delegate void PositionChangedEventHandler(GalleryLayouter sender, PositionChangedEventArgs args);
		/// <summary>
		/// Each event below keeps its own list. Add and remove lock on this instance, as in
		/// GalleryItemStyler.
		/// </summary>
		private LayoutParameterChangedEventHandler LayoutParameterChangedEventEvent;

		public event LayoutParameterChangedEventHandler LayoutParameterChangedEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				LayoutParameterChangedEventEvent = (LayoutParameterChangedEventHandler)System.Delegate.Combine(this.LayoutParameterChangedEventEvent, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				LayoutParameterChangedEventEvent = (LayoutParameterChangedEventHandler)System.Delegate.Remove(this.LayoutParameterChangedEventEvent, value);
			}
		}

		protected void raise_LayoutParameterChangedEvent(GalleryLayouter value0, LayoutParameterChangedEventArgs value1)
		{
			if (LayoutParameterChangedEventEvent != null)//[CS]
				LayoutParameterChangedEventEvent(value0, value1);//[CS]
		}
		private LayoutSizeChangedEventHandler LayoutSizeChangedEventEvent;

		public event LayoutSizeChangedEventHandler LayoutSizeChangedEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				LayoutSizeChangedEventEvent = (LayoutSizeChangedEventHandler)System.Delegate.Combine(this.LayoutSizeChangedEventEvent, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				LayoutSizeChangedEventEvent = (LayoutSizeChangedEventHandler)System.Delegate.Remove(this.LayoutSizeChangedEventEvent, value);
			}
		}

		protected void raise_LayoutSizeChangedEvent(GalleryLayouter value0, LayoutSizeChangedEventArgs value1)
		{
			if (LayoutSizeChangedEventEvent != null)//[CS]
				LayoutSizeChangedEventEvent(value0, value1);//[CS]
		}
		private PositionChangedEventHandler PositionChangedEventEvent;

		public event PositionChangedEventHandler PositionChangedEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				PositionChangedEventEvent = (PositionChangedEventHandler)System.Delegate.Combine(this.PositionChangedEventEvent, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				PositionChangedEventEvent = (PositionChangedEventHandler)System.Delegate.Remove(this.PositionChangedEventEvent, value);
			}
		}

		protected void raise_PositionChangedEvent(GalleryLayouter value0, PositionChangedEventArgs value1)
		{
			if (PositionChangedEventEvent != null)//[CS]
				PositionChangedEventEvent(value0, value1);//[CS]
		}
		private Size m_tileSize;
		private Size m_layoutSize;
		private Point m_spacing;
		private GalleryLayoutScrollingHints m_hsh;
		private GalleryLayoutScrollingHints m_vsh;
		/// <summary>
		/// Initializes the layout class for a viewsize. From then on all items have a position.
		/// </summary>
		/// <param name="viewSize">size of the viewarea in which the items are displayed.</param>
		public abstract void initializeLayout(Size viewSize);
		/// <summary>
		/// Returns all items which are visible in a specified area.
		/// </summary>
		/// <param name="area"></param>
		public abstract VisibleGalleryItemCollection getVisibleItemsInArea(Rectangle area);
		/// <summary>
		/// Returns the caching strategy for partially visible GalleryItems.
		/// </summary>
		/// <returns></returns>
		public abstract GalleryCachingStrategy getCachingStrategy();
		/// <summary>
		/// Returns the location of the upper left corner of an item in virtual client coordinate space (0/0 is upper left pos. of first item).
		/// </summary>
		/// <param name="item"></param>
		public abstract Point getPosition(GalleryItemReference item);
		/// <summary>
		/// Returns the area allocated of an item in the virtual client coordinate space.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public abstract Rectangle getItemBounds(GalleryItemReference item);
		/// <summary>
		/// Returns the item to a specified position. If there is no item at the position null is returned.
		/// </summary>
		/// <param name="pos"></param>
		public abstract GalleryItemReference getItemAt(Point pos);
		/// <summary>
		/// Returns the item closest to a specific position. If there is no item at pos the item is taken that is closest.
		/// </summary>
		/// <param name="pos"></param>
		public abstract GalleryItemReference getItemNextTo(Point pos);
		/// <summary>
		/// Returns the item on the left to a position.
		/// </summary>
		/// <param name="item"></param>
		public abstract GalleryItemReference getItemLeftTo(GalleryItemReference item);
		/// <summary>
		/// Returns the item on the right to a position.
		/// </summary>
		/// <param name="item"></param>
		public abstract GalleryItemReference getItemRightTo(GalleryItemReference item);
		/// <summary>
		/// Returns the item below to a position.
		/// </summary>
		/// <param name="item"></param>
		public abstract GalleryItemReference getItemBelow(GalleryItemReference item);
		/// <summary>
		/// Returns the item above a position.
		/// </summary>
		/// <param name="item"></param>
		public abstract GalleryItemReference getItemAbove(GalleryItemReference item);
		/// <summary>
		/// Gets or sets the dimensions of one tile where an image is inserted, in pixel.
		/// </summary>
		public virtual Size TileSize
		{
			get
			{
				return m_tileSize;
			} //[CS]
			set
			{
				// Compares against the stored size before clamping, so a value above the limit
				// that clamps to the current size still fires LayoutParameterChangedEvent.
				if (m_tileSize != value)
				{
					// The size is stored before the event is raised, so handlers already read the
					// new TileSize.
					setTileSize(value);
					this.onLayoutParameterChanged();
				}
			} //[CS]
		}
		/// <summary>
		/// Gets or sets the space between to tiles, in pixel.
		/// </summary>
		public virtual Point Spacing
		{
			get
			{
				return m_spacing;
			} //[CS]
			set
			{
				// Unlike TileSize, there is no equality check here; assigning the same spacing
				// again still raises LayoutParameterChangedEvent.
				m_spacing = value;
				this.onLayoutParameterChanged();
			} //[CS]
		}
		/// <summary>
		/// Returns scrolling hints for the host control for horizontal scrolling of the items. Used by a host control to determine the scrolling increments for scrolling.
		/// </summary>
		public GalleryLayoutScrollingHints HorizontalScrollingHints
		{
			get
			{
				return m_hsh;
			} //[CS]
			set
			{
				// These hints are plain data. Changing them raises no event, so the host control
				// has to read them again itself.
				m_hsh = value;
			} //[CS]
		}
		/// <summary>
		/// Returns scrolling hints for the host control for vertical scrolling of the items. Used by a host control to determine the scrolling increments for scrolling.
		/// </summary>
		public GalleryLayoutScrollingHints VerticalScrollingHints
		{
			get
			{
				return m_vsh;
			} //[CS]
			set
			{
				m_vsh = value;
			} //[CS]
		}
		/// <summary>
		/// Gets or sets the current size of all items layouted, in pixel.
		/// </summary>
		public virtual Size LayoutSize
		{
			get
			{
				return m_layoutSize;
			} //[CS]
			set
			{
				if (m_layoutSize != value)
				{
					// The size is stored through the overridable setter before
					// LayoutSizeChangedEvent fires. A subclass that adjusts the value in
					// setLayoutSize decides what handlers then read.
					setLayoutSize(value);
					this.onLayoutSizeChanged();
				}
			} //[CS]
		}
		/// <summary>
		/// Gets the LayoutArea.
		/// </summary>
		/// <remarks>
		/// LayoutArea starts at the origin and has the <see cref="LayoutSize"/>.
		/// </remarks>
		public virtual Rectangle LayoutArea
		{
			get
			{
				Rectangle r;
				Size s;
				s = LayoutSize;
				// The area always starts at 0/0, the top-left corner of the first item in virtual
				// client space. Its size is LayoutSize.
				r = new Rectangle(new Point(), s);
				Rectangle r_r;//[CS]
				r_r = r;//[CS]
				System.GC.KeepAlive(this);//[CS]
				return r_r;//[CS]
			} //[CS]
		}
		/// <summary>
		/// Raises the <see cref="LayoutParameterChangedEvent"/> event.
		/// </summary>
		protected virtual void onLayoutParameterChanged()
		{
			LayoutParameterChangedEventHandler e;
			LayoutParameterChangedEventArgs ee;
			ee = new LayoutParameterChangedEventArgs();
			// The delegate is copied to a local first, so a handler removed on another thread
			// cannot turn it null between the check and the call.
			e = LayoutParameterChangedEventEvent;//[CS]
			if (e != null)//[CS]
				e(this, ee);
		}
		/// <summary>
		/// Raises the <see cref="LayoutSizeChangedEvent"/> event.
		/// </summary>
		protected virtual void onLayoutSizeChanged()
		{
			LayoutSizeChangedEventHandler e;
			LayoutSizeChangedEventArgs ee;
			ee = new LayoutSizeChangedEventArgs();
			e = LayoutSizeChangedEventEvent;//[CS]
			if (e != null)//[CS]
				e(this, ee);
		}
		/// <summary>
		/// Raises the <see cref="PositionChangedEvent"/> event.
		/// </summary>
		/// <param name="item">the moved item</param>
		/// <param name="oldPos">the old position of the item</param>
		protected virtual void onPositionChanged(GalleryItemReference item, Point oldPos)
		{
			PositionChangedEventHandler e;
			PositionChangedEventArgs ee;
			// The new position is asked from the layouter at raise time. Call this only after the
			// item has moved, or NewPosition will equal oldPos.
			Point newPos = getPosition(item);
			ee = new PositionChangedEventArgs(item, oldPos, newPos);
			e = PositionChangedEventEvent;//[CS]
			if (e != null)//[CS]
				e(this, ee);
		}
		/// <summary>
		/// Raises the <see cref="PositionChangedEvent"/> event for all items.
		/// </summary>
		protected virtual void onPositionsChanged()
		{
			PositionChangedEventHandler e;
			PositionChangedEventArgs ee;
			// The no-argument args leave Item null, which tells handlers through AllItems that
			// every item may have moved.
			ee = new PositionChangedEventArgs();
			e = PositionChangedEventEvent;//[CS]
			if (e != null)//[CS]
				e(this, ee);
		}
		/// <summary>
		/// Sets the <see cref="TileSize"/>.
		/// </summary>
		/// <remarks>
		/// Should be overridden to check range of the value.
		/// </remarks>
		/// <param name="newTileSize">new size of a tile</param>
		protected virtual void setTileSize(Size newTileSize)
		{
			// Each side is capped at 65535. For example 70000x300 becomes 65535x300. Negative
			// values pass through unchanged.
			Size s = new Size(Math.Min(newTileSize.Width, 65535), Math.Min(newTileSize.Height, 65535));
			m_tileSize = s;
			System.GC.KeepAlive(this);//[CS]
		}
		/// <summary>
		/// Sets the <see cref="LayoutSize"/>.
		/// </summary>
		/// <remarks>
		/// Should be overridden to check range of the value.
		/// </remarks>
		/// <param name="newLayoutSize"></param>
		protected virtual void setLayoutSize(Size newLayoutSize)
		{
			// Stored with no range check. Subclasses are expected to validate the value before it
			// gets here.
			m_layoutSize = newLayoutSize;
		}
		/// <summary>
		/// Frees any system resources that the GalleryLayouter might use
		/// </summary>
		public virtual void dispose()
		{
		}
		public GalleryLayouter()
		{
		}
	}
	public class LayoutScaleChangedEventArgs
	{
		/// <summary>
		/// Both values are kept as given. Nothing checks that they differ or are positive.
		/// </summary>
		public LayoutScaleChangedEventArgs(double oldScale, double newScale)
		{
			m_oldScale = oldScale;
			m_newScale = newScale;
		}
		private double m_newScale;
		private double m_oldScale;
		/// <summary>
		/// the new scale
		/// </summary>
		public double Scale
		{
			get
			{
				return m_newScale;
			} //[CS]
			set
			{
				m_newScale = value;
			} //[CS]
		}
		/// <summary>
		/// the scale which was set before
		/// </summary>
		public double OldScale
		{
			get
			{
				return m_oldScale;
			} //[CS]
			set
			{
				m_oldScale = value;
			} //[CS]
		}
	}
}
