/*
 * Wraps a style rule in a subclass by assigning its id, tag, order, scope and style, and adds a
 * modified flag.
 */
using calnera.objectstore;

namespace calnera.objectstoreui.wpf.dialogs
{
	internal class StyleRuleWithState : StyleRule
	{
		public bool IsModified { get; set; }

		public StyleRuleWithState(StyleRule rule, bool isModified = false)
		{
			base.Id = rule.Id;
			base.Tag = rule.Tag;
			base.Order = rule.Order;
			base.ScopeID = rule.ScopeID;
			base.Style = rule.Style;
			IsModified = isModified;
		}
	}
}
