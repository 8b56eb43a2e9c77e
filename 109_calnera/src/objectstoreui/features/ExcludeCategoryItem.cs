/*
 * Builds the menu items a user ticks to choose which feature categories to show, and turns their
 * checked state into the list of category names to hide. The experimental category gets a menu
 * item only when the experimental preference is on. When the preference is off, that category is
 * always reported as excluded, so it stays hidden without any visible toggle.
 */
using calnera.objectstoreui.preferences;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.features
{
    class ExcludeCategoryItem : ToolStripMenuItem
    {
        public string Category { get; private set; }
        public ExcludeCategoryItem(string text, string category) : base(text)
        {
            Category = category;
        }

        /// <summary>
        /// Creates new item instances on every read, so checked state is not carried from one read
        /// to the next.
        /// </summary>
        public static ExcludeCategoryItem[] ExcludeCategories
        {
            get
            {
                List<ExcludeCategoryItem> list = new List<ExcludeCategoryItem>
                {
                    new ExcludeCategoryItem("Filled Holes Features", "WithoutHoles"),
                    new ExcludeCategoryItem("Lineage Features", "Lineage"),
                    new ExcludeCategoryItem("Advanced Features", "Advanced")
                };

                if (ObjectPreferences.ShowExperimentalFeatures)
                {
                    list.Add(new ExcludeCategoryItem("Experimental Features", "Experimental"));
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// A category counts as excluded when its item is unchecked, so checked means shown.
        /// Example: only Lineage unchecked with the preference off yields Lineage, Experimental.
        /// </summary>
        public static string[] ExcludedCategories(ExcludeCategoryItem[] categories)
        {
            List<string> list = categories.Where((x) => !x.Checked)
                                          .Select((x) => x.Category)
                                          .ToList();

            if (!ObjectPreferences.ShowExperimentalFeatures)
            {
                list.Add("Experimental");
            }

            return list.ToArray();
        }
    }
}
