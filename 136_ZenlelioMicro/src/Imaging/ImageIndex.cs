using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nito.Comparers;

namespace Zenlelio.Micro.Imaging
{
  /// <summary>
  /// Structure that represents an index for images.
  /// </summary>
  public readonly record struct ImageIndex :
    IEnumerable<(ImageDimension Dimension, int Index)>,
    IEquatable<ImageIndex>,
    IComparable<ImageIndex>
  {
    /// <summary>
    /// Compares the twelve nullable values in order and stops at the first difference, with null
    /// ordered before any number.
    /// </summary>
    internal static IComparer<IEnumerable<int?>> SequenceComparer { get; } =
      Nito.Comparers.ComparerExtensions.Sequence<int?>(ComparerBuilder.For<int?>().Default());

    /// <summary>
    /// Initializes a new instance of the <see cref="ImageIndex"/> structure.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <param name="c">The c.</param>
    /// <param name="z">The z.</param>
    /// <param name="t">The t.</param>
    /// <param name="r">The r.</param>
    /// <param name="s">The s.</param>
    /// <param name="i">The i.</param>
    /// <param name="h">The h.</param>
    /// <param name="b">The b.</param>
    /// <param name="v">The v.</param>
    /// <param name="m">The m.</param>
    public ImageIndex(int? x = null,
                      int? y = null,
                      int? c = null,
                      int? z = null,
                      int? t = null,
                      int? r = null,
                      int? s = null,
                      int? i = null,
                      int? h = null,
                      int? b = null,
                      int? v = null,
                      int? m = null)
    {
      this.X = x;
      this.Y = y;
      this.C = c;
      this.Z = z;
      this.T = t;
      this.R = r;
      this.S = s;
      this.I = i;
      this.H = h;
      this.B = b;
      this.V = v;
      this.M = m;
    }

    /// <summary>
    /// The index of the X dimension.
    /// </summary>
    public int? X { get; init; }

    /// <summary>
    /// The index of the Y dimension.
    /// </summary>
    public int? Y { get; init; }

    /// <summary>
    /// The index of the C dimension.
    /// </summary>
    public int? C { get; init; }

    /// <summary>
    /// The index of the Z dimension.
    /// </summary>
    public int? Z { get; init; }

    /// <summary>
    /// The index of the T dimension.
    /// </summary>
    public int? T { get; init; }

    /// <summary>
    /// The index of the R dimension.
    /// </summary>
    public int? R { get; init; }

    /// <summary>
    /// The index of the S dimension.
    /// </summary>
    public int? S { get; init; }

    /// <summary>
    /// The index of the I dimension.
    /// </summary>
    public int? I { get; init; }

    /// <summary>
    /// The index of the H dimension.
    /// </summary>
    public int? H { get; init; }

    /// <summary>
    /// The index of the B dimension.
    /// </summary>
    public int? B { get; init; }
    
    /// <summary>
    /// The index of the V dimension.
    /// </summary>
    public int? V { get; init; }

    /// <summary>
    /// The index of the M dimension.
    /// </summary>
    public int? M { get; init; }
    
    /// <summary>
    /// The index at the given dimension.
    /// </summary>
    public int? this[ImageDimension dimension] =>
      dimension switch
      {
        ImageDimension.X => X,
        ImageDimension.Y => Y,
        ImageDimension.C => C,
        ImageDimension.Z => Z,
        ImageDimension.T => T,
        ImageDimension.R => R,
        ImageDimension.S => S,
        ImageDimension.I => I,
        ImageDimension.B => B,
        ImageDimension.H => H,
        ImageDimension.V => V,
        ImageDimension.M => M,
        _ => null,
      };
    
    /// <summary>
    /// Returns a <see cref="string"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return ToString(this);
    }

    /// <summary>
    /// Returns a localized <see cref="string"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string"/> that represents this instance.
    /// </returns>
    public string ToLocalizedString(string fallbackIfEmpty = "")
    {
      return ToLocalizedString(this, fallbackIfEmpty);
    }
    
    internal static SubsetBounds CreateBounds(IEnumerable<(ImageDimension Dimension, int Index)> self)
    {
      var result = new SubsetBounds();
      foreach (var (dimension, index) in self)
      {
        // Only dimensions that carry a value set a start; the rest keep SubsetBounds' defaults.
        result.SetStart(dimension, index);
      }

      return result;
    }
    
    internal static string ToString(IEnumerable<(ImageDimension Dimension, int Index)> self)
    {
      // Gives, for example, "X:0, C:2"; an empty index gives an empty string.
      return string.Join(", ", self.Select(x => $"{x.Dimension}:{x.Index}"));
    }
    
    internal static string ToLocalizedString(
      IEnumerable<(ImageDimension Dimension, int Index)> self,
      string fallbackIfEmpty)
    {
      var parts = new List<string>();
      foreach (var (dimension, index) in self)
      {
        parts.Add(string.Format(
          System.Globalization.CultureInfo.CurrentCulture,
          "{0}:{1}",
          dimension.ToLocalizedString(),
          index + 1)); // add 1 so it's always the ordinal number
      }

      // The fallback is used only when no dimension carries a value.
      return parts.Count != 0 ? string.Join(" ", parts) : fallbackIfEmpty;
    }
  
    /// <summary>
    /// Implements the operator &lt;.
    /// </summary>
    /// <param name="left">Left side operand.</param>
    /// <param name="right">Right side operand.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator <(ImageIndex left, ImageIndex right)
    {
      return left.CompareTo(right) < 0;
    }

