namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Multichannel t-total info item
    /// </summary>
    public struct MbGrpTotalTInfoItem
    {
        /// <summary>
        /// Gets the starting t value
        /// </summary>
        public int StartT { get; set; }

        /// <summary>
        /// Gets the t size
        /// </summary>
        public int SizeT { get; set; }
    }
}
