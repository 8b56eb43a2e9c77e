namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Defines an interface for providing read-access for a given attachment.
    /// </summary>
    public interface IReadAttachment
    {
        /// <summary>
        /// Reads an attachment for a given name.
        /// </summary>
        /// <param name="attachmentName">The name of the requested attachment.</param>
        /// <returns>The ultimate container of the requested attachment.</returns>
        BinaryData ReadAttachment(string attachmentName);
    }
}
