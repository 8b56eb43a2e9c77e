namespace calnera.browser.filter
{
	public unsafe partial class DataBufferArray
	{
		/// <summary>The buffer at index i (DataBufferPtr.Zero until a strategy sets it).</summary>
		public DataBufferPtr this[int i]
		{
			get
			{
				return m_items[i];
			}
			set
			{
				m_items[i] = value;
			}
		}
	}
}
