/*
 * An owner that exposes a StatusList and raises an event, passing itself, when that list changes.
 */
namespace DynamicsModule
{
    public delegate void StatusChangedEventHandler(StatusOwner source);

    public interface StatusOwner
    {
        dynamics.model.StatusList Status { get; }
        event StatusChangedEventHandler StatusChanged;
    }
}
