namespace calnera.browser.gallery

{
	/// <summary>
	/// Summary description for GalleryItemStyler.
	/// </summary>
	public abstract class GalleryItemStyler
	{
		/// <summary>
		/// Provides information about how to paint an item.
		/// </summary>
		public delegate void ItemStyleChangedEventHandler(GalleryItemStyler sender);

		/// <summary>
		/// Holds the combined handler list; null means no subscriber. The accessors below rebuild
		/// it on every add and remove instead of changing it in place.
		/// </summary>
		private ItemStyleChangedEventHandler ItemStyleChangedEventEvent;

		public event ItemStyleChangedEventHandler ItemStyleChangedEvent
		{
			// Synchronized locks on this instance, so two threads adding handlers at once cannot
			// lose one of them in the read, combine and write step.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				ItemStyleChangedEventEvent = (ItemStyleChangedEventHandler)System.Delegate.Combine(this.ItemStyleChangedEventEvent, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				ItemStyleChangedEventEvent = (ItemStyleChangedEventHandler)System.Delegate.Remove(this.ItemStyleChangedEventEvent, value);
			}
		}

		protected void raise_ItemStyleChangedEvent(GalleryItemStyler value0)
		{
			// The field is read twice, so a handler removed on another thread between the check
			// and the call can leave a null delegate to invoke.
			if (ItemStyleChangedEventEvent != null)//[CS]
				ItemStyleChangedEventEvent(value0);//[CS]
		}
		private bool m_showLabel;
		private System.Drawing.Image m_backgroundImage;
		private System.Drawing.Color m_backgroundColor;
		private System.Drawing.Image m_emptyBackgroundImage;
		private System.Drawing.Color m_emptyBackgroundColor;
		private System.Drawing.Color m_foregroundColor;
		/// <summary>
		/// Is called by the painter to paint an item.
		/// </summary>
		/// <param name="item">item to paint</param>
		/// <param name="isSelected">whether the item is selected</param>
		/// <param name="hasFocus">whether the item has the focus</param>
		/// <param name="graphics">the graphics to paint on</param>
		/// <param name="itemBounds">where the item should be painted</param>
		public abstract void paintItem(GalleryItem item, bool isSelected, bool hasFocus, System.Drawing.Graphics graphics, System.Drawing.Rectangle itemBounds);

		/// <summary>
		/// Returns a new rectangle in the location and size of the image of this item displayed at the specified rectangle.
		/// </summary>
		/// <remarks>This methods doesn't repaint the image, only returns the location and the size. This method is necessary because the location of
		/// the image isn't always identical with the <paramref name="itemBounds"/>.</remarks>
		/// <param name="item">The item</param>
		/// <param name="itemBounds">The bounds in which the item was painted.</param>
		public abstract System.Drawing.Rectangle getItemImageBounds(GalleryItem item, System.Drawing.Rectangle itemBounds);
		/// <summary>
		/// Gets or sets the image which is drawn as the item background.
		/// </summary>
		public System.Drawing.Image BackgroundImage
		{
			get
			{
				return m_backgroundImage;
			} //[CS]
			set
			{
				// An event fires only when the reference changes; setting the same image again
				// raises nothing.
				if (value != m_backgroundImage)
				{
					m_backgroundImage = value;
					if (ItemStyleChangedEventEvent != null)//[CS]
						ItemStyleChangedEventEvent(this);
				}
			} //[CS]
		}
		/// <summary>
		/// Gets or sets the background color of the item.
		/// </summary>
		public System.Drawing.Color BackgroundColor
		{
			get
			{
				return m_backgroundColor;
			} //[CS]
			set
			{
				if (value != m_backgroundColor)
				{
					m_backgroundColor = value;
					if (ItemStyleChangedEventEvent != null)//[CS]
						ItemStyleChangedEventEvent(this);
				}
			} //[CS]
		}
		/// <summary>
		/// Gets or sets the image which is drawn as the background of an item which is empty.
		/// </summary>
		public System.Drawing.Image EmptyBackgroundImage
		{
			get
			{
				// With no empty-tile image set, empty tiles fall back to the normal background
				// image, so they look like filled tiles until one is given.
				if (m_emptyBackgroundImage != null)//[CS]
					return m_emptyBackgroundImage;
				return m_backgroundImage;
			} //[CS]
			set
			{
				if (value != m_emptyBackgroundImage)
				{
					m_emptyBackgroundImage = value;
					if (ItemStyleChangedEventEvent != null)//[CS]
						ItemStyleChangedEventEvent(this);
				}
			} //[CS]
		}
		/// <summary>
		/// Gets or sets the background color of an item that is empty.
		/// </summary>
		public System.Drawing.Color EmptyBackgroundColor
		{
			get
			{
				// Color.Empty stands for "not set" here, so setting EmptyBackgroundColor to
				// Color.Empty brings back the normal background colour. A colour with all-zero
				// channels that was not made as Color.Empty still counts as set.
				if (!m_emptyBackgroundColor.IsEmpty)
				{
					System.GC.KeepAlive(this);
					return m_emptyBackgroundColor;
				}
				return m_backgroundColor;
			} //[CS]
			set
			{
				// The comparison is against the stored field, not the getter's fallback, so
				// setting the colour that is already in use through the fallback still stores it
				// and fires an event.
				if (value != m_emptyBackgroundColor)
				{
					m_emptyBackgroundColor = value;
					if (ItemStyleChangedEventEvent != null)//[CS]
						ItemStyleChangedEventEvent(this);
				}
			} //[CS]
		}
		/// <summary>
		/// Gets or sets whether the name is displayed
		/// </summary>
		public virtual bool ShowLabel
		{
			get
			{
				return m_showLabel;
			} //[CS]
			set
			{
				// Unlike the other style properties, this one stores the value without raising
				// ItemStyleChangedEvent. Callers that need a repaint must call
				// fireItemStyleChangedEvent themselves.
				m_showLabel = value;
			} //[CS]
		}
		/// <summary>
		/// Gets or sets the foreground color of the items text.
		/// </summary>
		public System.Drawing.Color ForegroundColor
		{
			get
			{
				return m_foregroundColor;
			} //[CS]
			set
			{
				if (value != m_foregroundColor)
				{
					m_foregroundColor = value;
					if (ItemStyleChangedEventEvent != null)//[CS]
						ItemStyleChangedEventEvent(this);
				}
			} //[CS]
		}
		/// <summary>
		/// Lets a caller or subclass announce a style change that went through no property setter,
		/// such as ShowLabel or a change in a subclass's own state.
		/// </summary>
		public void fireItemStyleChangedEvent()
		{
			if (ItemStyleChangedEventEvent != null)//[CS]
				ItemStyleChangedEventEvent(this);
		}
		/// <summary>
		/// Returns a clipping area for an item.
		/// </summary>
		/// <returns></returns>
		public virtual System.Drawing.Rectangle getItemClippingBounds(GalleryItem item, System.Drawing.Rectangle itemBounds)
		{
			// By default clipping uses the whole tile. A subclass that paints outside the tile
			// must widen this rectangle.
			return itemBounds;
		}
		/// <summary>
		/// Frees any system resources that the GalleryItemStyler might use
		/// </summary>
		public virtual void dispose()
		{
		}
	}
}
