/*
 * A priority job that also names its application, which ApplicationQueue uses to group jobs.
 */
using System;

namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    public interface IApplicationJob: IPriorityJob
    {
        string ApplicationId { get; set; }
    }
}
