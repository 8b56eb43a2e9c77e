/*
 * Wraps a list of LegalPermission entries that starts empty rather than null, so callers can add
 * to it at once.
 */
using System.Collections.Generic;

namespace Zenlelio.PA.TWX.Shared.Domain.Configuration
{
    public class LegalPermissions
    {
        public List<LegalPermission> Permissions { get; set; } = new List<LegalPermission>();

    }
}
