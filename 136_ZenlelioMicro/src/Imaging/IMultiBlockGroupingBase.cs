namespace Zenlelio.Micro.Imaging
{
    /// <summary>A grouping of the blocks of a multi-block image (acquisition blocks, total T, carrier loops ...).</summary>
    public interface IMultiBlockGroupingBase
    {
        /// <summary>True when the grouping can no longer be changed.</summary>
        bool IsImmutable { get; }
    }
}
