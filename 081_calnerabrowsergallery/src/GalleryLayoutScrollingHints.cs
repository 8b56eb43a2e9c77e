namespace calnera.browser.gallery

{
	/// <summary>
	/// Holds scrolling hints for scrollbar in a host control.
	/// </summary>
	public struct GalleryLayoutScrollingHints
	{
		/// <summary>
		/// the size in pixel the scrollbar should change on one row (if the layouter does not layout in scrollunits)
		/// </summary>
		public int SmallChange;
		/// <summary>
		/// the size in pixel the scrollbar should change on one page
		/// </summary>
		public int LargeChange;
		/// <summary>
		/// Sets both step sizes in pixels, SmallChange for one row and LargeChange for one page.
		/// </summary>
		public GalleryLayoutScrollingHints(int smallChange, int largeChange)
		{
			SmallChange = smallChange;
			LargeChange = largeChange;
		}
	}
}
