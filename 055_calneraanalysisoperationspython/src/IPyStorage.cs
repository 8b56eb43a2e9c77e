namespace calnera.analysis.operations.python
{
    /// <summary>
    /// A data storage a Python operation script gets from its operation context: the voxel storage
    /// (<see cref="PyVoxelStorage"/>) or the object storage (<see cref="PyObjectStorage"/>) of an
    /// input or output. Scripts see it as an abstract type whose instance is one of the two.
    /// </summary>
    public interface IPyStorage
    {
    }
}
