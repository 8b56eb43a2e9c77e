namespace calnera.browser
{
    // The constructors of the item actions whose descriptors ItemAction.cs sets up: like
    // AddItemAction, each builds its base with the item name and handler and then initializes
    // its descriptor.

    public partial class RemoveItemAction
    {
        public RemoveItemAction(string itemName, ItemActionHandler handler) : base(itemName, handler)
        {
            initialize();
        }
    }

    public partial class RenameItemAction
    {
        public RenameItemAction(string itemName, ItemActionHandler handler) : base(itemName, handler)
        {
            initialize();
        }
    }

    public partial class MoveUpItemAction
    {
        public MoveUpItemAction(string itemName, ItemActionHandler handler) : base(itemName, handler)
        {
            initialize();
        }
    }

    public partial class MoveDownItemAction
    {
        public MoveDownItemAction(string itemName, ItemActionHandler handler) : base(itemName, handler)
        {
            initialize();
        }
    }
}
