/*
 * A three-component positional record that also serves as a read-only list of X, Y and Z. It can
 * be indexed, enumerated, compared by value and implicitly converted to a value tuple.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace calnera.analysis {
    public record Tuple3D<T>(T X, T Y, T Z) : IReadOnlyList<T> {
        public static implicit operator (T, T, T)(Tuple3D<T> value) => (value.X, value.Y, value.Z);

        /// <summary>
        /// Any index other than 0, 1 or 2 throws.
        /// </summary>
        public T this[int index] => index switch {
            0 => this.X,
            1 => this.Y,
            2 => this.Z,
            _ => throw new IndexOutOfRangeException(),
        };

        public int Count => 3;

        public IEnumerator<T> GetEnumerator() {
            yield return this.X;
            yield return this.Y;
            yield return this.Z;
        }

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
