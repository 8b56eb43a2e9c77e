/*
 * Fits a separate least-squares line y = A + B·x to each column of a y table against shared x
 * values, and evaluates all the lines at a given x.
 */
using System.Linq;

namespace calnera.analysisoperations.util
{
  public class LinearRegression
  {
    public double[] A { get; private set; }
    public double[] B { get; private set; }

    public double[] Y(double x)
    {
      // Returns one value per fitted column, or an empty array when nothing was fitted.
      if (A == null || A.Length == 0)
      {
        return new double[0];
      }

      double[] y = new double[A.Length];

      for (int i = 0; i < A.Length; i++)
      {
        y[i] = A[i] + B[i] * x;
      }

      return y;
    }

    public static LinearRegression CalculateRegression(double[] xs, double[,] ys)
    {
      // Fewer than two points, mismatched row counts or no columns give an instance whose A and B
      // are null.
      if (xs == null || xs.Length < 2 || ys == null || xs.Length != ys.GetLength(0) || ys.GetLength(1) == 0)
      {
        return new LinearRegression();
      }

      int numPoints = ys.GetLength(0);
      int numProfiles = ys.GetLength(1);

      double avgX = xs.Average();

      double[] ymean = new double[numProfiles];
      for (int i = 0; i < numProfiles; i++)
      {
        for (int j = 0; j < numPoints; j++)
        {
          ymean[i] += ys[j, i];
        }

        ymean[i] /= numPoints;
      }

      double varX = 0;
      double[] covXY = new double[numProfiles];
      for (int k = 0; k < numPoints; k++)
      {
        double diffX = xs[k] - avgX;
        for (int i = 0; i < numProfiles; i++)
        {
          double diffY = ys[k, i] - ymean[i];
          covXY[i] += diffX * diffY;
        }

        varX += diffX * diffX;
      }

      double[] a = new double[numProfiles];
      double[] b = new double[numProfiles];

      for (int i = 0; i < numProfiles; i++)
      {
        // If all x values are equal, each line is flat at its column's mean.
        if (varX == 0)
        {
          b[i] = 0;
        }
        else
        {
          b[i] = covXY[i] / varX;
        }
        // Example: xs {0,1,2} with column {1,3,5} gives avgX 1, mean 3, covariance sum 4 and
        // variance sum 2, so B = 2 and A = 3 − 2·1 = 1.
        a[i] = ymean[i] - b[i] * avgX;
      }

      return new LinearRegression(){ A = a, B = b }; 
    }
  }
}
