/*
 * Enumerations for the statistics range, channel axis orientation and the calculation state of
 * colocalization data.
 */
namespace Colocalization.data
{
    internal enum StatisticsModes
    {
        Plane,
        Frame,
        Scope
    }

    internal enum ChannelOrientation
    {
        Horizontal,
        Vertical
    }

    internal enum ColocDataState
    {
        Invalid,
        Calculating,
        Valid
    }
}
