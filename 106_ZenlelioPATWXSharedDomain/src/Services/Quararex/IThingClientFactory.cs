/*
 * Creates IThingClient instances, so callers don't need to know the implementation.
 */
namespace Zenlelio.PA.TWX.Shared.Domain.Services.Quararex
{
    public interface IThingClientFactory
    {
        IThingClient Create();
    }
}
