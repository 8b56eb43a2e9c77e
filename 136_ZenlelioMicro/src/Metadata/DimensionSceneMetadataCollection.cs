/*
 * Holds an ordered collection of scene metadata entries keyed by their Index value, with
 * find-or-create, clone and XML round-trip support. Lookup is a linear scan over Index. New scenes
 * are appended, so list order follows creation order rather than Index.
 */
using System.Collections.ObjectModel;

using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    public class DimensionSceneMetadataCollection : Collection<DimensionSceneMetadata>, IXPersistable
    {
        public DimensionSceneMetadataCollection Clone()
        {
            var scenes = new DimensionSceneMetadataCollection();
            foreach (var scene in this)
            {
                scenes.Add(scene.Clone());
            }
            return scenes;
        }

        /// <summary>
        /// Returns the existing scene with this Index or appends a new one. For example, Open(3) on
        /// an empty list adds a single entry with Index 3, without filling indices 0 to 2.
        /// </summary>
        public DimensionSceneMetadata Open(int index)
        {
            var scene = Find(index);
            if (scene != null)
            {
                return scene;
            }

            var newScene = new DimensionSceneMetadata(index);
            Add(newScene);
            return newScene;
        }

        /// <summary>
        /// Returns the first scene whose Index matches, or null when none does.
        /// </summary>
        public DimensionSceneMetadata Find(int index)
        {
            foreach (var scene in this)
            {
                if (scene.Index == index)
                {
                    return scene;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears first, then creates one scene per Scene element in document order.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            Clear();
            foreach (var xs in st.GetElements("Scene"))
            {
                var sd = new DimensionSceneMetadata();
                sd.LoadFromXml(xs);
                Add(sd);
            }
        }

        /// <summary>
        /// Existing nodes are removed, then one Scene element is written per entry.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach (var sd in this)
            {
                st.SaveAddElementData("Scene", sd);
            }
        }
    }
}
