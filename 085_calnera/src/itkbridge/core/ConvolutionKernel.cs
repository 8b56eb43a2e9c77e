/*
 * Holds a 2-D convolution kernel as a rows-by-columns double matrix that can be filled directly,
 * built as a sampled Gaussian, or loaded from a grayscale image or a CSV file. It can also be
 * rendered as a grayscale bitmap for preview. A null matrix or one with a zero dimension counts as
 * empty. ColumnCount, RowCount, Fill and Zero read the matrix without a null check, so they need a
 * kernel created first.
 */
using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
// using calnera.Common; // a namespace this code base lacks; nothing of it is used
// using calnera.Serialisation; // a namespace this code base lacks; nothing of it is used

namespace calnera.itkbridge.core
{
	public class ConvolutionKernel
	{
		public ConvolutionKernel(int cols, int rows)
		{
			// The matrix is indexed [row, column], so the column count is passed first but becomes
			// the second dimension.
			m_values = new double[rows, cols];
		}

		public ConvolutionKernel()
		{
			m_values = null;
		}

		[Newtonsoft.Json.JsonIgnore]
		public System.Drawing.Bitmap AsBitmap
		{
			get
			{
				// No kernel, no image
				if (this.Empty == true)
				{
					return null;
				}

				// Min and max are seeded from the first cell, which exists because the kernel is
				// not empty here.
				double minimum = this.m_values[0, 0];
				double maximum = this.m_values[0, 0];
				// Determine min/max level of
				for (int y = 0; y < this.m_values.GetLength(0); ++y)
				{
					for (int x = 0; x < this.m_values.GetLength(1); ++x)
					{
						minimum = Math.Min(minimum, this.m_values[y, x]);
						maximum = Math.Max(maximum, this.m_values[y, x]);
					}
				}

				var scale = maximum - minimum;
				// A constant kernel gives scale 0, so the factor is 0 and every pixel is black
				// instead of dividing by zero.
				var factor = scale != 0 ? 255.0 / scale : 0;
				// Set the bitmap pixel
				Bitmap result = new Bitmap(this.m_values.GetLength(1), this.m_values.GetLength(0));
				for (int y = 0; y < this.m_values.GetLength(0); ++y)
				{
					for (int x = 0; x < this.m_values.GetLength(1); ++x)
					{
						// Values are mapped linearly to 0..255; with min -1 and max 3 the factor
						// is 63.75, so a cell of 1 becomes (1+1)*63.75 = 127.
						var intensity = (int)((this.m_values[y, x] - minimum) * factor);
						var pixelValue = (int)intensity;
						Color color = Color.FromArgb(pixelValue, pixelValue, pixelValue);
						result.SetPixel(x, y, color);
					}
				}

				return result;
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public bool Empty
		{
			get
			{
				return m_values == null || m_values.GetLength(1) == 0 || m_values.GetLength(0) == 0;
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public int ColumnCount
		{
			get
			{
				return m_values.GetLength(1);
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public int RowCount
		{
			get
			{
				return m_values.GetLength(0);
			}
		}

		public bool Normalize { get; set; }

		public double[,] Kernel
		{
			get
			{
				return m_values;
			}
			set
			{
				m_values = value;
			}
		}

		/// <summary>
		/// i is the column and j the row, the reverse of the matrix index order.
		/// </summary>
		public double GetValue(int i, int j)
		{
			return m_values[j, i];
		}

		public void SetValue(int i, int j, double v)
		{
			m_values[j, i] = v;
		}

		public void Create(int cols, int rows)
		{
			m_values = new double[rows, cols];
		}

		public void Clear()
		{
			m_values = null;
		}

		///
		/// <remarks>
		/// This methods performs a (deep) copy. It does NOT use references.
		/// </remarks>
		///
		public void Assign(ConvolutionKernel rhs)
		{
			// Empty source
			if (rhs.Empty)
			{
				// An empty source of any shape becomes a null matrix, so the copy is empty too.
				m_values = null;
			}
			else
			{
				// Copy kernel
				m_values = new double[rhs.m_values.GetLength(0), rhs.m_values.GetLength(1)];
				for (int j = 0; j < m_values.GetLength(0); ++j)
				{
					for (int i = 0; i < m_values.GetLength(1); ++i)
					{
						m_values[j, i] = rhs.m_values[j, i];
					}
				}
			}

			// The normalize flag is copied whether the source is empty or not.
			Normalize = rhs.Normalize;
		}

		public void Fill(double value)
		{
			for (int y = 0; y < m_values.GetLength(0); ++y)
			{
				for (int x = 0; x < m_values.GetLength(1); ++x)
				{
					m_values[y, x] = value;
				}
			}
		}

		public void CreateGaussian(double sigma_x, double sigma_y)
		{
			// Width and height are ceil(6·sigma − 1); sigma 1 gives 5 cells, and with centre index
			// 5/2 = 2 the offsets run from −2 to 2.
			int width = (int)System.Math.Ceiling(sigma_x * 6 - 1);
			int height = (int)System.Math.Ceiling(sigma_y * 6 - 1);
			// (Re-)Create the kernel
			m_values = new double[height, width];

			double x, y, val;
			double xSqrFrc = -1 / (sigma_x * 2 * sigma_x);
			double ySqrFrc = -1 / (sigma_y * 2 * sigma_y);
			// Each axis factor is 1/(2π·sigma²), so their product is the 2-D normal density at the
			// cell offset.
			double GaussWeight = 1 / (sigma_x * Math.PI*2 * sigma_x);
			double GaussHeight = 1 / (sigma_y * Math.PI*2 * sigma_y);

			for (int j = 0; j < height; j++)
			{
				y = j - (height / 2);
				double e1 = Math.Exp(y * y * ySqrFrc) * GaussHeight;

				for (int i = 0; i < width; i++)
				{
					x = i - (width / 2);
					double e = Math.Exp(x * x * xSqrFrc) * GaussWeight * e1;
					// Values are scaled by 1000 and rounded up to whole numbers; for sigma 1 the
					// centre density ≈ 0.0253 becomes 26.
					val = Math.Ceiling(e * 1000);
					m_values[j, i] = val;
				}
			}

		}

		public void Zero()
		{
			Fill(0.0);
		}

		public override string ToString()
		{
			if (Empty)
			{
				return "Empty Kernel";
			}

			return String.Format("{0}x{1} Kernel", ColumnCount, RowCount);
		}

    ///
    /// <summary>
    /// Loads the kernel from a grayscale image
    /// </summary>
    ///
    public void LoadKernelFromImage(Bitmap bitmap)
    {
      // Create new kernel
      m_values = new Double[bitmap.Height, bitmap.Width];

      // Initialize kernel values
			for (int y = 0; y < m_values.GetLength(0); ++y)
			{
				for (int x = 0; x < m_values.GetLength(1); ++x)
				{
					System.Drawing.Color pixel = bitmap.GetPixel(x, y);
					// GetBrightness returns the HSL lightness in 0..1, so colour is reduced to a
					// single value per pixel.
					double val = (double)pixel.GetBrightness();
					m_values[y, x] = val;
				}
			}
    }

    public void LoadKernelFromImage(String filename)
    {
      // Image.FromFile can return an Image that is not a Bitmap, which yields null here and is
      // rejected.
      Bitmap bitmap = System.Drawing.Image.FromFile(filename) as Bitmap;
      if (bitmap == null)
      {
				throw new System.ArgumentException("Image is not a bitmap!");
			}
			this.LoadKernelFromImage(bitmap);
		}

    ///
    /// <summary>
    /// Loads the kernel from 'filename' (csv format)
    /// </summary>
    ///
    public void LoadKernelFromCSV(String filename)
    {
			string line;
      // Read the entire CSV
			System.Collections.Generic.List<String[]> lines = new System.Collections.Generic.List<string[]>();
			using (System.IO.StreamReader file = new System.IO.StreamReader(filename))
			{
				while ((line = file.ReadLine()) != null)
				{
					// Lines are trimmed first, so a '#' after leading spaces still marks a
					// comment; a blank line is not skipped and yields a row of zeros.
					line = line.Trim();
					// Comment line
					if (line.StartsWith("#"))
					{
						continue;
					}
					String[] values = line.Split(',');
					lines.Add(values);
				}
			}

			var lineCount = lines.Count;
			int maxColumns = 0;
			foreach (var element in lines)
			{
				// Rows may differ in length; the widest line sets the column count.
				maxColumns = Math.Max(maxColumns, element.Length);
			}

			// Create a new kernel
			m_values = new double[lineCount, maxColumns];

			// Process each line
			for (int i = 0; i < lineCount; i++)
			{
				String[] values = lines[i];
				// Process each value in the line
				for (int j = 0; j < maxColumns; ++j)
				{
					// Empty, unparsable or non existent cell
					if (j >= values.Length || !Double.TryParse(values[j], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out m_values[i, j]))
					{
						// Cells past the end of a shorter row, or that fail to parse as
						// invariant-culture numbers, become 0, so "1,2,3" followed by "4" gives
						// rows 1,2,3 and 4,0,0.
						m_values[i, j] = 0.0;
					}
				}
			}

		}

    /// <summary>
    /// Null means no kernel; see Empty.
    /// </summary>
    private double[,] m_values;
	}
} // Last line of file
