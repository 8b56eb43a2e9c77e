/*
 * A preview rule that matches either a fixed set of object IDs or, through the base rule, type and
 * tag. When IDs are given, they alone decide the match, and the base style's ObjectType filter is
 * not checked.
 */
using System;
using System.Drawing;
using System.Linq;

namespace calnera.objectstore.styles
{
    public class PreviewRule : BasicEngineRule, IPreviewEngineRule
    {
        public PreviewRule(ObjectStyle style, long[] objectIds) : base(style, null)
        {
            // The copy keeps caller changes out, and sorting is required by BinarySearch. A null
            // array gives an empty set that matches nothing.
            m_ids = objectIds is null ? new long[0] : objectIds.ToArray();
            Array.Sort(m_ids);
        }

        public PreviewRule(ObjectStyle style, string tagName) : base(style, tagName)
        { }
        public string Name { get; set; }
        public string ActionId { get; set; }
        public Image Icon { get; set; }

        protected override bool Applies(RuleContext context, StorageObject obj)
        {
            if (m_ids is not null)
                return Array.BinarySearch(m_ids, obj.Id) >= 0;

            return base.Applies(context, obj);
        }

        private readonly long[] m_ids;
    }
}
