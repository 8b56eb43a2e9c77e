/*
 * Declares sending one permission kind with its nullable grant, answering asynchronously with a
 * bool.
 */
using System.Threading.Tasks;
using Zenlelio.PA.Shared.Resources;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    public interface ILegalPermissionRemoteService
    {
        Task<bool> SendAsync(LegalPermissionKind kind, bool? grant);
    }
}
