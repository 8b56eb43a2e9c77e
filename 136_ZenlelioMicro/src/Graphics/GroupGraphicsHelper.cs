/*
 * Computes the geometry and centre of GraphicElements after their own rotation and any parent
 * transforms are applied. Geometry.Combine with Geometry.Empty in Union mode turns the element
 * geometry into a PathGeometry in transformed coordinates. When that result has empty bounds, the
 * element's Bounds rectangle is transformed instead. A centre is the midpoint of the transformed
 * bounds, or the element's CenterX and CenterY. The leaf helpers apply or undo an element's own
 * rotation in place.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
  public static class GroupGraphicsHelper
  {
    /// <summary>
    /// Does nothing if any argument is null, and adds no entry when the element has no geometry. An
    /// existing entry for the element is overwritten.
    /// </summary>
    public static void GetTransformedElementGeometry(GraphicElement element, TransformGroup parentTransformGroup, Dictionary<GraphicElement, Geometry> geometryDir)
    {
      if (element == null || parentTransformGroup == null || geometryDir == null)
      {
        return;
      }

      TransformGroup transformGroup = new TransformGroup();
      transformGroup.Children.Add(element.GetRotateTransform(false));
      // The parent children are added in reverse order after the element rotation, and a
      // TransformGroup applies its children in order. Example: parent [P0,P1] gives rotation, then
      // P1, then P0.
      for (int nChildTransform = parentTransformGroup.Children.Count - 1; nChildTransform >= 0; --nChildTransform)
      {
        transformGroup.Children.Add(parentTransformGroup.Children[nChildTransform]);
      }

      Geometry geometry = element.GetGeometry();

      if (geometry != null)
      {
        // Combining with Geometry.Empty yields the element geometry with the transform already
        // applied.
        PathGeometry transformedGeometry = Geometry.Combine(Geometry.Empty, geometry, GeometryCombineMode.Union, transformGroup);
        if (transformedGeometry.Bounds.IsEmpty)
        {
          // This is required for Graphics like here-an-arrow-icons and text. Since their Geometry would be null, we'd be using the bounds of the element to calculate center based
          // on the Geomtetry of the elements.
          RectangleGeometry rectGeometry = new RectangleGeometry(element.Bounds);
          transformedGeometry = Geometry.Combine(Geometry.Empty, rectGeometry, GeometryCombineMode.Union, transformGroup);
        }
        geometryDir[element] = transformedGeometry;
      }
    }

    public static Geometry GetTransformedGeometry(GraphicElement element, Transform transform)
    {
      if (element == null)
      {
        return null;
      }

      Geometry geometry = element.GetGeometry();
      if (geometry != null)
      {
        // Follows the same fallback to Bounds as above, with a single transform.
        PathGeometry transformedGeometry = Geometry.Combine(Geometry.Empty, geometry, GeometryCombineMode.Union, transform);
        if (transformedGeometry.Bounds.IsEmpty)
        {
          // This is required for Graphics like here-an-arrow-icons and text. Since their Geometry would be null, we'd be using the bounds of the element to calculate center based
          // on the Geomtetry of the elements.
          RectangleGeometry rectGeometry = new RectangleGeometry(element.Bounds);
          transformedGeometry = Geometry.Combine(Geometry.Empty, rectGeometry, GeometryCombineMode.Union, transform);
        }
        return transformedGeometry;
      }
      return null;
    }

    /// <summary>
    /// Only the element's own rotation is applied.
    /// </summary>
    public static Geometry GetTransformedGeometry(GraphicElement element)
    {
      if (element == null)
      {
        return null;
      }

      return GetTransformedGeometry(element, element.GetRotateTransform(false));
    }

    public static void GetTransformedCenters(GraphicElement element, Dictionary<GraphicElement, System.Windows.Point> centerDir)
    {
      if (element == null || centerDir == null)
      {
        return;
      }

      Dictionary<GraphicElement, Geometry> geometryDir = new Dictionary<GraphicElement, Geometry>();

      // With an empty parent group, only the element rotation is applied.
      TransformGroup transformGroup = new TransformGroup();
      GetTransformedElementGeometry(element, transformGroup, geometryDir);

      GetTransformedCenters(geometryDir, centerDir);
    }

    /// <summary>
    /// Example: bounds with Left 10, Top 20, Width 40 and Height 60 give a centre of (30,50). Null
    /// geometries are skipped, and empty bounds use CenterX and CenterY.
    /// </summary>
    public static void GetTransformedCenters(Dictionary<GraphicElement, Geometry> geometryDir, Dictionary<GraphicElement, System.Windows.Point> centerDir)
    {
      if (geometryDir == null || centerDir == null)
      {
        return;
      }

      foreach (var element in geometryDir.Keys)
      {
        Geometry geometry = geometryDir[element];
        if (geometry == null)
        {
          continue;
        }
        Rect geometryBounds = geometry.Bounds;
        if (geometryBounds.IsEmpty)
        {
          centerDir[element] = new Point(element.CenterX, element.CenterY);
        } else
        {
          centerDir[element] = new Point(geometryBounds.Left + geometryBounds.Width / 2, geometryBounds.Top + geometryBounds.Height / 2);
        }
      }
    }

    public static void TransformLeafElements(GraphicElement element)
    {
      TransformGroup transformGroup = new TransformGroup();
      if (element == null || transformGroup == null)
      {
        return;
      }

      // Bakes the element's rotation into its own coordinates through Transform.
      element.Transform(element.GetRotateTransform(false));
    }

    public static void InverseTransformLeafElements(GraphicElement element)
    {
      TransformGroup transformGroup = new TransformGroup();
      if (element == null || transformGroup == null)
      {
        return;
      }

      // Transform.Inverse is typed as GeneralTransform, hence the cast. Calling this with the same
      // rotation undoes TransformLeafElements.
      element.Transform(element.GetRotateTransform(false).Inverse as Transform);
    }
  }
}
