namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Implements functionality that is common to the derived classes.
/// It indicates whether a MultiBlockGrouping object is immutable or not.
/// </summary>
public class MultiBlockGrouping : IMultiBlockGroupingBase
{

    /// <summary>
    /// Gets a value indicating whether the MultiBlockGrouping object is immutable.
    /// </summary>
    public bool IsImmutable { get; protected set; }

    /// <summary>
    /// Creates an empty MultiBlockGrouping object; its IsImmutable property defaults to false.
    /// </summary>
    public MultiBlockGrouping()
    {
    }
}
