/*
 * Resolves named images and strings from one embedded resource set through a shared
 * ResourceManager. GetIconSet builds four-state icon sets by name suffix, and the Add, Remove,
 * Delete, Up and Down properties build a fresh set on each access.
 */
using System.Reflection;
using System.Resources;
using System.Drawing;

namespace calnera.browser.columncontrol
{
	/// <summary>
	/// Loads icons and strings from the embedded "calnera.browser.ItemActionsResources" resource
	/// set.
	/// </summary>
	public class ItemActionsResources
	{
        public static ItemActionIconSet Add
        {
            get { return GetIconSet("button_round_add"); }
        }

        public static ItemActionIconSet Remove
        {
            get { return GetIconSet("button_round_remove"); }
        }

        public static ItemActionIconSet Delete
        {
            get { return GetIconSet("button_round_delete"); }
        }

        public static ItemActionIconSet Up
        {
            get { return GetIconSet("button_round_up"); }
        }

        public static ItemActionIconSet Down
        {
            get { return GetIconSet("button_round_down"); }
        }


        public static Image GetImage(string name)
        {
            // A missing name, or a resource that is not an Image, yields null through the as cast.
            return s_resourceManager.GetObject(name) as Image;
        }

        public static string GetString(string name)
        {
            return s_resourceManager.GetString(name);
        }

        public static ItemActionIconSet GetIconSet(string name)
        {
            ItemActionIconSet iconSet = new ItemActionIconSet();
            // For the base name "button_round_add" the lookups are button_round_add,
            // button_round_add-hot, button_round_add-click and button_round_add-disabled; any
            // missing state image is left null.
            string hotImageName = name + "-hot";
            string pushedImageName = name + "-click";
            string disabledImageName = name + "-disabled";

            iconSet.Normal = ItemActionsResources.GetImage(name);
            iconSet.Hot = ItemActionsResources.GetImage(hotImageName);
            iconSet.Pushed = ItemActionsResources.GetImage(pushedImageName);
            iconSet.Disabled = ItemActionsResources.GetImage(disabledImageName);

            return iconSet;
        }

        public static ResourceManager ResourceManager
        {
            get { return s_resourceManager; }
        }

        /// <summary>
        /// The resource set name plus the executing assembly locate the embedded resources; the
        /// manager is created once, when the class is initialized.
        /// </summary>
        static private ResourceManager s_resourceManager = new ResourceManager("calnera.browser.ItemActionsResources", Assembly.GetExecutingAssembly());   
	}
}
