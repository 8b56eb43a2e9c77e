using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Encapsulates metadata about multichannel processing psf histogramm matching information,
    /// </summary>
    public class ProcessingPSFChannelMetadataCollection : Collection<ProcessingPSFChannelMetadata>, IXPersistable
    {
        /// <summary>
        /// Returns the channel metadata for an id if available, creates otherwise
        /// </summary>
        /// <param name="id">the id of the object</param>
        public ProcessingPSFChannelMetadata Open(string id)
        {
            // Linear search by Id; with duplicate ids the first match wins.
            foreach (ProcessingPSFChannelMetadata info in this)
            {
                if (info.Id == id)
                {
                    return info;
                }
            }

            // An unknown id creates and appends a new channel, so Open grows the collection.
            ProcessingPSFChannelMetadata newInfo = new ProcessingPSFChannelMetadata();
            newInfo.Id = id;
            this.Add(newInfo);
            return newInfo;
        }

        /// <summary>
        /// Returns the channel metadata for an id if available, <c>null</c> otherwise
        /// </summary>
        /// <param name="id">the id of the object</param>
        public ProcessingPSFChannelMetadata Find(string id)
        {
            foreach (ProcessingPSFChannelMetadata info in this)
            {
                if (info.Id == id)
                {
                    return info;
                }
            }

            // Unlike Open, Find never changes the collection.
            return null;
        }

        /// <summary>
        /// Grows or shrinks the collection to exactly size entries; new entries get ids derived
        /// from their index.
        /// </summary>
        public void SetSize(int size)
        {
            for (int i = this.Count; i < size; i++)
            {
                ProcessingPSFChannelMetadata meta = new ProcessingPSFChannelMetadata();
                meta.AssignIdForIndex(i);
                this.Add(meta);
            }

            // Removal runs from the end so earlier indices stay valid while items are removed.
            for (int i = this.Count - 1; i >= size; i--)
            {
                this.RemoveAt(i);
            }
        }

        /// <summary>
        /// Sets the channel at the specified index.
        /// </summary>
        public void SetAt(int index, ProcessingPSFChannelMetadata channel)
        {
            // For an index past the end, the gap is filled first so the new channel lands at
            // exactly that index.
            if (index >= this.Count)
            {
                this.SetSize(index);
                this.Add(channel);
            }
            else
            {
                this[index] = channel;
            }
        }

        /// <summary>
        /// Creates an explicit copy of this collection.
        /// </summary>
        public ProcessingPSFChannelMetadataCollection Clone()
        {
            ProcessingPSFChannelMetadataCollection collection = new ProcessingPSFChannelMetadataCollection();
            foreach (var channel in this)
            {
                // Each channel is cloned, so the copy shares no channel objects with this
                // collection.
                collection.Add(channel.Clone() as ProcessingPSFChannelMetadata);
            }

            return collection;
        }

        #region IXPersistable implementation

        /// <summary>
        /// Will load all individual channel information from the parent xml storage element.
        /// </summary>
        /// <param name="st">The parent xml storage object to load all individual channel informations from.</param> 
		public void LoadFromXml(IXStorage st)
        {
            // Loading replaces the whole contents; elements with other names are skipped.
            this.Clear();
            int index = 0;
            foreach (IXStorage channelStorage in st.GetElements(null))
            {
                string name = channelStorage.Name;
                int id = -1;
                // Names like "c3" are indexed channel elements; a suffix that is not an integer
                // keeps id at -1, and the element still loads as a channel.
                if (name.StartsWith("c", false, CultureInfo.InvariantCulture) && name.Length > 1)
                {
                    if (!int.TryParse(name.AsSpan(1), out id))
                    {
                        id = -1;
                    }

                    index++;
                    name = "Channel";
                }

                if (name == "Channel")
                {
                    ProcessingPSFChannelMetadata channel = new ProcessingPSFChannelMetadata();
                    channel.LoadFromXml(channelStorage);

                    // backup: we assigned an explicit ID, we should restore it
                    if (id >= 0 && string.IsNullOrEmpty(channel.Id))
                    {
                        // The id parsed from the element name is used only when the content
                        // holds no id.
                        channel.AssignIdForIndex(id);
                    }

                    this.Add(channel);
                }
            }
        }

        /// <summary>
        /// Will save all individual information to the specified xml storage.
        /// </summary>
        /// <param name="st">The parent xml storage object to save all information to.</param>
		public void SaveToXml(IXStorage st)
        {
            // Old child nodes are removed first so channels deleted from the collection do not
            // persist.
            st.RemoveNodes();
            int index = 0;
            foreach (ProcessingPSFChannelMetadata channel in this)
            {
                // We add the index as part of the element name to gracefully support reopening SCN files
                // Nevertheless, loading potentially old files only contains the channel containers
                // with no name, but in proper order, hence reading does not need to care about the index.
                st.SaveElementData("c" + index, channel);
                index++;
            }
        }

        #endregion
    }
}
