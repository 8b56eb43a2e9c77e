/*
 * Computes an element's offset, rotation and scale at any frame of one image dimension by
 * interpolating between the stored key frames on either side of it. The key frames for a dimension
 * come from KeyFrameStorage as a KeyFrameDictionary. A scan over its ascending keys finds the
 * surrounding previous and next keys. Each component is then derived on its own: offset by
 * constant, linear or Bezier-spline interpolation, rotation and scale linearly. GetTransformAt
 * composes these into one WPF transform, and CreateKeyAt packs the same values into a new
 * key-frame object. GetCurveControlPoints is public and static, so the render helper can draw the
 * same spline as a trajectory.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Imaging;



namespace Zenlelio.Micro.Graphics.Animation;



public class GraphicAnimationKeyFrameTransform : GraphicAnimationKeyFrameBase
{
    #region //  Initialization						

    public GraphicAnimationKeyFrameTransform()
	{
	}

	#endregion //  Initialization


    #region //  Interface								

    /// <summary>
    /// Produces one pair of cubic Bezier control points per segment between consecutive points. The
    /// X and Y coordinates of the first control points are solved as two separate tridiagonal
    /// systems. The right-hand side rows are P[0] + 2·P[1] for the first row, 4·P[i] + 2·P[i+1] for
    /// inner rows and (8·P[n-1] + P[n]) / 2 for the last. With fewer than two points both outputs
    /// are empty arrays.
    /// </summary>
    public static void GetCurveControlPoints(Point[] points, out Point[] firstControlPoints, out Point[] secondControlPoints)
    {
        // n is the number of segments, one less than the number of points.
        int n = points.Length - 1;
        if (n < 1)
        {
            firstControlPoints = Array.Empty<Point>();
            secondControlPoints = Array.Empty<Point>();
            return;
        }

        double[] rhs = new double[n];
        // With n of 1 or 2 there are no inner rows and this loop does not run. With n == 1, the
        // last-row assignment below overwrites row 0.
        for (int i = 1; i < n - 1; ++i)
            rhs[i] = 4.0 * points[i].X + 2.0 * points[i + 1].X;
        rhs[0] = points[0].X + 2.0 * points[1].X;
        rhs[n - 1]= (8.0 * points[n - 1].X + points[n].X) / 2.0;
        double[] x = GetFirstControlPoints(rhs);

        // rhs is reused for Y. GetFirstControlPoints only reads it and returns a new array, so the
        // X results are unaffected.
        for (int i = 1; i < n - 1; ++i)
            rhs[i]= 4.0 * points[i].Y + 2.0 * points[i + 1].Y;
        rhs[0] = points[0].Y + 2.0 * points[1].Y;
        rhs[n - 1] = (8.0 * points[n - 1].Y + points[n].Y) / 2.0;
        double[] y = GetFirstControlPoints(rhs);

        firstControlPoints = new Point[n];
        secondControlPoints = new Point[n];
        // Inner segments mirror the next segment's first control point through the shared point,
        // giving equal tangents at the joint. Example: shared point (5,5) and next first control
        // (6,7) give second control (4,3). The last segment instead takes the midpoint of the end
        // point and its own first control point.
        for (int i = 0; i < n; ++i)
        {
            // First control point
            firstControlPoints[i] = new Point(x[i], y[i]);
            
            // Second control point
            if (i < n - 1)
                secondControlPoints[i] = new Point(2.0 * points[i + 1].X - x[i + 1], 2 * points[i + 1].Y - y[i + 1]);
            else
                secondControlPoints[i] = new Point((points[n].X + x[n - 1]) / 2, (points[n].Y + y[n - 1]) / 2);
        }
    }

    /// <summary>
    /// Returns the stored key at frameIndex, or otherwise a new, unstored KeyFrameDataTransform
    /// holding the interpolated values. Frame 0 and dimensions without storage yield null.
    /// </summary>
    public override KeyFrameDataBase CreateKeyAt(ImageDimension imageDimension, int frameIndex)
    {
        if (frameIndex == 0 || !KeyFrameStorage.ContainsKey(imageDimension))
            return null;
        KeyFrameDictionary dictionary = KeyFrameStorage[imageDimension];

        if (dictionary.ContainsKey(frameIndex))
            return dictionary[frameIndex];
        else
        {
            // Keys iterate in ascending order, so previousKey ends as the last key ≤ frameIndex
            // and nextKey as the first key above it. Example: keys {0, 10, 20} and frame 14 give
            // 10 and 20. Frame 25 gives 20 and 0, and the helpers then hold key 20's values. Both
            // keys are read with the indexer, so key 0 must exist when it is chosen.
            int previousKey = 0;
            int nextKey = 0;
            foreach (int index in dictionary.Keys)
            {
                if (index <= frameIndex) previousKey = index;
                if (index > frameIndex) 
                {
                    nextKey = index;
                    break;
                }
            }

            // Translating the origin yields exactly the interpolated offset.
            Point basePosition = default;
            Transform translateTransform = GetTranslateTransform(dictionary, previousKey, nextKey, frameIndex);
            Point position = translateTransform.Transform(basePosition);

            KeyFrameDataTransform data = new(frameIndex);
            data.Offset = new Vector(position.X, position.Y);
            // The helpers return Transform.Identity for zero rotation or unit scale. In those
            // cases the type tests fail and the defaults of 0 and 1 are kept. Scale is asked with
            // baseRotation 0 so that it comes back as a plain ScaleTransform.
            if (GetRotateTransform(dictionary, position, previousKey, nextKey, frameIndex) is RotateTransform rotateTransform)
                data.Rotation = rotateTransform.Angle;
            if (GetScaleTransform(dictionary, position, previousKey, nextKey, frameIndex, 0.0) is ScaleTransform scaleTransform)
            {
                data.ScaleX = scaleTransform.ScaleX;
                data.ScaleY = scaleTransform.ScaleY;
            }

            return data;
        }
    }

    /// <summary>
    /// A TransformGroup applies its children in order. A point is moved by the interpolated offset
    /// first, then scaled and rotated about the moved basePoint. Frame 0 always gives the identity,
    /// whatever key 0 holds.
    /// </summary>
    public Transform GetTransformAt(Point basePoint, ImageDimension imageDimension, 
        int frameIndex, double baseRotation)
    {
        if (frameIndex == 0 || !HasData(imageDimension))
            return Transform.Identity;
        KeyFrameDictionary dictionary = KeyFrameStorage[imageDimension];
        int previousKey = 0;
        int nextKey = 0;
        foreach (int index in dictionary.Keys)
        {
            if (index <= frameIndex) previousKey = index;
            if (index > frameIndex) 
            {
                nextKey = index;
                break;
            }
        }

        TransformGroup group = new();
        group.Children.Add(GetTranslateTransform(dictionary, previousKey, nextKey, frameIndex));

        // At this point the group holds only the translation, so newBasePoint is the base point's
        // animated position.
        Point newBasePoint = group.Transform(basePoint);

        // baseRotation makes the scale act along the element's own rotated axes rather than the
        // screen axes.
        group.Children.Add(GetScaleTransform(dictionary, newBasePoint, previousKey, nextKey, frameIndex, baseRotation));
        group.Children.Add(GetRotateTransform(dictionary, newBasePoint, previousKey, nextKey, frameIndex));
        return group;
    }

    /// <summary>
    /// Translation only, with the same key search as GetTransformAt. The render helper uses it for
    /// trajectory points.
    /// </summary>
    public Transform GetTranslateTransformAt(Point basePoint, ImageDimension imageDimension,
        int frameIndex)
    {
        if (frameIndex == 0 || !HasData(imageDimension))
            return Transform.Identity;
        KeyFrameDictionary dictionary = KeyFrameStorage[imageDimension];
        int previousKey = 0;
        int nextKey = 0;
        foreach (int index in dictionary.Keys)
        {
            if (index <= frameIndex) previousKey = index;
            if (index > frameIndex) 
            {
                nextKey = index;
                break;
            }
        }

        return GetTranslateTransform(dictionary, previousKey, nextKey, frameIndex);
    }

    protected override GraphicAnimationBase CloneCore()
    {
        GraphicAnimationKeyFrameTransform copy = new();
        CloneValues(copy);
        return copy;
    }

    /// <summary>
    /// The start key gets index 0, is not editable, and has zero offset and rotation with unit
    /// scale.
    /// </summary>
    protected override KeyFrameDataBase CreateStartFrameData()
    {
        return new KeyFrameDataTransform();
    }
    #endregion //  Interface


    #region //  Auxiliary Methods					

    /// <summary>
    /// Progress 0 gives from and 1 gives to. Example: from 10 to 30 at progress 0.25 gives 15.
    /// </summary>
    private static Vector InterpolatePointLinear(Vector from, Vector to, double progress)
    {
        return from + (to - from) * progress;
    }

    private static double InterpolateDoubleLinear(double from, double to, double progress)
    {
        return from + (to - from) * progress;
    }

    /// <summary>
    /// Solves the tridiagonal system with the Thomas algorithm, with diagonal 2 in the first row,
    /// 3.5 in the last row and 4 elsewhere, and off-diagonals 1. rhs must not be empty.
    /// </summary>
    private static double[] GetFirstControlPoints(double[] rhs)
    {
        //https://www.codeproject.com/Articles/31859/Draw-a-Smooth-Curve-through-a-Set-of-2D-Points-wit

        int n = rhs.Length;
        // tmp keeps each row's eliminated super-diagonal factor for the back-substitution pass.
        double[] x = new double[n];
        double[] tmp = new double[n];

        // b holds the current pivot, starting at the first row's diagonal of 2. Example with rhs
        // [4, 8]: x0 = 2; pivot 3.5 − 0.5 = 3; x1 = (8 − 2) / 3 = 2; back-substitution gives x0 =
        // 2 − 0.5·2 = 1. This satisfies 2·1 + 2 = 4 and 1 + 3.5·2 = 8.
        double b = 2.0;
        x[0] = rhs[0] / b;
        for (int i = 1; i < n; i++) // Decomposition and forward substitution.
        {
            tmp[i] = 1 / b;
            b = (i < n - 1 ? 4.0 : 3.5) - tmp[i];
            x[i] = (rhs[i] - x[i - 1]) / b;
        }
        for (int i = 1; i < n; i++)
            x[n - i - 1] -= tmp[n - i] * x[n - i]; // Backsubstitution.

        return x;
    }

    /// <summary>
    /// Returns the identity when either key is not transform data.
    /// </summary>
    private Transform GetTranslateTransform(KeyFrameDictionary dictionary,
        int previousIndex, int nextIndex, int currentIndex)
    {
        if (dictionary[previousIndex] is not KeyFrameDataTransform previousData ||
            dictionary[nextIndex] is not KeyFrameDataTransform nextData)
        {
            return Transform.Identity;
        }

        Vector currentOffset;
        // The previous offset is held when no later key exists, when the current frame is itself a
        // key, or when nextIndex is absent.
        if (nextIndex == 0 || previousData.KeyFrameIndex == currentIndex || !dictionary.ContainsKey(nextIndex))
            currentOffset = previousData.Offset;
        else
        {
            int range = nextIndex - previousIndex;
            int distance = currentIndex - previousIndex;
            // This is the linear fraction of the way between the keys. Example: keys 10 and 20 at
            // frame 14 give 0.4, which KeySpline then eases.
            double progress = (double)distance / range;
            progress = KeySpline.GetSplineProgress(progress);

            switch (Interpolation)
            {
                case KeyFrameInterpolationMode.Constant:
                    currentOffset = previousData.Offset;
                    break;
                case KeyFrameInterpolationMode.Linear:
                    currentOffset = InterpolatePointLinear(previousData.Offset, nextData.Offset, progress);
                    break;
                case KeyFrameInterpolationMode.Spline:
                    // Offsets of every transform key are collected in key order. firstPointIndex
                    // and lastPointIndex record list positions, which differ from frame indices.
                    PointCollection controlPoints = new(dictionary.Count);
                    int firstPointIndex = 0;
                    int lastPointIndex = 0;
                    foreach (KeyFrameDataBase data in dictionary.Values)
                    {
                        if (data is not KeyFrameDataTransform transformData)
                            continue;
                        if (transformData.KeyFrameIndex == previousIndex)
                            firstPointIndex = controlPoints.Count;
                        if (transformData.KeyFrameIndex == nextIndex)
                            lastPointIndex = controlPoints.Count;
                        controlPoints.Add(new Point(transformData.Offset.X, transformData.Offset.Y));
                    }

                    // If there are 2 points or more the last point gets repeated
                    if (controlPoints.Count > 1)
                        controlPoints.Add(controlPoints[controlPoints.Count - 1]);

                    // Because the last point is repeated, the real last key becomes an interior
                    // row of the system. With k keys there are k segments, so c1[firstPointIndex]
                    // always exists.
                    Point[] points = controlPoints.ToArray();                    
                    GetCurveControlPoints(points,out Point[] c1,out Point[] c2);

                    // Only the segment between the two surrounding keys is built, using the
                    // control points computed over the whole key sequence.
                    BezierSegment bezierSegment = new(c1[firstPointIndex], c2[firstPointIndex], points[lastPointIndex], true);
                    PathFigure figure = new(points[firstPointIndex], new PathSegment[] { bezierSegment }, false);
                    PathGeometry geometry = new(new PathFigure[] { figure });
                    // progress is used as a fraction of the segment's arc length, not as the
                    // Bezier parameter.
                    geometry.GetPointAtFractionLength(progress, out Point pt, out _);
                    currentOffset = new Vector(pt.X, pt.Y);
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        return new TranslateTransform(currentOffset.X, currentOffset.Y);
    }
    
    /// <summary>
    /// Spline mode falls back to linear interpolation for rotation. A result of exactly 0 degrees
    /// returns the identity; any other angle rotates about centerPoint.
    /// </summary>
    private Transform GetRotateTransform(KeyFrameDictionary dictionary, Point centerPoint,
        int previousIndex, int nextIndex, int currentIndex)
    {
        if (dictionary[previousIndex] is not KeyFrameDataTransform previousData ||
            dictionary[nextIndex] is not KeyFrameDataTransform nextData)
        {
            return Transform.Identity;
        }

        double currentRotation;
        if (nextIndex == 0 || previousData.KeyFrameIndex == currentIndex || !dictionary.ContainsKey(nextIndex))
            currentRotation = previousData.Rotation;
        else
        {
            int range = nextIndex - previousIndex;
            int distance = currentIndex - previousIndex;
            double progress = (double)distance / range;
            progress = KeySpline.GetSplineProgress(progress);

            switch (Interpolation)
            {
                case KeyFrameInterpolationMode.Constant:
                    currentRotation = previousData.Rotation;
                    break;
                case KeyFrameInterpolationMode.Linear:
                case KeyFrameInterpolationMode.Spline:
                    currentRotation = InterpolateDoubleLinear(previousData.Rotation, nextData.Rotation, progress);
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        if (currentRotation == 0.0)
            return Transform.Identity;
        return new RotateTransform(currentRotation, centerPoint.X, centerPoint.Y);
    }

    /// <summary>
    /// Interpolates ScaleX and ScaleY like rotation and scales about centerPoint. Exactly unit
    /// scale on both axes returns the identity.
    /// </summary>
    private Transform GetScaleTransform(KeyFrameDictionary dictionary, Point centerPoint,
        int previousIndex, int nextIndex, int currentIndex, double baseRotation)
    {
        if (dictionary[previousIndex] is not KeyFrameDataTransform previousData ||
            dictionary[nextIndex] is not KeyFrameDataTransform nextData)
        {
            return Transform.Identity;
        }

        double currentScaleX;
        double currentScaleY;
        if (nextIndex == 0 || previousData.KeyFrameIndex == currentIndex || !dictionary.ContainsKey(nextIndex))
        {
            currentScaleX = previousData.ScaleX;
            currentScaleY = previousData.ScaleY;
        }
        else
        {
            int range = nextIndex - previousIndex;
            int distance = currentIndex - previousIndex;
            double progress = (double)distance / range;
            progress = KeySpline.GetSplineProgress(progress);

            switch (Interpolation)
            {
                case KeyFrameInterpolationMode.Constant:
                    currentScaleX = previousData.ScaleX;
                    currentScaleY = previousData.ScaleY;
                    break;
                case KeyFrameInterpolationMode.Linear:
                case KeyFrameInterpolationMode.Spline:
                    currentScaleX = InterpolateDoubleLinear(previousData.ScaleX, nextData.ScaleX, progress);
                    currentScaleY = InterpolateDoubleLinear(previousData.ScaleY, nextData.ScaleY, progress);
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        if (currentScaleX == 1.0 && currentScaleY == 1.0)
            return Transform.Identity;

        ScaleTransform scale = new(currentScaleX, currentScaleY, centerPoint.X, centerPoint.Y);

        // The scale is wrapped as inverse rotation, scale, rotation. Example: baseRotation 90 with
        // ScaleX 2 stretches along screen Y.
        if (baseRotation != 0.0)
        {
            RotateTransform rotate = new(baseRotation, centerPoint.X, centerPoint.Y);
            TransformGroup group = new();
            // Inverse is null only for a non-invertible transform. In that case the plain scale is
            // returned.
            if (rotate.Inverse != null)
            {
                group.Children.Add((Transform)rotate.Inverse);
                group.Children.Add(scale);
                group.Children.Add(rotate);
                return group;
            }
        }

        return scale;
    }

    #endregion // Auxiliary Methods
}
