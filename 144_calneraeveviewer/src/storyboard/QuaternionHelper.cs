using System;

using QuatF = SharpDX.Quaternion;

namespace calnera.eveviewer.storyboard
{
    internal static class QuaternionHelper
    {
        /// <summary>
        /// Returns 0 for a zero quaternion instead of taking a square root.
        /// </summary>
        public static float Magnitude(this QuatF q)
        {
            var squared = q.MagnitudeSquared();
            if (squared > 0f)
            {
                return (float)Math.Sqrt(squared);
            }

            return 0f;
        }

        public static float MagnitudeSquared(this QuatF q)
        {
            return q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W;
        }

        /// <summary>
        /// Returns a Quaternion obtained by a spline interpolation of <paramref name="q0"/> and <paramref name="q2"/> at q1 (where all are provided in unit-rotation syntax)
        /// </summary>
        public static QuatF Spline(QuatF q0, QuatF q1, QuatF q2)
        {
            /*
            let qi be unit Quaternions (e.g. keyframes qi=qI+1/qI )
            the interpolation result qi' of qi-1, qi, qi+1 at qi is
            qi' = qi*exp(log(inv(qi)*qi+1)*(-1/4)+log(inv(qi)*qi-1)*(-1/4))

            where exp and log are given by
            for qQ=   (v,w)=((x,y,z),w)= q...       is of course = ((q[x],q[y],q[z]),q[w])
            log(q)=(theta/2*v',0)                   and            q..[w]=  cos(q.../2)*|v|
            exp(q)=(sin(theta/2)*v',cos(theta/2))       q..[x..z]= sin(q..[w]*theta/2)*|v|*v'[x..z]
    	    v'=v/|v| for |v|!=0,0 else              v'[x..z]=q..[x..z]/|v|		|v|!=0
        	|v|=sqrt(x^2+y^2+z^2),theta = arcos(w)
            */

            var q1Inverted = Invert(q1);
            // Averages the logarithmic tangents to both neighbours, weighted by -1/4, to get the
            // inner control point for q1.
            var s = Multiply(Log(q1Inverted * q2) + Log(q1Inverted * q0), -0.25f);
            return q1 * Exp(s);
        }

        private static QuatF Invert(QuatF q)
        {
            var result = q;
            result.Invert();
            return result;
        }

        public static QuatF Exp(QuatF q)
        {
            // A zero-length input maps to the identity rotation, which avoids dividing by the
            // magnitude.
            if (q.Magnitude() > 0)
            {
                var factor = (float)Math.Sin(q.Magnitude());
                return new QuatF(factor * q.X / (float)q.Magnitude(), factor * q.Y / (float)q.Magnitude(), factor * q.Z / (float)q.Magnitude(), (float)Math.Cos(q.Magnitude()));
            }
            else
            {
                return new QuatF(0, 0, 0, 1f);
            }
        }

        public static QuatF Log(QuatF q)
        {
            float factor;
            // At W = ±1, the sine term sqrt(1 - W²) is zero. Factor 1 avoids dividing by it.
            if (q.W >= 1.0 || q.W <= -1.0)
            {
                factor = 1.0f;
            }
            else
            {
                factor = (float)Math.Acos(q.W) / (float)Math.Sqrt(1f - q.W * q.W);
            }

            return new QuatF(factor * q.X, factor * q.Y, factor * q.Z, 0);
        }

        public static QuatF Slerp(QuatF q1, QuatF q2, float ratio)
        {
            return QuatF.Slerp(q1, q2, ratio);
        }

        public static double Dot(QuatF q0, QuatF q1)
        {
            return q0.X * q1.X + q0.Y * q1.Y + q0.Z * q1.Z + q0.W * q1.W;
        }

        public static QuatF Multiply(QuatF q, float fac)
        {
            return new QuatF(fac * q.X, fac * q.Y, fac * q.Z, fac * q.W);
        }

        /// <summary>
        /// Interpolates between q1 and q2, bent towards spline control points built from q0 and q3.
        /// The neighbours are negated when their dot product with the previous quaternion is
        /// negative, so the dot signs are all non-negative.
        /// </summary>
        internal static QuatF SquadCustom1(QuatF q0, QuatF q1, QuatF q2, QuatF q3, float ratio)
        {
            var qTemp = Dot(q0, q1) < 0.0 ? Multiply(q0, -1f) : q0;
            qTemp.Normalize();

            var qB = Dot(q1, q2) < 0.0 ? Multiply(q2, -1f) : q2;
            qB.Normalize();

            var qC = Dot(qB, q3) < 0.0 ? Multiply(q3, -1f) : q3;
            qC.Normalize();

            var s1 = Spline(qTemp, q1, qB);
            s1.Normalize();

            var s2 = Spline(q1, qB, qC);
            s2.Normalize();

            var slerp1 = Slerp(q1, qB, ratio);
            var slerp2 = Slerp(s1, s2, ratio);

            // The weight 2r(1 - r) is 0 at both ends and 0.5 at r = 0.5. So the ends stay exactly
            // on the linear slerp.
            var slerp3 = Slerp(slerp1, slerp2, 2.0f * ratio * (1.0f - ratio));
            slerp3.Normalize();
            return slerp3;
        }

        /// <summary>
        /// Splits the segment at the midpoint and uses the midpoints as endpoints. For example,
        /// ratio 0.25 becomes 0.5 within the first half.
        /// </summary>
        internal static QuatF Squad(QuatF q0, QuatF q1, QuatF q2, QuatF q3, float ratio)
        {
            var qA = Slerp(q0, q1, 0.5f);
            var qB = Slerp(q1, q2, 0.5f);
            var qC = Slerp(q2, q3, 0.5f);
            if (ratio < 0.5)
            {
                var newRatio = 2f * (ratio);
                return SquadCustom1(qA, q1, qB, q2, newRatio);
            }
            else
            {
                var newRatio = ((ratio - 0.5f) * 2);
                return SquadCustom1(q1, qB, q2, qC, newRatio);
            }
        }
    }
}
