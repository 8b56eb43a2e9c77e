/*
 * Supplies the Convert.ChangeType-based conversion that the primitives use for their generic
 * getValue<T> and setValue<T>.
 */
using System;

namespace com.quararex.types.primitives
{
    public abstract class PrimitiveBase
    {
        /// <summary>
        /// When value already is a T, it is converted to its own runtime type, which
        /// Convert.ChangeType returns unchanged even for non-IConvertible types; otherwise a null
        /// value gives null for reference targets and throws for value types.
        /// </summary>
        protected T convertValue<T>(Object value)
        {
            T b = default(T);

            if (value is T)
            {
                b = (T)Convert.ChangeType(value, value.GetType());
            }
            else
            {
                b = (T)Convert.ChangeType(value, typeof(T));
            }

            return b;
        }

    }
}
