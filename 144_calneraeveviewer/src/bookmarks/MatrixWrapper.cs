/*
 * Plain 4x4 float matrix that bookmarks serialize in place of a SharpDX Matrix. It converts to and
 * from SharpDX field by field, and to and from a 16-value comma-separated text form. Through the
 * JsonConverter attribute, Matrix3DConverter uses that text form whenever a MatrixWrapper is
 * written or read as JSON. Text is always parsed and printed with the invariant culture, so saved
 * files do not depend on the machine's decimal separator.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using SharpDX;
using Newtonsoft.Json;

namespace calnera.eveviewer.bookmarks
{
    [SuppressMessage("Microsoft.Design", "CA1726:UsePreferredTerms", MessageId = "Offset", Justification = "Matrix is always used"), Serializable]
    [JsonConverter(typeof(Matrix3DConverter))]
    internal class MatrixWrapper
    {
        #region Properties

        /// <summary>
        /// Fields are named by one-based row and column, and each trailing comment gives the
        /// zero-based row,column.
        /// </summary>
        public float M44;  //3,3
        public float M43;  //3,2
        public float M42;  //3,1
        public float M41;  //3,0

        public float M34;  //2,3
        public float M33;  //2,2
        public float M32;  //2,1
        public float M31;  //2,0

        public float M24;  //1,3
        public float M23;  //1,2
        public float M22;  //1,1
        public float M21;  //1,0

        public float M14;  //0,3
        public float M13;  //0,2
        public float M12;  //0,1
        public float M11;  //0,0

        /// <summary>
        /// Write-only aliases for the translation row: OffsetX, OffsetY and OffsetZ store into M41,
        /// M42 and M43. To read an offset, read those fields.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1726:UsePreferredTerms", MessageId = "Offset")]
        public float OffsetX
        {
            set
            {
                this.M41 = value;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1726:UsePreferredTerms", MessageId = "Offset")]
        public float OffsetY
        {
            set
            {
                this.M42 = value;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1726:UsePreferredTerms", MessageId = "Offset")]
        public float OffsetZ
        {
            set
            {
                this.M43 = value;
            }
        } 
        #endregion Properties

        #region Constructors

        public MatrixWrapper()
        {
        }

        /// <summary>
        /// Accepts either the literal Identity or 16 comma-separated numbers in row-major order,
        /// M11, M12 and so on up to M44.
        /// </summary>
        public MatrixWrapper(string matrix3dSource)
        {
            // If a cell is missing or not a number, the exception is swallowed. Fields already
            // read keep their values and the rest stay 0, so a 12-value string leaves the whole
            // bottom row zero.
            try
            {
                // Identity sets only the diagonal; the other twelve fields keep their default of
                // 0.
                if (matrix3dSource == "Identity")
                {
                    this.M11 = 1;
                    this.M22 = 1;
                    this.M33 = 1;
                    this.M44 = 1;
                    return;
                }

                // Example: 1,0,0,0,0,1,0,0,0,0,1,0,5,6,7,1 gives an identity rotation with M41=5,
                // M42=6 and M43=7.
                string[] cells = matrix3dSource.Split(',');
                int idx = 0;
                this.M11 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M12 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M13 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M14 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M21 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M22 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M23 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M24 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M31 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M32 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M33 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M34 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M41 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M42 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M43 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
                this.M44 = Convert.ToSingle(cells[idx++], CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies all sixteen cells with no change of layout.
        /// </summary>
        public MatrixWrapper(Matrix source)
        {
            this.M44 = source.M44;
            this.M43 = source.M43;
            this.M42 = source.M42;
            this.M41 = source.M41;
            this.M34 = source.M34;
            this.M33 = source.M33;
            this.M32 = source.M32;
            this.M31 = source.M31;
            this.M24 = source.M24;
            this.M23 = source.M23;
            this.M22 = source.M22;
            this.M21 = source.M21;
            this.M14 = source.M14;
            this.M13 = source.M13;
            this.M12 = source.M12;
            this.M11 = source.M11;
        } 
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Starts from an all-zero Matrix and copies every field, so the result matches the wrapper
        /// cell for cell.
        /// </summary>
        public Matrix ToSharpDx()
        {
            Matrix matrix = new Matrix();

            matrix.M44 = this.M44;
            matrix.M43 = this.M43;
            matrix.M42 = this.M42;
            matrix.M41 = this.M41;

            matrix.M34 = this.M34;
            matrix.M33 = this.M33;
            matrix.M32 = this.M32;
            matrix.M31 = this.M31;

            matrix.M24 = this.M24;
            matrix.M23 = this.M23;
            matrix.M22 = this.M22;
            matrix.M21 = this.M21;

            matrix.M14 = this.M14;
            matrix.M13 = this.M13;
            matrix.M12 = this.M12;
            matrix.M11 = this.M11;

            return matrix;
        }

        /// <summary>
        /// Emits the 16 values joined by commas, in the same row-major order the string constructor
        /// reads. An identity matrix gives 1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1, and the Identity
        /// keyword is never written.
        /// </summary>
        public override string ToString()
        {
            string list_separator = ",";
            // With a null specifier each placeholder becomes {n:} with an empty format, which uses
            // default float formatting. Argument 0 is the separator and arguments 1 to 16 are the
            // cells.
            string format_specifier = null;
            CultureInfo culture = CultureInfo.InvariantCulture;

            string format_all = "{1:" + format_specifier + "}{0}{2:" + format_specifier + "}{0}{3:" + format_specifier +
                    "}{0}{4:" + format_specifier + "}{0}{5:" + format_specifier + "}{0}{6:" + format_specifier +
            "}{0}{7:" + format_specifier + "}{0}{8:" + format_specifier + "}{0}{9:" + format_specifier +
            "}{0}{10:" + format_specifier + "}{0}{11:" + format_specifier + "}{0}{12:" + format_specifier
            + "}{0}{13:" + format_specifier + "}{0}{14:" + format_specifier + "}{0}{15:" + format_specifier +
            "}{0}{16:" + format_specifier + "}";

            return string.Format(culture, format_all, list_separator, this.M11, this.M12, this.M13,
                                this.M14, this.M21, this.M22, this.M23, this.M24, this.M31, this.M32,
                                this.M33, this.M34, this.M41, this.M42, this.M43, this.M44);
        } 
        #endregion Methods
    }
}
