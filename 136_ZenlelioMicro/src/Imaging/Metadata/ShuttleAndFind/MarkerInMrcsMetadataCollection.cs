using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;

using Zenlelio.Micro.Imaging.Resources;

namespace Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind
{
    /// <summary>
    /// Defines a collection of <see cref="MarkerInMrcsMetadata"/>.
    /// </summary>
    /// <status>conceptmode</status>
    public class MarkerInMrcsMetadataCollection : Collection<MarkerInMrcsMetadata>, IXPersistable
    {
        #region constants

        /// <summary>
        /// The maximum amount of calibration markers that can be set.
        /// </summary>
        private const int MaxMarkers = 3;

        /// <summary>
        /// The element name <c>Marker</c> of a node of <see cref="MarkerInMrcsMetadataCollection"/> in xml files.
        /// </summary>
        private const string ElementNameMarker = "Marker";
        
        #endregion

        #region methods

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public MarkerInMrcsMetadataCollection Clone()
        {
            // Each marker is cloned, so editing the copy never changes markers in this collection.
            var cmic = new MarkerInMrcsMetadataCollection();

            foreach (var cmi in this)
            {
                cmic.Add(cmi.Clone());
            }

            return cmic;
        }

        /// <summary>
        /// Loads the content of this instance from the specified XML element.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes loading replace the contents rather than append, and keeps the
            // three-marker cap from being hit by leftovers.
            this.Clear();

            // Reading a file with more than three Marker elements throws from InsertItem on the
            // fourth.
            foreach (var st1 in st.GetElements(ElementNameMarker))
            {
                var cmi = new MarkerInMrcsMetadata();
                cmi.LoadFromXml(st1);
                this.Add(cmi);
            }
        }

        /// <summary>
        /// Saves the content of this instance to the specified XML element.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            // Existing child nodes are removed so markers deleted from the collection do not
            // survive in the file.
            st.RemoveNodes();

            foreach (var cmi in this)
            {
                st.SaveAddElementData(ElementNameMarker, cmi);
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var value = new StringBuilder();

            foreach (var cmi in this)
            {
                // Lines are separated by a newline between markers only, never trailing; an empty
                // collection yields an empty string.
                if (value.Length > 0)
                {
                    value.Append('\n');
                }

                value.Append(ResourceStrings.CalibrationMarkerMetadataCollection_Marker);
                value.AppendFormat(
                    CultureInfo.InvariantCulture,
                    " {0}: {1:N2} µm, {2:N2} µm",
                    this.IndexOf(cmi) + 1,
                    cmi.PositionXInMRCS,
                    cmi.PositionYInMRCS);
            }

            return value.ToString();
        }

        protected override void InsertItem(int index, MarkerInMrcsMetadata item)
        {
            // Every add or insert passes through here, enforcing at most three markers; a fourth
            // throws instead of being dropped.
            if (this.Count >= MarkerInMrcsMetadataCollection.MaxMarkers)
            {
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Cannot add marker: the collection has reached its maximum capacity of {0}.",
                        MarkerInMrcsMetadataCollection.MaxMarkers));
            }

            base.InsertItem(index, item);
        }

        #endregion
    }
}
