/*
 * Styles only objects with negative ids, and otherwise defers to the basic rule's style and tag
 * matching.
 */
using calnera.objectstore;
using calnera.objectstore.styles;
using calnera.ImageAbstraction;

namespace DeepLearningTrainer;

internal class PreviewEngineRule : BasicEngineRule
{
    public PreviewEngineRule(ObjectStyle style, string? tagName = null) : base(style, tagName)
    {
    }

    protected override bool Applies(RuleContext context, StorageObject obj)
    {
        // Objects with an id of zero or above never match, so the rule touches only negative-id
        // objects.
        if (obj.Id >= 0)
            return false;
        return base.Applies(context, obj);
    }
}
