/*
 * Holds a process-wide, write-once string that must be set before it is read; the thing client
 * reads it as the entity name for every service call.
 */
using System;

namespace Zenlelio.PA.TWX.Shared.Modules
{
    public static class DirtyHacks
    {
        private static string _nameForIdentifier;
        public static string NameForIdentifier {
            get
            {
                // An empty value counts as unset, so the getter throws until a non-empty string
                // has been stored.
                if (!string.IsNullOrEmpty(_nameForIdentifier))
                {
                    return _nameForIdentifier;
                }

                throw new Exception("This property can not be used yet.");
            }
            set
            {
                // Only a null field accepts a value: assigning null leaves it open for another
                // set, while assigning an empty string locks it yet keeps the getter throwing.
                if (null == _nameForIdentifier)
                {
                    _nameForIdentifier = value;
                    return;
                }

                throw new Exception("This property can only be set once.");
            }
        }
    }
}
