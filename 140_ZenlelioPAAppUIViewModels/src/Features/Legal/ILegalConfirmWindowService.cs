/*
 * Declares one asynchronous confirmation per legal permission kind, answering true, false or null,
 * with buttons shown by default.
 */
using System.Threading.Tasks;
using Zenlelio.PA.Shared.Resources;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    public interface ILegalConfirmWindowService
    {
        Task<bool?> ConfirmAsync(LegalPermissionKind kind, bool displayButtons = true);
    }
}
