namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Defines the segment types of a ZIS RAW file.
    /// </summary>
    public enum SegmentType
    {
        /// <summary>
        /// File header segment.
        /// </summary>
        FileHeader = 0,

        /// <summary>
        /// Sub block directory segment.
        /// </summary>
        SubBlockDirectory = 1,

        /// <summary>
        /// Sub block segment.
        /// </summary>
        SubBlock = 2,

        /// <summary>
        /// Metadata segment.
        /// </summary>
        Metadata = 3,

        /// <summary>
        /// Attachment directory segment.
        /// </summary>
        AttachmentDirectory = 4,

        /// <summary>
        /// Attachment segment.
        /// </summary>
        Attachment = 5,

        /// <summary>
        /// Deleted segment.
        /// </summary>
        Deleted = 6,

        /// <summary>
        /// Unknown segment.
        /// </summary>
        Unknown = 7,
    }
}
