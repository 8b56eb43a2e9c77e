using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// An ordered list of scan blocks. Each item is written as a repeated "EmChannelScan" child,
    /// and that order is kept on load.
    /// </summary>
    public class EmChannelScansMetadata : Collection<EmChannelScanMetadata>, IXPersistable
    {
        #region Public methods 

        /// <summary>
        /// Clone this entity and all sub-entities.
        /// </summary>
        /// <returns>The copied clone</returns>
        public EmChannelScansMetadata Clone()
        {
            // Each item is cloned, so the new list shares no scan instances with the source.
            EmChannelScansMetadata metadata = new EmChannelScansMetadata();
            foreach (EmChannelScanMetadata s in this)
                metadata.Add(s.Clone());
            return metadata;
        }


        /// <summary> Serializes all member data to the specified node. </summary>
        /// <param name="st">Node to store data to (<b>not null</b>)</param>
        public void SaveToXml(IXStorage st)
        {
            // Existing child nodes are removed first so that scans deleted from the list do not
            // stay in the XML.
            st.RemoveNodes();
            foreach (EmChannelScanMetadata scan in this)
                st.SaveAddElementData("EmChannelScan", scan);
        }


        /// <summary> Restores all member data from the specified node. </summary>
        /// <param name="st">Node to restore data from (<b>not null</b>)</param>
        public void LoadFromXml(IXStorage st)
        {
            // The list is cleared so that a reload replaces the contents instead of appending to
            // them.
            Clear();

            // If no matching children exist, the list stays empty.
            IEnumerable<IXStorage> nodes = st.GetElements("EmChannelScan");
            foreach (IXStorage node in nodes)
            {
                EmChannelScanMetadata scanMetadata = new EmChannelScanMetadata();
                scanMetadata.LoadFromXml(node);
                Add(scanMetadata);
            }
        }
        #endregion
    }
}
