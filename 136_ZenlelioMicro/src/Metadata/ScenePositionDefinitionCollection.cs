using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// This class provides a collection of <see cref="ScenePositionDefinition"/>.
    /// </summary>
    public class ScenePositionDefinitionCollection : Collection<ScenePositionDefinition>, IXPersistable
    {
        /// <summary>
        /// Tries to find the <see cref="ScenePositionDefinition"/> by M index
        /// </summary>
        /// <param name="theM"> M index </param>
        /// <returns><see cref="ScenePositionDefinition"/> with matched {M} index, <c>Null</c> otherwise </returns>
        public ScenePositionDefinition Find(int theM)
        {
            // linear search for defined position
            foreach (ScenePositionDefinition pos in this)
            {
                // Positions without an M index never match, so this search never returns the scene
                // centre.
                int? m = pos.TheM;
                if (m.HasValue && m == theM)
                {
                    // The first match is returned; duplicate M indices after it are never found.
                    return pos;
                }
            }

            return null;
        }

        /// <summary>
        /// Tries to find the <see cref="ScenePositionDefinition"/> which has no M index defined.
        /// </summary>
        /// <returns><see cref="ScenePositionDefinition"/> with undefined {M} index, <c>Null</c> otherwise </returns>
        public ScenePositionDefinition FindCenterPositionOfScene()
        {
            // linear search for defined position
            foreach (ScenePositionDefinition pos in this)
            {
                if (pos.IsCenterPositionOfScene)
                {
                    // Only the first position without an M index is returned if several exist.
                    return pos;
                }
            }

            return null;
        }

        /// <summary>Creates a deep copy of this instance with the same content.
        /// </summary>
        /// <returns>A deep copy of the current <see cref="ScenePositionDefinitionCollection"/> instance.</returns>
        public ScenePositionDefinitionCollection Clone()
        {
            ScenePositionDefinitionCollection clone = new ScenePositionDefinitionCollection();

            foreach (ScenePositionDefinition element in this)
            {
                // Each element is cloned so the two collections share no position objects.
                clone.Add(element.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Gets a list of the <see cref="ScenePositionDefinition"/> contained in the specified storage.
        /// </summary>
        /// <param name="st">Instance of <see cref="Zenlelio.Micro.IXStorage"/> that contains a list of <see cref="ScenePositionDefinition"/>.</param>
        public void LoadFromXml(IXStorage st)
        {
            // Existing positions are dropped before loading, so the result reflects only the
            // storage contents.
            this.Clear();

            foreach (var positionNode in st.GetElements("Position"))
            {
                var posDef = new ScenePositionDefinition();

                posDef.LoadFromXml(positionNode);

                this.Add(posDef);
            }
        }

        /// <summary>
        /// Stores a list of the <see cref="ScenePositionDefinition"/> contained in the specified storage.
        /// </summary>
        /// <param name="st">Instance of <see cref="Zenlelio.Micro.IXStorage"/> that contains a list of <see cref="ScenePositionDefinition"/>.</param>
        public void SaveToXml(IXStorage st)
        {
            // Existing child nodes are removed first so repeated saves do not pile up duplicate
            // Position elements.
            st.RemoveNodes();
            foreach (ScenePositionDefinition posDef in this)
            {
                st.SaveAddElementData("Position", posDef);
            }
        }
    }
}
