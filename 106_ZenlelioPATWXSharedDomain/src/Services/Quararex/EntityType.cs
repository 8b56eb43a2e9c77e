/*
 * Entity categories that a thing client can target; Things is the only member.
 */
namespace Zenlelio.PA.TWX.Shared.Domain.Services.Quararex
{
    public enum EntityType
    {
        Things
    }
}
