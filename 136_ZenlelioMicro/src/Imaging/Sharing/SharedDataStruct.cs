namespace Zenlelio.Micro.Imaging.Sharing {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A fixed 1024-byte explicit layout, so every reader of the shared memory sees identical
    /// offsets. Changing any offset or the size breaks readers built against this layout.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Explicit, Size = 1024)]
    public struct SharedDataStruct
    {
        /// <summary>
        /// ConsistencyCounterLow and ConsistencyCounterHigh sit at opposite ends of the block, at
        /// offsets 0 and 1000.
        /// </summary>
        [FieldOffset(  0)] public int ConsistencyCounterLow;

        [FieldOffset(  4)] public int BoundsUpdateCounter;

        [FieldOffset(  8)] public int DirtyBoundsUpdateCounter;

        [FieldOffset( 12)] public int PreviewBoundsUpdateCounter;
        
        // This counter is changed if the underlying document changes it structure, but the new structure is not (yet) submitted to the SharedDataStruct.
        [FieldOffset( 16)] public int StructureChangedCounter;
        
        // This counter is changed if the underlying document changes it structure and the new structure is (or should be) submitted to the SharedDataStruct.
        [FieldOffset( 20)] public int PreviewStructureChangedCounter;

        [FieldOffset( 24)] public int MetadataChangedCounter;
        [FieldOffset( 28)] public int IncrementalStructureChangedCounter;
        /// <summary>
        /// Offset 32 is skipped, and later fields must keep their offsets.
        /// </summary>
        [FieldOffset( 36)] public int ActiveSubBlockMetadataChangedCounter;
        [FieldOffset( 40)] public int ActiveBoundsUpdateCounter;

        [FieldOffset( 64)] public int Magic;

        /// <summary>
        /// Each bounds struct must fit before the next field: 128 bytes for Bounds, 256 for
        /// PreviewBounds and DirtyBounds, and 232 for ActiveBounds before offset 1000.
        /// </summary>
        [FieldOffset(128)] public SubsetBoundsStruct        Bounds;
        [FieldOffset(256)] public SubsetBoundsStruct PreviewBounds;
        [FieldOffset(512)] public SubsetBoundsStruct DirtyBounds;
        [FieldOffset(768)] public SubsetBoundsStruct ActiveBounds;

        [FieldOffset(1000)] public int ConsistencyCounterHigh;
    }
}
