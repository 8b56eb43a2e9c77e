/*
 * Wraps an ObjectTagIdentifier as a combo box entry, and the text the entry displays comes from
 * ToString.
 */
using calnera.analysis.core;

namespace calnera.analysisui.controls
{
    public class ComboboxObjectTagItem
    {
        public ComboboxObjectTagItem()
        {
            ObjectTag = null;
        }

        public ComboboxObjectTagItem(ObjectTagIdentifier objectTag)
        {
            ObjectTag = objectTag;
        }

        public ObjectTagIdentifier ObjectTag { get; }

        public override string ToString()
        {
            // A missing tag and a tag with a null Name both display as the placeholder text.
            if (ObjectTag?.Name == null)
            {
                return "[None]";
            }

            return ObjectTag.Name;
        }
    }
}
