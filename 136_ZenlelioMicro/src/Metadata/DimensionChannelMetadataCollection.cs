/*
 * Keeps an ordered, thread-synchronized list of per-channel metadata entries that can also be read
 * from and written to XML. All storage goes through one SynchronizedCollection: the IList members
 * forward to it, and enumeration holds its SyncRoot lock. Channels are looked up by Id with a
 * linear scan, where Open creates and appends an entry on a miss and Find returns null. They can
 * also be addressed by position, where SetSize and SetAt pad the list with entries whose ids come
 * from AssignIdForIndex. SynchronizeFrom grows the list to the channel count of an image
 * container's bounds and fills in missing ids, bit counts and pixel types.
 */
using System.Collections;
using System.Collections.Generic;

using Zenlelio.Micro;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata
{
    public class DimensionChannelMetadataCollection : IList<DimensionChannelMetadata>, IXPersistable
    {
        /// <summary>
        /// Backing store for all members. SynchronizedCollection serializes each individual call on
        /// its SyncRoot.
        /// </summary>
        private readonly SynchronizedCollection<DimensionChannelMetadata> internalCollection = new SynchronizedCollection<DimensionChannelMetadata>();

        public int Count => internalCollection.Count;

        public bool IsReadOnly => ((ICollection<DimensionChannelMetadata>)internalCollection).IsReadOnly;

        public DimensionChannelMetadata this[int index]
        {
            get => ((IList<DimensionChannelMetadata>)internalCollection)[index];
            set => ((IList<DimensionChannelMetadata>)internalCollection)[index] = value;
        }

        /// <summary>
        /// Returns the first entry whose Id equals id, using ordinal string equality. On a miss it
        /// appends a new entry with that Id, so later calls with the same id return that same
        /// object.
        /// </summary>
        public DimensionChannelMetadata Open(string id)
        {
            foreach (var ch in this)
            {
                if (ch.Id == id)
                {
                    return ch;
                }
            }

            var dimCh = new DimensionChannelMetadata();
            dimCh.Id = id;
            Add(dimCh);

            return dimCh;
        }

        /// <summary>
        /// Uses the same linear scan as Open but creates nothing, and returns null when no entry
        /// has that id.
        /// </summary>
        public DimensionChannelMetadata Find(string id)
        {
            foreach (var ch in this)
            {
                if (ch.Id == id)
                {
                    return ch;
                }
            }

            return null;
        }

        /// <summary>
        /// Bit count and pixel type are overwritten even when Open returned an existing entry.
        /// </summary>
        public DimensionChannelMetadata OpenAndInitialize(string id, int componentBitCount, PixelType pixelType)
        {
            var channel = Open(id);
            channel.ComponentBitCount = componentBitCount;
            channel.PixelType = pixelType;
            return channel;
        }

        /// <summary>
        /// Channels are created only up to bounds.SizeC, but the bit-count fill below runs over
        /// every entry, including any beyond SizeC.
        /// </summary>
        public void SynchronizeFrom(IImageContainer imageContainer, SubsetBounds bounds)
        {
            if (bounds == null)
            {
                // A null bounds means the container's full bounds.
                bounds = imageContainer.Bounds;
            }

            // Without a valid C dimension the list is not resized and no ids are assigned; only
            // the fill loop below runs.
            if (bounds.ValidC)
            {
                for (int ci = 0; ci < bounds.SizeC; ci++)
                {
                    // Entries are appended in order, so ci equals Count here. For example, with 2
                    // entries and SizeC 4, ci 2 and ci 3 each add one entry.
                    if (ci >= Count)
                    {
                        var dc = new DimensionChannelMetadata();
                        // Uses the pixel type for this subset and channel, else the one for the
                        // channel alone, else the new entry's default.
                        dc.PixelType = imageContainer.GetPixelType(bounds, ci) ?? imageContainer.GetPixelType(ci) ?? dc.PixelType;
                        Add(dc);
                    }

                    // Existing ids are kept; only null or empty ones get the id generated for
                    // their index.
                    if (string.IsNullOrEmpty(this[ci].Id))
                    {
                        this[ci].AssignIdForIndex(ci);
                    }
                }
            }

            for (int ci = 0, count = Count; ci < count; ci++)
            {
                var dc = this[ci];
                var imageInformation = imageContainer.Metadata.Information;
                // A zero bit count marks the entry as unset. It then takes both bit count and
                // pixel type from the image-wide information, replacing any pixel type set in the
                // loop above.
                if (dc.ComponentBitCount == 0)
                {
                    dc.ComponentBitCount = imageInformation.Image.ComponentBitCount;
                    dc.PixelType = imageInformation.Image.PixelType;
                }
            }
        }

        /// <summary>
        /// Grows by appending entries with generated ids, or shrinks by removing from the end. For
        /// example, Count 5 and size 3 removes index 4 then index 3, and a size equal to Count does
        /// nothing.
        /// </summary>
        public void SetSize(int size)
        {
            for (int ci = Count; ci < size; ci++)
            {
                var dc = new DimensionChannelMetadata();
                dc.AssignIdForIndex(ci);
                Add(dc);
            }

            for (int ci = Count - 1; ci >= size; ci--)
            {
                RemoveAt(ci);
            }
        }

        /// <summary>
        /// Past the end, the gap is padded first: with Count 2 and index 5, SetSize(5) adds entries
        /// 2 to 4 and Add puts dimensionChannel at 5. Within range, the entry is replaced in place.
        /// </summary>
        public void SetAt(int index, DimensionChannelMetadata dimensionChannel)
        {
            if (index >= Count)
            {
                SetSize(index);
                Add(dimensionChannel);
                return;
            }

            this[index] = dimensionChannel;
        }

        /// <summary>
        /// Each entry is copied with its own Clone and appended in the same order.
        /// </summary>
        public DimensionChannelMetadataCollection Clone()
        {
            var dcmc = new DimensionChannelMetadataCollection();
            foreach (var ch in this)
            {
                dcmc.Add(ch.Clone());
            }

            return dcmc;
        }

        /// <summary>
        /// Existing entries are discarded first, then one entry is built per Channel element in
        /// document order.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            Clear();
            foreach (var xe in st.GetElements("Channel"))
            {
                var ch = new DimensionChannelMetadata();
                ch.LoadFromXml(xe);
                Add(ch);
            }
        }

        /// <summary>
        /// Existing nodes are removed first, then one Channel element is written per entry in list
        /// order.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach (var ch in this)
            {
                st.SaveAddElementData("Channel", ch);
            }
        }

        public int IndexOf(DimensionChannelMetadata item) => ((IList<DimensionChannelMetadata>)internalCollection).IndexOf(item);

        public void Insert(int index, DimensionChannelMetadata item) => ((IList<DimensionChannelMetadata>)internalCollection).Insert(index, item);

        public void RemoveAt(int index) => ((IList<DimensionChannelMetadata>)internalCollection).RemoveAt(index);

        public void Add(DimensionChannelMetadata item) => ((ICollection<DimensionChannelMetadata>)internalCollection).Add(item);

        public void Clear() => ((ICollection<DimensionChannelMetadata>)internalCollection).Clear();

        public bool Contains(DimensionChannelMetadata item) => ((ICollection<DimensionChannelMetadata>)internalCollection).Contains(item);

        public void CopyTo(DimensionChannelMetadata[] array, int arrayIndex) => ((ICollection<DimensionChannelMetadata>)internalCollection).CopyTo(array, arrayIndex);

        public bool Remove(DimensionChannelMetadata item) => ((ICollection<DimensionChannelMetadata>)internalCollection).Remove(item);

        /// <summary>
        /// The SyncRoot lock is taken on the first MoveNext and held until the loop ends or the
        /// enumerator is disposed. Other threads using the collection therefore block for a whole
        /// foreach, while calls made inside the loop on the same thread reenter the lock.
        /// </summary>
        public IEnumerator<DimensionChannelMetadata> GetEnumerator()
        {
            lock (internalCollection.SyncRoot)
            {
                foreach (var element in internalCollection)
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// The non-generic path uses the same locking as the generic enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (internalCollection.SyncRoot)
            {
                foreach (var element in internalCollection)
                {
                    yield return element;
                }
            }
        }
    }
}
