/*
 * Colors objects that are assigned to training classes. SetObjects supplies a map from a packed
 * ARGB color to object ids, and Apply gives each listed object that color.
 */
using calnera.objectstore;
using calnera.objectstore.styles;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace calnera.browser.objectclassification
{
    class TrainingColorStyleRule : IPreviewEngineRule
    {
        static Image PreviewIcon;

        public TrainingColorStyleRule()
        {
            validObjects = new Dictionary<int, List<long>>();
        }

        public string Name => "Training Preview from " + calnera.browser.objectclassification.Resources.ResourceStrings.ObjectClassificationTrainer_Title;

        public string ActionId { get; set; }

        public Image Icon
        {
            get { return PreviewIcon; }
        }

        public bool Apply(RuleContext context, StorageObject obj, ObjectStyle style, CancellationToken token)
        {
            // The first entry in dictionary enumeration order whose list holds the id wins;
            // objects in no list keep their style, and false is returned.
            foreach(var pair in validObjects)
            {
                if(pair.Value.Contains(obj.Id))
                {
                    var newStyle = new ObjectStyle() { Color = new StyleColor(pair.Key) };
                    return context.UpdateStyle(style, newStyle);
                }
            }
            return false;
        }

        private Dictionary<int, List<long>> validObjects;

        public void SetObjects(Dictionary<int, List<long>> objects)
        {
            // Stores the caller's dictionary itself, not a copy, so later changes to it show up in
            // the next Apply.
            validObjects = objects;
        }

        public RuleRefreshFlags RefreshFlags
        {
            get { return RuleRefreshFlags.FlagsNone; }
        }
    }
}
