/*
 * Holds an ordered collection of track metadata that round-trips through XML without losing
 * sibling elements it does not model. On load, every child element not named Track is copied into
 * Storage, and tracks are rebuilt from the Track elements. On save, the stored elements are
 * written back first, followed by one Track element per track. Tracks are found by Id or by a
 * channel id in their ChannelRefs, and channel renames are applied to every track in place.
 */
using System.Collections.ObjectModel;

using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Collection of tracks for metadata.
    /// </summary>
    public class DimensionTrackMetadataCollection : Collection<DimensionTrackMetadata>, IXPersistable
    {
        /// <summary>
        /// Holds the non-Track elements kept between LoadFromXml and SaveToXml. Clone copies its
        /// content into the new collection's own storage.
        /// </summary>
        private IXStorage storage = new XStorage("tmp");

        public IXStorage Storage
        {
            get => storage;
            set => storage = value;
        }

        /// <summary>
        /// Returns the first track with a matching Id; otherwise a new track with that Id is
        /// appended and returned.
        /// </summary>
        public DimensionTrackMetadata Open(string id)
        {
            foreach (var track in this)
            {
                if (track.Id == id)
                {
                    return track;
                }
            }

            var tmp = new DimensionTrackMetadata();
            tmp.Id = id;
            Add(tmp);

            return tmp;
        }

        /// <summary>
        /// Returns the first track with a matching Id, or null when none matches.
        /// </summary>
        public DimensionTrackMetadata Find(string id)
        {
            foreach (DimensionTrackMetadata track in this)
            {
                if (track.Id == id)
                {
                    return track;
                }
            }

            return null;
        }

        public DimensionTrackMetadataCollection Clone()
        {
            var dtmc = new DimensionTrackMetadataCollection();
            // Merges the stored extra elements into the fresh storage so the clone saves them as
            // well.
            dtmc.Storage.MergeAddXmlContent(Storage);
            foreach (var track in this)
            {
                dtmc.Add(track.Clone());
            }
            return dtmc;
        }

        public void LoadFromXml(IXStorage st)
        {
            Clear();
            // Storage is emptied so that elements from an earlier load do not accumulate alongside
            // this one.
            Storage.RemoveNodes();
            foreach (var elt in st.GetElements(null))
            {
                if (elt.Name != "Track")
                {
                    // not track position definition: store for restoring later
                    Storage.SetElement(elt);
                }
            }
            foreach (var xt in st.GetElements("Track"))
            {
                var track = new DimensionTrackMetadata();
                track.LoadFromXml(xt);
                // always add, although track might be empty
                Add(track);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            // Stored elements are written before the tracks, so in the saved element they precede
            // all Track children.
            foreach (var elt in Storage.GetElements(null))
            {
                st.SetElement(elt);
            }
            foreach (var track in this)
            {
                st.SaveAddElementData("Track", track);
            }
        }

        /// <summary>
        /// Keeps each reference at its position: with ChannelRefs [a, b, c], renaming b to x gives
        /// [a, x, c].
        /// </summary>
        public void RenameChannelReferenceInTracks(string oldId, string newId)
        {
            foreach (var track in this)
            {
                // sanity checks
                if (track.HasChannelRefs &&
                    track.ChannelRefs.Contains(oldId))
                {
                    int channelRefIndex = track.ChannelRefs.IndexOf(oldId);
                    track.ChannelRefs.Remove(oldId);
                    track.ChannelRefs.Insert(channelRefIndex, newId);
                }
            }
        }

        /// <summary>
        /// Returns the first track, in list order, whose ChannelRefs contain the id, or null if
        /// there is none.
        /// </summary>
        public DimensionTrackMetadata FindTrackByChannelReference(string channelReferenceId)
        {
            foreach (var track in this)
            {
                if (track.HasChannelRefs &&
                    track.ChannelRefs.Contains(channelReferenceId))
                {
                    return track;
                }
            }

            return null;
        }
    }
}
