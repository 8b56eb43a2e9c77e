/*
 * Three kinds of change, Create, Update or Delete; default(UpdateRuleChange) is Create (0).
 */
using System.Diagnostics.CodeAnalysis;

namespace calnera.objectstore.styles.commands
{
    public enum UpdateRuleChange
    {
        Create,
        Update,
        Delete
    }
}
