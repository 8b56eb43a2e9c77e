/*
 * Trace level choices, each given an explicit numeric value.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Client.Core
{
    public enum TraceLevel
    {
        StateChanges = 0,
        Events = 1,
        All = 2,
        Messages = 3,
        None = 4
    }
}
