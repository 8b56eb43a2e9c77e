/*
 * Describes a plate layout as rows by columns, each kept within 0 to MAX, with a table of standard
 * plates keyed by well count. A zero in either dimension marks an unknown size, which
 * default(WellSize) and Empty both give. Equality and hashing use only the two stored counts.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace calnera.ImageAbstraction
{
    public struct WellSize : IEquatable<WellSize>
    {
        public const int MAX = 150;

        /// <summary>
        /// Each key equals rows times columns, e.g. 96 is 8 by 12 and 1536 is 32 by 48.
        /// </summary>
        public static Dictionary<int, WellSize> StandardPlateDefinitions = new Dictionary<int, WellSize>()
            {
                {  6, new WellSize(2, 3) },
                { 12, new WellSize(3, 4) },
                { 24, new WellSize(4, 6) },
                { 48, new WellSize(6, 8) },
                { 96, new WellSize(8, 12) },
                { 384, new WellSize(16, 24) },
                { 1536, new WellSize(32, 48) },
                { 3456, new WellSize(48, 72) },
                { 9600, new WellSize(80, 120) }
            };

        private int m_columns;
        private int m_rows;

        /// <summary>
        /// Both values pass through the init checks below.
        /// </summary>
        public WellSize(int rows, int columns)
        {
            Columns = columns;
            Rows = rows;
        }

        public int Columns
        {
            get
            {
                return m_columns;
            }

            init
            {
                // Out-of-range values become 0 rather than being capped, e.g. new WellSize(200,
                // 12) gives Rows 0 and so an empty size; Rows follows the same rule.
                m_columns = (value >= 0 && value <= MAX) ? value : 0;
            }
        }

        public int Rows
        {
            get
            {
                return m_rows;
            }

            init
            {
                m_rows = (value >= 0 && value <= MAX) ? value : 0;
            }
        }

        /// <summary>
        /// Total well count, 0 whenever the size is empty.
        /// </summary>
        public int Count => m_rows * m_columns;

        public override string ToString()
        {
            // Empty sizes print as "unknown", others as rows x columns, e.g. "8x12".
            if (IsEmpty)
            {
                return "unknown";
            }

            return Convert.ToString(Rows) + "x" + Convert.ToString(Columns);
        }

        public bool IsEmpty => Columns == 0 || Rows == 0;

        public static WellSize Empty => new WellSize(0, 0);

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append(nameof(Columns));
            builder.Append(" = ");
            builder.Append(Columns);
            builder.Append(", ");
            builder.Append(nameof(Rows));
            builder.Append(" = ");
            builder.Append(Rows);
            builder.Append(", ");
            builder.Append(nameof(Count));
            builder.Append(" = ");
            builder.Append(Count);
            builder.Append(", ");
            builder.Append(nameof(IsEmpty));
            builder.Append(" = ");
            builder.Append(IsEmpty);
            return true;
        }

        public static bool operator !=(WellSize left, WellSize right)
        {
            return !(left == right);
        }

        public static bool operator ==(WellSize left, WellSize right)
        {
            return left.Equals(right);
        }

        public override readonly int GetHashCode()
        {
            // Combines the same two fields Equals compares, so equal sizes hash alike.
            var hashCode = m_columns.GetHashCode();
            hashCode = hashCode * -1521134295 + m_rows.GetHashCode();
            return hashCode;
        }

        public override readonly bool Equals(object? obj)
        {
            return obj is WellSize size && Equals(size);
        }

        public readonly bool Equals(WellSize other)
        {
            return m_columns == other.m_columns &&
                   m_rows == other.m_rows;
        } 
    }
}
