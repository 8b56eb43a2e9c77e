/*
 * Defines a rule that adjusts one object's style and reports which changes require it to be
 * reapplied.
 */
using System.Threading;

namespace calnera.objectstore.styles
{
    public interface IEngineRule
    {
        bool Apply(RuleContext context, StorageObject obj, ObjectStyle style, CancellationToken token);

        RuleRefreshFlags RefreshFlags { get; }
    }
}
