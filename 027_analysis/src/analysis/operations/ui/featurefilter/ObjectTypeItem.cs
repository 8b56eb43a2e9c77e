/*
 * Wraps one object type byte for display in a list, showing 0 as "Any" and naming other values
 * through ObjectTypes.GetName. GetItems returns a new array on each call, in a fixed order that
 * ends with the 0 entry. IndexOf finds a byte's position in such an array.
 */
using System.Collections.Generic;
using calnera.objectstore;

namespace analysis.operations.ui.featurefilter
{
	internal class ObjectTypeItem
	{
		public byte ObjectType { get; private set; }

		public ObjectTypeItem(byte type)
		{
			ObjectType = type;
		}

		public override string ToString()
		{
			if (ObjectType == 0)
				return "Any";
			else
				return ObjectTypes.GetName(ObjectType);
		}

		public static ObjectTypeItem[] GetItems()
		{
			var items = new List<ObjectTypeItem>
				{
					new ObjectTypeItem(60),
					new ObjectTypeItem(10),
					new ObjectTypeItem(20),
					new ObjectTypeItem(30),
					new ObjectTypeItem(50),
					new ObjectTypeItem(40),
					new ObjectTypeItem(0)
				};

			return items.ToArray();
		}

        public static int IndexOf(ObjectTypeItem[] items, byte value)
        {
            for (int i = 0; i < items.Length; ++i)
            {
                if (items[i].ObjectType == value)
                    return i;
            }
            // An unmatched value gives 0, the index of the first item, not of the "Any" entry,
            // which GetItems places last.
            return 0;
        }
    }
}
