namespace Zenlelio.Micro.Imaging.Interfaces
{
    /// <summary>
    /// Defines an acquisition controlled image document methods.
    /// </summary>
    public interface IAcquisitionImageDocument
    {
        /// <summary>
        /// Gets a value indicating whether the pause state instance is ON.
        /// </summary>
        bool Pause { get; }

    }
}
