/*
 * Immutable pair of an integer priority and an item, both set once in the constructor.
 */
namespace calnera.curvecontrol
{
    internal class PriorityItem<ItemType>
    {
        public readonly int Priority;
        public readonly ItemType Item;

        public PriorityItem(int priority, ItemType item)
        {
            Priority = priority;
            Item = item;
        }
    }
}
