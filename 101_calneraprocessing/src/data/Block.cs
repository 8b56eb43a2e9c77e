/*
 * Describes intermediate result layers and holds them in a block whose float array is indexed
 * first by buffer and then by element, with an extension that fills every entry with one value.
 */
using calnera.processing.data;
using System;

namespace calnera.processing.data
{
    public class IntermediateLayerDescription
    {
        public string Id = null!;
        public string Name = null!;
        public string Description = null!;
        public IntermediateLayerType Type;

        public IntermediateLayerDescription() { }

        public IntermediateLayerDescription(string id, string name, string description, IntermediateLayerType type)
        {
            Id = id;
            Name = name;
            Description = description;
            Type = type;
        }
    }

    /// <summary>
    /// Represents an intermediate block that may contain one or more layers of intermediate results 
    /// </summary>
    public class IntermediateBlock
    {
        /// <summary>
        /// The first dimension selects the buffer, and the second selects the element within that
        /// buffer.
        /// </summary>
        public float[,] Buffers = null!;
        public BlockBounds Bounds;
    }

    public static class IntermediateBlockExtensions
    {
        /// <summary>
        /// Writes GetLength(0) × GetLength(1) entries; for example, a 3 by 100 array gets 300
        /// writes.
        /// </summary>
        public static void FillBlock(this IntermediateBlock block, float value)
        {
            for (int bufferIndex = 0; bufferIndex < block.Buffers.GetLength(0); ++bufferIndex)
            {
                for (int intensityIndex = 0; intensityIndex < block.Buffers.GetLength(1); ++intensityIndex)
                {
                    block.Buffers[bufferIndex, intensityIndex] = value;
                }
            }
        }
    }
}
