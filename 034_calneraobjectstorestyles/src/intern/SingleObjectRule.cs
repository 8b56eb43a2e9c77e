/*
 * Singleton rule that loads an object's stored style, adds a missing color, and passes it with the
 * target style to the context's UpdateStyle, returning its result.
 */
using System.Threading;

namespace calnera.objectstore.styles.intern
{
  internal class SingleObjectRule : IEngineRule
	{
		private SingleObjectRule() { }

		public static readonly SingleObjectRule Instance = new SingleObjectRule();

		public bool Apply(RuleContext context, StorageObject obj, ObjectStyle style, CancellationToken token)
		{
			var previousStyle = ObjectStyle.SafeFromJson(context.Commands.GetObjectStyle(obj.Id)?.Style);
			// A color is derived from the object id and its stored color only when the stored
			// style has neither a "c" nor a "dc" property.
			if (!previousStyle.HasProperty("c") && !previousStyle.HasProperty("dc"))
				previousStyle.Color = new StyleColor(ObjectColor.GetColor(obj.Id, context.Commands.GetColor(obj.Id)));

			return context.UpdateStyle(style, previousStyle);
		}

		public RuleRefreshFlags RefreshFlags => RuleRefreshFlags.None;
	}
}
