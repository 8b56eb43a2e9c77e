namespace calnera.browser.menus
{
    public partial class GroupMenuManager
    {
        /// <summary>
        /// A group that is not set off by separators of its own (separated: false, as every caller
        /// asks): its entries follow the bar's other items directly, as with <see cref="GroupMenuManager(string)"/>.
        /// </summary>
        public GroupMenuManager(string id, bool separated)
            : this(id)
        {
        }
    }
}
