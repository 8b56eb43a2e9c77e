/*
 * Ordered collection of iterative deconvolution channels that persists itself as child elements
 * named Channel and can deep-copy its items.
 */
using System.Linq;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Imaging.Metadata
{
    public class IterativeDeconvolutionChannelMetadataCollection : Collection<IterativeDeconvolutionChannelMetadata>, IXPersistable
    {
        private const string ChannelName = "Channel";

        /// <see cref="IXPersistable.LoadFromXml" />
        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes a load replace the existing channels instead of appending to
            // them.
            Clear();
            // Every element returned by GetElements(null) becomes a channel; element names are not
            // compared with Channel here.
            foreach (IXStorage elemStorage in st.GetElements(null))
            {                
                IterativeDeconvolutionChannelMetadata metadata = new IterativeDeconvolutionChannelMetadata();
                metadata.LoadFromXml(elemStorage);
                Add(metadata);
            }
        }

        /// <see cref="IXPersistable.SaveToXml" />
        public void SaveToXml(IXStorage st)
        {
            // Existing child nodes are removed before writing, so a save reflects exactly the
            // current items in collection order.
            st.RemoveNodes();
            foreach (IterativeDeconvolutionChannelMetadata item in this)
            {
                st.SaveAddElementData(ChannelName, item);
            }
        }

        public IterativeDeconvolutionChannelMetadataCollection Clone()
        {
            var collection = new IterativeDeconvolutionChannelMetadataCollection();
            foreach (IterativeDeconvolutionChannelMetadata item in this)
            {
                collection.Add((IterativeDeconvolutionChannelMetadata)item.Clone());
            }
            return collection;
        }

        public IterativeDeconvolutionChannelMetadata? FindById(string id)
        {
            // Returns the first match only, so with duplicate Ids later channels are never found;
            // the comparison is exact and case-sensitive, and null comes back when nothing
            // matches.
            return this.FirstOrDefault(item => item.Id == id);
        }
    }
}
