using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Provides metadata information for stack rotations.
/// </summary>
public class StackRotationMetadata : MetadataStore
{
   /// <summary>
   /// Three components (X, Y, Z) when set; null means no axis is stored, which is what
   /// HasAxisOfRotation reports.
   /// </summary>
   private double[]? axisOfRotation;
   private double[]? pointOnAxis;
   /// <summary>
   /// NaN marks "no angle"; HasAngle also treats infinities as absent, so neither is ever saved.
   /// </summary>
   private double angle = double.NaN;

   #region Constructors

   /// <summary>
   /// Initializes a new instance of the <see cref="StackRotationMetadata"/> class.
   /// </summary>
   public StackRotationMetadata()
   {
   }


   /// <summary>
   /// Initializes a new instance of the <see cref="StackRotationMetadata"/> class, cloning the given instance.
   /// </summary>
   protected StackRotationMetadata([DisallowNull] StackRotationMetadata other)
   {
      if (other == null)
      {
         throw new ArgumentNullException(nameof(other));
      }
      // Arrays are copied so the clone and the source never share a mutable buffer.
      axisOfRotation = CloneArray(other.axisOfRotation);
      pointOnAxis = CloneArray(other.pointOnAxis);
      angle = other.angle;
   }

   #endregion

   #region Public properties

   /// <summary>
   /// Gets a value indicating whether the data about axis of rotation is available.
   /// </summary>
   /// <value><c>true</c> if the axis of rotation is available; otherwise, <c>false</c>.</value>
   public bool HasAxisOfRotation => axisOfRotation != null;


   /// <summary>
   /// Gets a value indicating whether the data about a point on the axis of rotation is available.
   /// </summary>
   /// <value><c>true</c> if the a point on the axis of rotation is available; otherwise, <c>false</c>.</value>
   public bool HasPointOnAxis => pointOnAxis != null;

   /// <summary>
   /// Gets a value indicating whether the data about the angle is available.
   /// </summary>
   /// <value><c>true</c> if the angle is available; otherwise, <c>false</c>.</value>
   public bool HasAngle => !double.IsNaN(angle) && !double.IsInfinity(angle);


   /// <summary>
   /// Gets or sets the axis of rotation.
   /// </summary>
   /// <value>The axis of rotation.</value>
   public Tuple<double, double, double>? AxisOfRotation
   {
      get
      {
         if (axisOfRotation == null)
         {
            return null;
         }
         // Assumes the array has exactly three entries, which the setter and the loader both
         // ensure.
         return Tuple.Create(axisOfRotation[0], axisOfRotation[1], axisOfRotation[2]);
      }
      set
      {
         if (value != null)
         {
            // A fresh array is built from the tuple, so later changes to this instance cannot
            // alter the caller's tuple.
            axisOfRotation = [value.Item1, value.Item2, value.Item3];
         }
         else
         {
            axisOfRotation = null;
         }
      }
   }


   /// <summary>
   /// Gets or sets a point on the axis of rotation.
   /// </summary>
   /// <value>The point on axis.</value>
   public Tuple<double, double, double>? PointOnAxis
   {
      get
      {
         if (pointOnAxis == null)
         {
            return null;
         }
         return Tuple.Create(pointOnAxis[0], pointOnAxis[1], pointOnAxis[2]);
      }
      set
      {
         if (value != null)
         {
            pointOnAxis = [value.Item1, value.Item2, value.Item3];
         }
         else
         {
            pointOnAxis = null;
         }
      }
   }


   /// <summary>
   /// Gets or sets the angle.
   /// </summary>
   /// <value>The angle.</value>
   public double Angle
   {
      get => angle;
      set => angle = value;
   }

   #endregion

   #region Public methods

   #region Cloning

   /// <summary>
   /// Creates a new <see cref="StackRotationMetadata"/> that is a copy of the current instance.
   /// </summary>
   /// <returns></returns>
   public StackRotationMetadata Clone()
   {
      return new StackRotationMetadata(this);
   }


   /// <summary>
   /// Creates a new <see cref="MetadataStore"/> that is a copy of the current instance.
   /// </summary>
   /// <returns></returns>
   public override MetadataStore CloneCore()
   {
      return Clone();
   }

   #endregion

   #endregion

   #region Protected methods

   /// <summary>
   /// Loads this instance from the specified <see cref="IXStorage"/>.
   /// </summary>
   /// <param name="st1">The <see cref="IXStorage"/></param>
   /// <returns></returns>
   protected override bool LoadSingleElement(IXStorage st1)
   {
      // Elements the base store recognises take priority; only unknown names fall through to this
      // switch.
      if (base.LoadSingleElement(st1))
      {
         return true;
      }
      var succeeded = true;
      switch (st1.Name)
      {
         case "PointOnAxis":
         {
            var array = st1.Value.Trim().GetDoubleArrayFromInvariantString();
            // Fewer than three values leaves the previous value in place; extra values are dropped
            // by the resize, so "1 2 3 4" becomes [1, 2, 3].
            if (array != null && array.Length >= 3)
            {
               Array.Resize(ref array, 3);
               pointOnAxis = array;
            }
            break;
         }
         case "AxisOfRotation":
         {
            var array = st1.Value.Trim().GetDoubleArrayFromInvariantString();
            if (array != null && array.Length >= 3)
            {
               Array.Resize(ref array, 3);
               axisOfRotation = array;
            }
            break;
         }
         case "Angle":
         {
            // A missing or unparsable value yields NaN, which HasAngle reports as absent.
            angle = st1.GetValue(double.NaN);
            break;
         }
         default:
         {
            // Returning false tells the caller this element was not consumed here.
            succeeded = false;
            break;
         }
      }
      return succeeded;
   }


   /// <summary>
   /// Core method of saving this object to the specified xml storage object.
   /// </summary>
   /// <param name="st">The <see cref="IXStorage"/>.</param>
   protected override void SaveToXmlCore(IXStorage st)
   {
      base.SaveToXmlCore(st);
      // Absent values are removed from the storage rather than written empty, so reusing a storage
      // leaves no stale element behind.
      if (axisOfRotation != null)
      {
         st.SetConvertedElementValue("AxisOfRotation", axisOfRotation);
      }
      else
      {
         st.RemoveElement("AxisOfRotation");
      }
      if (pointOnAxis != null)
      {
         st.SetConvertedElementValue("PointOnAxis", pointOnAxis);
      }
      else
      {
         st.RemoveElement("PointOnAxis");
      }
      if (HasAngle)
      {
         st.SetElementValue("Angle", angle);
      }
      else
      {
         st.RemoveElement("Angle");
      }
   }


   /// <summary>
   /// Clears all items.
   /// </summary>
   protected override void ClearCore()
   {
      base.ClearCore();
      // Resetting to NaN restores the same "no data" state a new instance starts with.
      angle = double.NaN;
      pointOnAxis = null;
      axisOfRotation = null;
   }

   #endregion

   #region Internal methods

   /// <summary>
   /// Shallow copy, which is enough for an array of doubles; null passes through as null.
   /// </summary>
   internal static double[]? CloneArray(double[]? otherArray)
   {
      return (double[]?)otherArray?.Clone();
   }

   #endregion
}
