/*
 * Declares an asynchronous agent check bounded by the given timeout, answering with a bool.
 */
using System;
using System.Threading.Tasks;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    public interface IAgentConnectionVerifier
    {
        Task<bool> PingAsync(TimeSpan timeout);
    }
}
