/*
 * Maps a pixel type's components to their positions in both directions: an array for
 * index-to-component and a dictionary for component-to-index. Both lookups throw
 * ArgumentOutOfRangeException, naming the pixel type, when the index or component is not part of
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace calnera.ImageAbstraction
{
    [DebuggerDisplay("{" + nameof(m_pixelType) + "}")]
    public class PixelTypeComponentDictionary
    {
        private string m_pixelType;
        private IPixelTypeComponent[] m_components;
        private Dictionary<IPixelTypeComponent, int> m_componentIndices;

        public PixelTypeComponentDictionary(string pixelType, IPixelTypeComponent[] components)
        {
            m_pixelType = pixelType;
            m_components = components;
            m_componentIndices = new Dictionary<IPixelTypeComponent, int>();
            for (int i = 0; i < components.Length; i++)
            {
                // If a component appears twice, the later index overwrites the earlier one, so
                // GetIndex returns the last position.
                m_componentIndices[components[i]] = i;
            }
        }

        /// <summary>
        /// A read-only wrapper is returned over the same array, so callers cannot replace entries
        /// through it.
        /// </summary>
        public IReadOnlyCollection<IPixelTypeComponent> Components => Array.AsReadOnly(m_components);
        public IPixelTypeComponent GetComponent(int index)
        {
            // Checks bounds so that a negative or too-large index raises a message naming the
            // pixel type.
            if (index < 0 || index >= m_components.Length)
                throw new ArgumentOutOfRangeException($"{m_pixelType} does not contain component index {index}");
            return m_components[index];
        }
        public int GetIndex(IPixelTypeComponent component)
        {
            if (!m_componentIndices.TryGetValue(component, out var index))
                throw new ArgumentOutOfRangeException($"{m_pixelType} does not contain component {component}");

            return index;
        }
    }
}
