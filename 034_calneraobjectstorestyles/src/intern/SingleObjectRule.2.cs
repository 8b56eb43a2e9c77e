/*
 * Builds an object's style from its stored style JSON and adds a derived color when none is set.
 */
using System.Threading;

namespace calnera.objectstore.styles.intern
{
    internal class SingleObjectRule : IEngineRule
    {
        /// <summary>
        /// Private, so the shared Instance is the only one.
        /// </summary>
        private SingleObjectRule() { }

        public bool Apply(RuleContext context, StorageObject obj, ObjectStyle style, CancellationToken token)
        {
            // Uses ?. so that SafeFromJson receives null when GetObjectStyle returns null.
            var objStyle = ObjectStyle.SafeFromJson(context.Commands.GetObjectStyle(obj.Id)?.Style);

            // If either c or dc is present, the stored color is kept unchanged.
            if (!objStyle.HasProperty("c") &&
                !objStyle.HasProperty("dc"))
            {
                var color = ObjectColor.GetColor(obj.Id,
                    context.Commands.GetColor(obj.Id));
                objStyle.Color = new StyleColor(color);
            }

            return context.UpdateStyle(style, objStyle);
        }
        public RuleRefreshFlags RefreshFlags => RuleRefreshFlags.None;

        public static readonly SingleObjectRule Instance = new SingleObjectRule();
    }
}
