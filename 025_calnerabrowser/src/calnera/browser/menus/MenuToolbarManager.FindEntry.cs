using System.Linq;

namespace calnera.browser.menus
{
    public partial class MenuToolbarManager
    {
        /// <summary>
        /// The entry with the id anywhere below this manager (groups are searched depth first, in
        /// their order); null if none.
        /// </summary>
        public IMenuToolbarEntry FindEntry(string id)
        {
            return FindEntry(this, id);
        }

        private static IMenuToolbarEntry FindEntry(GroupMenuManager group, string id)
        {
            foreach (IMenuToolbarEntry entry in group.Entries.ToList())
            {
                if (entry.Id == id)
                    return entry;
                if (entry is GroupMenuManager subGroup)
                {
                    IMenuToolbarEntry found = FindEntry(subGroup, id);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }
    }
}
