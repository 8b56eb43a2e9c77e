using System;
using SharpDX;

namespace calnera.browser.scopefusion
{
    /// <summary>
    /// A manual transformation as it is exchanged as JSON (clipboard, the dialog's start data):
    /// rotation (radians, about X, then Y, then Z) and scaling about Center, then Translation,
    /// all in microns; SourceScope and SourceFrame name the moving image set it was made for.
    /// </summary>
    public class Transformation
    {
        public Vector3 Center { get; set; }
        public Vector3 Rotation { get; set; }
        public Vector3 Scaling { get; set; } = new Vector3(1, 1, 1);
        public Vector3 Translation { get; set; }
        public string SourceScope { get; set; }
        public int SourceFrame { get; set; }

        /// <summary>
        /// Expresses the same mapping about another center: rotation and scaling stay, the
        /// translation takes up the difference (t' = t + (A - I)(c' - c), A = rotation * scaling).
        /// </summary>
        public void Recenter(Vector3 center)
        {
            double[,] a = LinearPart();
            double[] d = { center.X - Center.X, center.Y - Center.Y, center.Z - Center.Z };
            double[] t = { Translation.X, Translation.Y, Translation.Z };
            for (int i = 0; i < 3; i++)
            {
                double ad = 0;
                for (int j = 0; j < 3; j++)
                    ad += a[i, j] * d[j];
                t[i] += ad - d[i];
            }
            Translation = new Vector3((float)t[0], (float)t[1], (float)t[2]);
            Center = center;
        }

        private double[,] LinearPart()
        {
            double ax = Rotation.X, ay = Rotation.Y, az = Rotation.Z;
            double[,] rx = { { 1, 0, 0 }, { 0, Math.Cos(ax), -Math.Sin(ax) }, { 0, Math.Sin(ax), Math.Cos(ax) } };
            double[,] ry = { { Math.Cos(ay), 0, Math.Sin(ay) }, { 0, 1, 0 }, { -Math.Sin(ay), 0, Math.Cos(ay) } };
            double[,] rz = { { Math.Cos(az), -Math.Sin(az), 0 }, { Math.Sin(az), Math.Cos(az), 0 }, { 0, 0, 1 } };
            double[,] r = Multiply(rz, Multiply(ry, rx));
            double[] s = { Scaling.X, Scaling.Y, Scaling.Z };
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    r[i, j] *= s[j];
            return r;
        }

        private static double[,] Multiply(double[,] a, double[,] b)
        {
            double[,] c = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        c[i, j] += a[i, k] * b[k, j];
            return c;
        }
    }
}
