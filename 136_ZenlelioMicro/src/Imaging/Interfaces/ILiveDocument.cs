namespace Zenlelio.Micro.Imaging.Interfaces {
    /// <summary>
    /// These are the dictionary keys that the live connection methods of <see cref="ILiveDocument"/>
    /// look up. Changing a value breaks any caller that passes the literal string.
    /// </summary>
    public static class LiveDocumentKeys
    {
        public const string StartLiveConnectionKeySharedMemoryName = "SharedMemoryObjectName";
        public const string StartLiveConnectionKeyNumberOfChannels = "NumberOfChannels";

        public const string UpdateLiveConnectionParametersKeyViewportZoom = "ViewportZoom";
        public const string UpdateLiveConnectionParametersKeyViewportRect = "ViewportRect";
        public const string UpdateLiveConnectionParametersKeyChannel = "Channel";
    }

    public interface ILiveDocument
    {
        bool IsLiveConnectionActive { get; }
        
        /// <summary>
        /// Parameters may be null for start and stop, but never for UpdateLiveConnectionParameters.
        /// </summary>
        void StartLiveConnection(IReadOnlyDictionary<string, object>? parameters);
        void StopLiveConnection(IReadOnlyDictionary<string, object>? parameters);
        void UpdateLiveConnectionParameters(IReadOnlyDictionary<string, object> parameters);
    }
}