    /// <summary>
    /// Implements the operator &gt;.
    /// </summary>
    /// <param name="left">Left side operand.</param>
    /// <param name="right">Right side operand.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator >(ImageIndex left, ImageIndex right)
    {
      return left.CompareTo(right) > 0;
    }

    /// <summary>
    /// Implements the operator &lt;=.
    /// </summary>
    /// <param name="left">Left side operand.</param>
    /// <param name="right">Right side operand.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator <=(ImageIndex left, ImageIndex right)
    {
      return left.CompareTo(right) <= 0;
    }

    /// <summary>
    /// Implements the operator &gt;=.
    /// </summary>
    /// <param name="left">Left side operand.</param>
    /// <param name="right">Right side operand.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator >=(ImageIndex left, ImageIndex right)
    {
      return left.CompareTo(right) >= 0;
    }

    /// <summary>
    /// Gets the start index based on the specific subset bounds.
    /// </summary>
    /// <param name="bounds">Subset bounds.</param>
    /// <returns>Start index in each dimension.</returns>
    public static ImageIndex GetStart(SubsetBounds bounds)
    {
      if (bounds == null)
      {
        throw new ArgumentNullException(nameof(bounds));
      }

      // A dimension whose bounds are not valid stays null, so it is left out of enumeration and
      // comparison.
      int? startX = bounds.ValidX ? bounds.StartX : (int?)null;
      int? startY = bounds.ValidY ? bounds.StartY : (int?)null;
      int? startC = bounds.ValidC ? bounds.StartC : (int?)null;
      int? startZ = bounds.ValidZ ? bounds.StartZ : (int?)null;
      int? startT = bounds.ValidT ? bounds.StartT : (int?)null;
      int? startR = bounds.ValidR ? bounds.StartR : (int?)null;
      int? startS = bounds.ValidS ? bounds.StartS : (int?)null;
      int? startI = bounds.ValidI ? bounds.StartI : (int?)null;
      int? startH = bounds.ValidH ? bounds.StartH : (int?)null;
      int? startB = bounds.ValidB ? bounds.StartB : (int?)null;
      int? startN = bounds.ValidV ? bounds.StartV : (int?)null;
      int? startM = bounds.ValidM ? bounds.StartM : (int?)null;
      return new ImageIndex(startX, startY, startC, startZ, startT, startR, startS, startI, startH, startB, startN, startM);
    }

    /// <summary>
    /// Combines
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public ImageIndex CombineWith(in ImageIndex other)
    {
      // Values from the other index win; this index fills only the dimensions the other leaves
      // null.
      int? x = other.X ?? this.X;
      int? y = other.Y ?? this.Y;
      int? c = other.C ?? this.C;
      int? z = other.Z ?? this.Z;
      int? t = other.T ?? this.T;
      int? r = other.R ?? this.R;
      int? s = other.S ?? this.S;
      int? i = other.I ?? this.I;
      int? h = other.H ?? this.H;
      int? b = other.B ?? this.B;
      int? v = other.V ?? this.V;
      int? m = other.M ?? this.M;
      return new ImageIndex(x, y, c, z, t, r, s, i, h, b, v, m);
    }
    
    /// <inheritdoc />
    public SubsetBounds CreateBounds() => CreateBounds(this);

    /// <inheritdoc />
    public IEnumerator<(ImageDimension Dimension, int Index)> GetEnumerator()
    {
      // Yields only dimensions that have a value, in the fixed order X, Y, C, Z, T, R, S, I, H, B,
      // V, M.
      if (X.HasValue)
      {
        yield return (ImageDimension.X, X.Value);
      }

      if (Y.HasValue)
      {
        yield return (ImageDimension.Y, Y.Value);
      }

      if (C.HasValue)
      {
        yield return (ImageDimension.C, C.Value);
      }

      if (Z.HasValue)
      {
        yield return (ImageDimension.Z, Z.Value);
      }

      if (T.HasValue)
      {
        yield return (ImageDimension.T, T.Value);
      }

      if (R.HasValue)
      {
        yield return (ImageDimension.R, R.Value);
      }

      if (S.HasValue)
      {
        yield return (ImageDimension.S, S.Value);
      }

      if (I.HasValue)
      {
        yield return (ImageDimension.I, I.Value);
      }

      if (H.HasValue)
      {
        yield return (ImageDimension.H, H.Value);
      }

      if (B.HasValue)
      {
        yield return (ImageDimension.B, B.Value);
      }

      if (V.HasValue)
      {
        yield return (ImageDimension.V, V.Value);
      }

      if (M.HasValue)
      {
        yield return (ImageDimension.M, M.Value);
      }
    }
    
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    
    /// <summary>
    /// Always yields all twelve values, nulls included, so both sides of a comparison line up
    /// position by position.
    /// </summary>
    private IEnumerable<int?> AsNullableIntEnumerable()
    {
      // This order sets the sort priority: X is compared first and M last, which differs from the
      // constructor's argument order.
      yield return X;
      yield return Y;
      yield return C;
      yield return Z;
      yield return T;
      yield return R;
      yield return S;
      yield return I;
      yield return H;
      yield return B;
      yield return V;
      yield return M;
    }

#pragma warning disable CA2252
    /// <inheritdoc />
    public int CompareTo(ImageIndex other)
#pragma warning restore SA1600, CA2252
    {
      // Two indexes compare as equal exactly when all twelve values match, consistent with record
      // equality.
      return SequenceComparer.Compare(this.AsNullableIntEnumerable(), other.AsNullableIntEnumerable());
    }
  }
}
