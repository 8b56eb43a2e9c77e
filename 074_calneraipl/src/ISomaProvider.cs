namespace calnera.ipl;

/// <summary>
/// Defines an interface which integrates ipl's som implementation. It is closely tide to the interface defined
/// by ipl-som. This allows simple, intuitive input creation from other plugins.
///
/// An ISomaProvider is a provider for potential somas (maybe just visible parts). It is the input for the
/// ipl_som_run api call.
///
/// Each soma is defined by a pair of a voxel containing the id (a non-zero positive integer) and a list of pixel
/// which reference the central voxel. In other words we are tracking a sub-problem which is defined by a single
/// voxel. Each sub-problem will be uniquely identified by the id of the central voxel.
/// </summary>
public interface ISomaProvider
{
    /// <summary>Returns the number of somas.</summary>
    int Count { get; }

    /// <summary>
    /// Fills the labels of the requested region into the buffer.
    /// </summary>
    bool GetLabels(Int3 offset, Int3 size, int[] labels);

    /// <summary>
    /// Returns the id for the provided label.
    /// </summary>
    long MapLabelToId(int label);

    /// <summary>
    /// Returns the central position of all somas with sort order similar to MapLabelToId.
    /// </summary>
    Float3[] GetCentroids();
}
