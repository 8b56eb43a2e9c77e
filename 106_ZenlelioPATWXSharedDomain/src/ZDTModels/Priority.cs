/*
 * Priorities from most to least urgent; PriorityJobQueue uses their values 0 to 2 as list indexes.
 */
namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    public enum Priority
    {
        High,
        Normal,
        Low
    }
}
