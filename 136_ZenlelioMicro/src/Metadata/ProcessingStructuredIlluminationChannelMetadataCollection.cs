using System.Collections.ObjectModel;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Encapsulates metadata about multichannel SIM processing information,
    /// </summary>
    public class ProcessingStructuredIlluminationChannelMetadataCollection : Collection<ProcessingStructuredIlluminationChannelMetadata>, IXPersistable
    {
        #region IXPersistable implementation

        /// <summary>
        /// Will load from XML.
        /// </summary>
        /// <param name="st">The st.</param>
		public void LoadFromXml(IXStorage st)
        {
            // Loading replaces the existing channels; every child element becomes a channel,
            // whatever its name.
            this.Clear();

            foreach (IXStorage channelStorage in st.GetElements(null))
            {
                ProcessingStructuredIlluminationChannelMetadata channel = new ProcessingStructuredIlluminationChannelMetadata();
                channel.LoadFromXml(channelStorage);
                this.Add(channel);
            }
        }

        /// <summary>
        /// Will save to XML.
        /// </summary>
        /// <param name="st">The st.</param>
		public void SaveToXml(IXStorage st)
        {
            // Existing children are removed so the saved list matches the collection exactly.
            st.RemoveNodes();
            foreach (ProcessingStructuredIlluminationChannelMetadata channel in this)
            {
                st.SaveAddElementData("Channel", channel);
            }
        }

        /// <summary>
        /// Creats an explicit copy of this store and returns it.
        /// </summary>
        /// <returns></returns>
        public ProcessingStructuredIlluminationChannelMetadataCollection Clone()
        {
            ProcessingStructuredIlluminationChannelMetadataCollection clone = new ProcessingStructuredIlluminationChannelMetadataCollection();
            foreach (ProcessingStructuredIlluminationChannelMetadata channel in this)
            {
                // Channels are cloned individually, so edits to the copy do not affect this
                // collection.
                clone.Add(channel.Clone() as ProcessingStructuredIlluminationChannelMetadata);
            }

            return clone;
        }

        #endregion
    }
}
