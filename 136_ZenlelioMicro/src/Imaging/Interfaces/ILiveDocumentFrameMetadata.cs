/*
 * Reports live frame progress as a nullable last updated line and a channel-to-line map updated in
 * batches, with weak change notifications.
 */
namespace Zenlelio.Micro.Imaging.Interfaces {
    using System.Runtime.CompilerServices;

    public interface ILiveDocumentFrameMetadata : INotifyWeakPropertyChanged {

        int? LastUpdatedLineNumber { get; set; }

        IReadOnlyDictionary<int, int> LastUpdatedLinePerChannel { get; }

        void UpdateLastUpdatedLinePerChannel(IEnumerable<(int channelIndex, int lastUpdatedLine)> lineUpdates);
    }

}
