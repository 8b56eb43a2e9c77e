using System;
using System.Collections.Generic;
using System.Windows;

namespace Zenlelio.Micro.Algorithm
{
    /// <summary>
    /// Cubic splines through control points (sorted by x): per segment i the coefficients
    /// a, b, c, d of a + b·t + c·t² + d·t³ with t = x − xᵢ.
    /// </summary>
    public static class Spline
    {
        /// <summary>The coefficients of the spline through the points; natural ends have zero curvature, else the end segments are parabolic.</summary>
        public static double[][] GetSplineCoefficients(IList<Point> points, bool natural)
        {
            int n = points.Count;
            if (n < 2)
            {
                return new double[0][];
            }

            double[] h = new double[n - 1];
            for (int i = 0; i < n - 1; i++)
            {
                h[i] = points[i + 1].X - points[i].X;
            }

            // Second derivatives m from the tridiagonal system of the smooth joins.
            double[] m = new double[n];
            if (n > 2)
            {
                int size = n - 2;
                double[] lower = new double[size];
                double[] diag = new double[size];
                double[] upper = new double[size];
                double[] rhs = new double[size];
                for (int i = 1; i < n - 1; i++)
                {
                    int k = i - 1;
                    lower[k] = h[i - 1];
                    diag[k] = 2.0 * (h[i - 1] + h[i]);
                    upper[k] = h[i];
                    rhs[k] = 6.0 * (((points[i + 1].Y - points[i].Y) / h[i]) - ((points[i].Y - points[i - 1].Y) / h[i - 1]));
                }

                if (!natural)
                {
                    diag[0] += h[0];
                    diag[size - 1] += h[n - 2];
                }

                for (int k = 1; k < size; k++)
                {
                    double factor = lower[k] / diag[k - 1];
                    diag[k] -= factor * upper[k - 1];
                    rhs[k] -= factor * rhs[k - 1];
                }

                m[size] = rhs[size - 1] / diag[size - 1];
                for (int k = size - 2; k >= 0; k--)
                {
                    m[k + 1] = (rhs[k] - (upper[k] * m[k + 2])) / diag[k];
                }

                if (!natural)
                {
                    m[0] = m[1];
                    m[n - 1] = m[n - 2];
                }
            }

            double[][] coefficients = new double[n - 1][];
            for (int i = 0; i < n - 1; i++)
            {
                double a = points[i].Y;
                double b = ((points[i + 1].Y - points[i].Y) / h[i]) - (h[i] * ((2.0 * m[i]) + m[i + 1]) / 6.0);
                double c = m[i] / 2.0;
                double d = (m[i + 1] - m[i]) / (6.0 * h[i]);
                coefficients[i] = new[] { a, b, c, d };
            }

            return coefficients;
        }

        /// <summary>The spline's value at x (clamped to the points' x range).</summary>
        public static double CalculateNormalizedSplineValue(double x, double[][] coefficients, IList<Point> points)
        {
            if (coefficients.Length == 0)
            {
                return points.Count > 0 ? points[0].Y : x;
            }

            x = Math.Max(points[0].X, Math.Min(points[points.Count - 1].X, x));
            int segment = 0;
            while (segment < coefficients.Length - 1 && x > points[segment + 1].X)
            {
                segment++;
            }

            double t = x - points[segment].X;
            double[] k = coefficients[segment];
            return k[0] + (t * (k[1] + (t * (k[2] + (t * k[3])))));
        }
    }
}
