using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// This class manages all active laserlines.
    /// </summary>
    public class LaserlineMetadataCollection : Collection<LaserlineMetadata>, IXPersistable
    {
        /// <summary>
        /// Each line is cloned, so the new collection shares no laser line objects with this one.
        /// </summary>
        public LaserlineMetadataCollection Clone()
        {
            LaserlineMetadataCollection newCollection = new LaserlineMetadataCollection();

            foreach (LaserlineMetadata item in this)
            {
                newCollection.Add(item.Clone());
            }

            return newCollection;
        }

        /// <summary>
        /// This method loads all defined laser lines from XStorage.
        /// </summary>
        /// <param name="st">the persistance object that needs to be read</param>
        public void LoadFromXml(IXStorage st)
        {
            // Existing lines are dropped first, so loading replaces the collection rather than
            // appending to it.
            this.Clear();
            // Only child elements named Laserline are read; any other children are ignored.
            IEnumerable<IXStorage> laserlines = st.GetElements("Laserline");

            foreach (IXStorage storage in laserlines)
            {
                LaserlineMetadata laserline = new LaserlineMetadata();
                laserline.LoadFromXml(storage);
                this.Add(laserline);
            }
        }

        /// <summary>
        /// This method saves all defined laser lines to the XStorage.
        /// </summary>
        /// <param name="st">the persistance object that needs to be overwritten</param>
        public void SaveToXml(IXStorage st)
        {
            // All child nodes are removed first, so lines deleted from the collection do not stay
            // in storage; an empty collection leaves no children.
            st.RemoveNodes();
            foreach (LaserlineMetadata item in this)
            {
                // Each line is added as a separate Laserline element, in collection order, which
                // is the order LoadFromXml restores.
                st.SaveAddElementData("Laserline", item);
            }
        }
    }
}
