/*
 * Limits a style rule to objects with negative ids and, after the base rule runs, grays out
 * objects carrying the filtered-preview tag. The gray is applied only when the base rule itself
 * added the "c" property to the style.
 */
using calnera.analysis.preview;
using System.Linq;
using calnera.objectstore;
using calnera.objectstore.styles;

namespace calnera.analysis.ui.preview
{
    internal class AnalysisPreviewEngineRule : BasicEngineRule
    {
        public AnalysisPreviewEngineRule(ObjectStyle style, string tagName = null)
            : base(style, tagName)
        {
        }

        public override bool Apply(RuleContext context, StorageObject obj, ObjectStyle style, System.Threading.CancellationToken token)
        {
            // This is checked before the base call, so a style that already had "c" keeps its
            // color.
            bool emptyContext = !style.HasProperty("c");

            var result = base.Apply(context, obj, style, token);

            if (emptyContext && style.HasProperty("c") && obj.Tags != null)
            {
                if (obj.Tags.Any(tag => tag.Name == PreviewResult.FilteredPreviewTag))
                {
                    style.Color = new StyleColor(System.Drawing.Color.Gray.ToArgb());
                }
            }

            return result;
        }

        protected override bool Applies(RuleContext context, StorageObject obj)
        {
            // Only negative ids go on to the base checks, so id 0 and above is rejected here.
            if (obj.Id >= 0) // No preview object
            {
                return false;
            }

            return base.Applies(context, obj);
        }
    }
}
