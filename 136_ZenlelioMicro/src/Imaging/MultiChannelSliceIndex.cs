/*
 * Represents a position in a multi-dimensional image as up to eight optional per-dimension
 * indices, where null means the dimension is not addressed. GetFirstSlice fills the indices from
 * the starts of a SubsetBounds. Enumeration yields only the set dimensions, in a fixed order.
 * Comparison passes all eight nullable values, in that same order, to ImageIndex.SequenceComparer.
 * Bounds creation and string forms are handled by ImageIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// As a record struct, equality is value-based over all eight properties, so two indices are
    /// equal only when every dimension matches, including which ones are null.
    /// </summary>
    public readonly record struct MultiChannelSliceIndex : IEnumerable<(ImageDimension dimension, int index)>,
        IEquatable<MultiChannelSliceIndex>,
        IComparable<MultiChannelSliceIndex>
    {
        /// <summary>
        /// Every parameter defaults to null, so new MultiChannelSliceIndex(z: 2) addresses only Z
        /// and leaves the other seven unset.
        /// </summary>
        public MultiChannelSliceIndex(int? z = null, int? t = null, int? r = null, int? s = null, int? i = null,
            int? h = null, int? b = null, int? v = null)
        {
            Z = z;
            T = t;
            R = r;
            S = s;
            I = i;
            H = h;
            B = b;
            V = v;
        }

        public int? Z { get; init; }

        public int? T { get; init; }

        public int? R { get; init; }
        public int? S { get; init; }
        public int? I { get; init; }

        public int? H { get; init; }

        public int? B { get; init; }

        public int? V { get; init; }
        /// <summary>
        /// The channel dimension C, Invalid and any unlisted value always map to null, so the
        /// channel is never part of a slice index. For example, this[ImageDimension.C] is null even
        /// when all eight properties are set.
        /// </summary>
        public int? this[ImageDimension dimension] =>
            dimension switch
            {
                ImageDimension.Z => Z,
                ImageDimension.T => T,
                ImageDimension.R => R,
                ImageDimension.S => S,
                ImageDimension.I => I,
                ImageDimension.B => B,
                ImageDimension.H => H,
                ImageDimension.V => V,
                ImageDimension.C => null,
                ImageDimension.Invalid => null,
                _ => null
            };

        /// <summary>
        /// All four operators reduce to CompareTo, so they follow whatever ordering
        /// SequenceComparer gives the eight-value sequences.
        /// </summary>
        public static bool operator <(MultiChannelSliceIndex left, MultiChannelSliceIndex right) => left.CompareTo(right) < 0;

        public static bool operator <=(MultiChannelSliceIndex left, MultiChannelSliceIndex right) => left.CompareTo(right) <= 0;

        public static bool operator >(MultiChannelSliceIndex left, MultiChannelSliceIndex right) => left.CompareTo(right) > 0;

        public static bool operator >=(MultiChannelSliceIndex left, MultiChannelSliceIndex right) => left.CompareTo(right) >= 0;

        /// <summary>
        /// Creates a new <see cref="MultiChannelSliceIndex"/> corresponding to the first slice of the given <see cref="SubsetBounds"/>
        /// </summary>
        public static MultiChannelSliceIndex GetFirstSlice(SubsetBounds bounds)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException(nameof(bounds));
            }

            // A dimension is copied only when bounds flags it valid; otherwise it stays null and
            // enumeration skips it. For example, bounds valid only in Z with StartZ 3 gives Z = 3,
            // and enumeration yields a single pair (Z, 3).
            int? z = bounds.ValidZ ? bounds.StartZ : null;
            int? t = bounds.ValidT ? bounds.StartT : null;
            int? r = bounds.ValidR ? bounds.StartR : null;
            int? s = bounds.ValidS ? bounds.StartS : null;
            int? i = bounds.ValidI ? bounds.StartI : null;
            int? h = bounds.ValidH ? bounds.StartH : null;
            int? b = bounds.ValidB ? bounds.StartB : null;
            int? v = bounds.ValidV ? bounds.StartV : null;

            return new MultiChannelSliceIndex(z, t, r, s, i, h, b, v);
        }

        public SubsetBounds CreateBounds() => ImageIndex.CreateBounds(this);

        /// <inheritdoc cref="IComparable.CompareTo" />
        public int CompareTo(MultiChannelSliceIndex other) => ImageIndex.SequenceComparer.Compare(AsNullableIntEnumerable(), other.AsNullableIntEnumerable());

        /// <inheritdoc />
        public IEnumerator<(ImageDimension dimension, int index)> GetEnumerator()
        {
            // The order Z, T, R, S, I, H, B, V must stay the same as in AsNullableIntEnumerable so
            // that enumeration and comparison agree.
            if (Z != null)
            {
                yield return (ImageDimension.Z, Z.Value);
            }

            if (T != null)
            {
                yield return (ImageDimension.T, T.Value);
            }

            if (R != null)
            {
                yield return (ImageDimension.R, R.Value);
            }

            if (S != null)
            {
                yield return (ImageDimension.S, S.Value);
            }

            if (I != null)
            {
                yield return (ImageDimension.I, I.Value);
            }

            if (H != null)
            {
                yield return (ImageDimension.H, H.Value);
            }

            if (B != null)
            {
                yield return (ImageDimension.B, B.Value);
            }

            if (V != null)
            {
                yield return (ImageDimension.V, V.Value);
            }
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Overrides the record's generated property listing with the ImageIndex formatting.
        /// </summary>
        public override string ToString() => ImageIndex.ToString(this);

        public string ToLocalizedString(string fallbackIfEmpty = "") => ImageIndex.ToLocalizedString(this, fallbackIfEmpty);

        /// <summary>
        /// This always yields exactly eight values, nulls included, so each position lines up with
        /// the same dimension in both sequences being compared. Skipping nulls would shift later
        /// dimensions into the wrong positions.
        /// </summary>
        private System.Collections.Generic.IEnumerable<int?> AsNullableIntEnumerable()
        {
            yield return Z;
            yield return T;
            yield return R;
            yield return S;
            yield return I;
            yield return H;
            yield return B;
            yield return V;
        }
    }
}
