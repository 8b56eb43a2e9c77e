/*
 * Identifies a well by zero-based row and column, plus a field index and optional image and
 * projection type strings. Rows map to letters and columns to one-based numbers for names such as
 * "B3", and Parse reads such names back. Equality, hashing and ordering use the same five members,
 * so equal positions hash alike and compare as 0. A negative row, column or field marks an
 * undefined position.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace calnera.ImageAbstraction
{
    public struct WellPos : IComparable<WellPos>, IEquatable<WellPos>
    {
        #region Fields

        // this fields are usually used to store precomputed indices
        // for well plate viewing
        public int Field;

        public int Row;

        public int Column;

        public string? ImageType;

        public string? ProjectionType;

        // ------------------------------------------------ Crutch ---
        public string WellName
        {
            get
            {
                // Negative rows or columns, as in Undefined(), have no name; Field is not checked
                // here.
                if (Column < 0 || Row < 0)
                {
                    return string.Empty;
                }

                // Row becomes letters and Column a one-based number, e.g. Row 27, Column 0 gives
                // "AB1".
                return ConvertToLetter(Row) + (Column + 1);
            }
        }

        public string FieldName => $"{Field + 1}";

        // -------------------------------------- End Of Crutch ---

        #endregion

        #region Constructor

        public WellPos(int row, int column) 
            : this(row, column, 0)
        {
        }

        public WellPos(int row, int column, int field) 
            : this(row, column, field, default, default)
        {
        }

        public WellPos(int row, int column, int field, string? imageType, string? projectionType)
        {
            Column = column;
            Row = row;
            Field = field;
            ImageType = imageType;
            ProjectionType = projectionType;
        }

        #endregion

        #region Misc

        public override string ToString()
        {
            return WellName;
        }

        public bool IsUndefined()
        {
            return Column < 0 || Row < 0 || Field < 0;
        }

        public static WellPos Undefined()
        {
            return new WellPos(-1, -1, -1);
        }

        /// <summary>
        /// Reads a name such as "B3": leading letters give the row in the same scheme
        /// ConvertToLetter writes, the rest the one-based column; field is 0 and both type strings
        /// null. Unparsable input, null included, yields Undefined().
        /// </summary>
        public static WellPos Parse(string s)
        {
            try
            {
                var row = 0;
                var col = 0;

                // zero based!
                s = s.Trim();
                // Lowercasing lets "b3" and "B3" parse alike; the number is still read from the
                // trimmed original.
                var chars = s.ToLowerInvariant();

                for (var i = 0; i < chars.Length; i++)
                {
                    if (char.IsLetter(chars[i]))
                    {
                        // Accumulates letters one-based, so "a" is 1, "z" 26 and "aa" 27; the
                        // decrement below turns these into 0, 25 and 26.
                        col = col * 26 + chars[i] - 'a' + 1;
                    }
                    else
                    {
                        // Everything from the first non-letter on must be an integer, else Convert
                        // throws and the catch returns Undefined(); with no digits, as in "C", the
                        // column stays 0.
                        row = Convert.ToInt32(s.Substring(i)) - 1;
                        break;
                    }
                }

                // Input starting with a digit leaves the letter value at 0, which becomes -1 here
                // and fails the range check.
                col--;

                // Row and column may reach 150, the same limit as WellSize.MAX; "A0" gives column
                // -1 and so Undefined().
                if (col < 0 || row < 0 || col > 150 || row > 150)
                {
                    return Undefined();
                }

                // The local named col holds the letter value and is passed as the row, so "B3"
                // gives Row 1, Column 2, and WellName returns "B3" again.
                return new WellPos(col, row, 0, default, default);
            }
            catch { }

            return Undefined();
        }

        private static string ConvertToLetter(int n)
        {
            if (n < 26)
            {
                return new string((char)(n + 65), 1);
            }

            // Bijective base 26 where 0 to 25 map to A to Z: 26 gives "AA", 51 "AZ" and 52 "BA".
            return ConvertToLetter((n / 26) - 1) + ConvertToLetter(n % 26);
        }

        #endregion

        #region Comparable

        /// <summary>
        /// Orders by row, then column, field and the two type strings; string.Compare puts null
        /// before any text, and ordinal comparison keeps 0 in step with Equals.
        /// </summary>
        public int CompareTo(WellPos other)
        {
            // sorry for that - this struct is too complex (the column row bit is nasty)
            var res = Row.CompareTo(other.Row);

            if (res == 0)
            {
                res = Column.CompareTo(other.Column);
            }

            if (res == 0)
            {
                res = Field.CompareTo(other.Field);
            }

            if (res == 0)
            {
                res = string.Compare(ImageType, other.ImageType, StringComparison.Ordinal);
            }

            if (res == 0)
            {
                res = string.Compare(ProjectionType, other.ProjectionType, StringComparison.Ordinal);
            }

            return res;
        }

        #endregion

        #region Well, what the f*** is this method for - doing here???

        public string GetImageAndProjectType()
        {
            return GetImageAndProjectType(ImageType, ProjectionType);
        }

        public static string GetImageAndProjectType(string? imageType, string? projectionType)
        {
            // Formats the type pair: "(None)" when both are empty, "projection - image" when both
            // are set, otherwise whichever one is set.
            if (string.IsNullOrEmpty(imageType) && string.IsNullOrEmpty(projectionType))
            {
                return "(None)";
            }

            if (!string.IsNullOrEmpty(imageType) && !string.IsNullOrEmpty(projectionType))
            {
                return projectionType + " - " + imageType;
            }

            if (string.IsNullOrEmpty(imageType))
            {
                return projectionType ?? "(None)";
            }

            return imageType;
        }

        #endregion

        #region Equality

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append(nameof(Field));
            builder.Append(" = ");
            builder.Append(Field);
            builder.Append(", ");
            builder.Append(nameof(Row));
            builder.Append(" = ");
            builder.Append(Row);
            builder.Append(", ");
            builder.Append(nameof(Column));
            builder.Append(" = ");
            builder.Append(Column);
            builder.Append(", ");
            builder.Append(nameof(ImageType));
            builder.Append(" = ");
            builder.Append(ImageType);
            builder.Append(", ");
            builder.Append(nameof(ProjectionType));
            builder.Append(" = ");
            builder.Append(ProjectionType);
            builder.Append(", ");
            builder.Append(nameof(WellName));
            builder.Append(" = ");
            builder.Append(WellName);
            builder.Append(", ");
            builder.Append(nameof(FieldName));
            builder.Append(" = ");
            builder.Append(FieldName);
            return true;
        }

        public static bool operator !=(WellPos left, WellPos right)
        {
            return !(left == right);
        }

        public static bool operator ==(WellPos left, WellPos right)
        {
            return left.Equals(right);
        }

        public override readonly int GetHashCode()
        {
            // Mixes the same five members Equals compares, null strings counting as 0, so equal
            // positions always hash alike.
            var hashCode = Field.GetHashCode();
            hashCode = hashCode * -1521134295 + Row.GetHashCode();
            hashCode = hashCode * -1521134295 + Column.GetHashCode();
            hashCode = hashCode * -1521134295 + (ImageType is null ? 0 : ImageType.GetHashCode());
            hashCode = hashCode * -1521134295 + (ProjectionType is null ? 0 : ProjectionType.GetHashCode());
            return hashCode;
        }

        public override readonly bool Equals(object? obj)
        {
            return obj is WellPos pos && Equals(pos);
        }

        public readonly bool Equals(WellPos other)
        {
            return Field == other.Field &&
                   Row == other.Row &&
                   Column == other.Column &&
                   ImageType == other.ImageType &&
                   ProjectionType == other.ProjectionType;
        }
        #endregion
    }
}
