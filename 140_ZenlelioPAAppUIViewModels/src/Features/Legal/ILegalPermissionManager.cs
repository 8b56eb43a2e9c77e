/*
 * Declares access to legal permission answers: asynchronous lookup, request and save of a nullable
 * grant per kind. The synchronous Try methods each report a bool, and default arguments supply
 * true, 0 and false when callers leave out the value.
 */
using System.Threading.Tasks;
using Zenlelio.PA.Shared.Resources;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    public interface ILegalPermissionManager
    {
        Task<bool?> IsGrantedAsync(LegalPermissionKind kind);

        Task<bool?> RequestPermissionAsync(LegalPermissionKind kind);

        Task SaveAsync(LegalPermissionKind kind, bool? grant);

        bool TrySaveLegalDocumentV2Accepted(bool value = true);
        bool TrySaveLegalAcceptedVersion(int value = 0);
        bool TrySaveIsAutomaticSoftwareUpdateAllowed(bool value = false);
        bool TrySavePermissionToRegistry(LegalPermissionKind kind, bool? grant);
    }
}
