/*
 * Keeps metadata tags unique by id in an observable keyed collection and moves them to and from
 * OLE streams and XML storage. Reading through the id indexer adds an empty tag when the id is
 * missing, so lookups change the collection, and the merge and XML-load paths rely on this. Merges
 * add absent tags but only overwrite the value of a tag already present, which keeps the existing
 * instance.
 */
using System;
using System.Collections.ObjectModel;

using Zenlelio.Micro.Win32.Storage;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Collection of <see cref="ZviTag"/> with generic int-indexer.
    /// </summary>
    public class ZviTagCollection : ObservableKeyedCollection<int, ZviTag>, IOleSerializable, IXPersistable, IGetPersistenceGuid
    {
        #region Properties

        public ZviTag this[int id]
        {
            get
            {
                // A missing id is added as a tag with no value, so this getter does not fail on an
                // unknown id but grows the collection.
                if (!this.Contains(id))
                {
                    this.Add(new ZviTag(id));
                }
                return base[id];
            }
        }

        public ZviTag this[ZviTagIds id]
        {
            get { return this[(int)id]; }
        }

        #endregion

        #region Methods

        public bool Contains(ZviTagIds id)
        {
            return this.Contains((int)id);
        }

        public ZviTagCollection Clone()
        {
            ZviTagCollection result = new ZviTagCollection();
            result.Merge(this);
            return result;
        }

        public ZviTagCollection ShallowClone()
        {
            ZviTagCollection result = new ZviTagCollection();
            result.ShallowMerge(this);
            return result;
        }

        public void ShallowMerge(ZviTagCollection other)
        {
            foreach (ZviTag tag in other)
            {
                // Absent tags are added as the same instance, so both collections then share it;
                // for tags already present only the value is copied.
                if (!this.Contains(tag.Id))
                    this.Add(tag);
                else
                    this[tag.Id].Value = tag.Value;
            }
        }

        public void ShallowMerge(ZviTag other)
        {
            if (!this.Contains(other.Id))
                this.Add(other);
            else
                this[other.Id].Value = other.Value;
        }

        public void Merge(ZviTagCollection other)
        {
            foreach (ZviTag tag in other)
            {
                // Only newly added tags are cloned; an existing tag just receives the other tag's
                // value reference.
                if (!this.Contains(tag.Id))
                    this.Add(tag.Clone());
                else
                    this[tag.Id].Value = tag.Value;
            }
        }

        #endregion

        #region IOleSerializable
        public void ReadFromOleStream(OleStream stream, OleStorage parentStorage)
        {
            // The header token is read and discarded, and the count token then sets how many
            // value, id and zero triples follow.
            stream.ReadIntegerToken();
            int num = stream.ReadIntegerToken();
            for (int i = 0; i < num; i++)
            {
                // A record whose reading throws InvalidCastException is skipped, and the loop
                // moves on toward the count.
                try
                {
                    object value = stream.ReadObjectToken();
                    int id = stream.ReadIntegerToken();
                    stream.ReadIntegerToken();
                    if (this.Contains(id))
                    {
                        this[id].Value = value;
                    }
                    else
                    {
                        this.Add(new ZviTag(id, value));
                    }
                }
                catch (InvalidCastException)
                {
                }
            }
        }

        public int WriteToOleStream(OleStream stream, OleStorage parentStorage)
        {
            // Returns the sum of what each write call returns. With two tags that is the header,
            // the count and three tokens per tag, eight writes in all.
            int result = stream.WriteIntegerToken(536875008);
            result += stream.WriteIntegerToken(this.Count);
            foreach (ZviTag current in this.Items)
            {
                result += stream.WriteObjectToken(current.Value);
                result += stream.WriteIntegerToken(current.Id);
                result += stream.WriteIntegerToken(0);
            }
            return result;
        }
        #endregion

        #region IXPersistable

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            foreach  (XStorage x in st.GetElements((string)null))
            {
                if (x != null && !string.IsNullOrEmpty(x.Name))
                {
                    string name = x.Name;
                    int i;
                    // A name that does not parse leaves i at zero, so it is ignored, as is any id
                    // of zero or below; the indexer adds unknown positive ids.
                    Int32.TryParse(name, out i);
                    if (i > 0)
                        this[i].Value = x.Value;
                }
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Existing nodes are cleared first so that tags removed from the collection do not
            // survive in storage.
            st.RemoveNodes();
            foreach (ZviTag tag in this)
            {
                string value;
                // Null becomes an empty string, doubles use an invariant string, and DateTime uses
                // a round-trip string, which DateTimeValue parses back from a string.
                if (tag.Value == null)
                    value = string.Empty;
                else if (tag.Value is Double)
                    value = PropertyConverter.GetInvariantStringFromDouble((Double)tag.Value);
                else if ((tag.Value is int) || (tag.Value is long))
                    value = tag.Value.ToString();
                else if (tag.Value is DateTime)
                    value = PropertyConverter.GetRoundTripFormatStringFromDateTime((DateTime)tag.Value);
                else
                    value = tag.Value.ToString();

                string name = tag.Id.ToString();
                st.AddElementValue(name, (object)value);
            }
        }
        #endregion
        Guid IGetPersistenceGuid.GetGuid()
        {
            return new Guid(0xF697759E, 0x21FF, 0x11D2, 0xBE, 0xC0, 0x00, 0x60, 0x08, 0x49, 0x3C, 0x9B);
        }

        protected override int GetKeyForItem(ZviTag item)
        {
            return item.Id;
        }
    }
}
