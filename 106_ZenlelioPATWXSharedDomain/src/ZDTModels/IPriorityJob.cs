/*
 * A job carrying a priority and a retry counter through the queues.
 */
namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    public interface IPriorityJob 
    {
        Priority Priority { get; set; }
        int RetryCount { get; set; }
    }
}
