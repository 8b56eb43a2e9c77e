/*
 * Maintains an interactive 3D selection box drawn over the rendered volume. The box is made of a
 * wireframe cube, a three-axis cross at its centre and six drag handles, one per face. Callers set
 * the outer limit with SetMaxBounds and the box with SetBounds, both in stack coordinates that are
 * shifted into box-local X and Y. The BoxBoundsFloat setter then moves the scene geometry and
 * resizes the handles. Mouse input takes two routes: the host calls UpdateHoverState,
 * SelectBoxFace, MoveBoxFace and FinishMoveBox to slide the whole box, while handle drags arrive
 * through handle events and resize one face. InitializeBox must run before hover, drag or opacity
 * calls, because they use the geometry and handles it builds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using calnera.eve;
using calnera.eve.model;
using calnera.eve.Rendering.SceneObjects;
using calnera.eve.support;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry.Objects.Geometry;
using calnera.objectstore.geometry;

using SharpDX;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace calnera.eveviewer.preview
{
   /// <summary>
   /// Bounds are held as floats so that drag steps smaller than one unit add up across mouse
   /// events; they are truncated to int only when read back through GetBounds and GetMaxBounds.
   /// </summary>
   internal class PreviewBox
   {
      private readonly EveViewerModel model;
      /// <summary>
      /// Per-axis factors that NormalizeDimension derives from voxel scaling and clipping-region
      /// size; MoveBox and MoveHandle multiply mouse deltas by them, and the handles receive them
      /// at construction.
      /// </summary>
      private Vector3 normalizedModelDimensions;
      private GeometryInstance boxWireframe;
      private GeometryInstance boxCross;
      private bool isVisible;
      private bool isEnabled;
      /// <summary>
      /// Cleared by SetBounds when the requested Z range spans one step or less; while false, both
      /// Z handles stay at opacity 0 and the cross's Z arm is scaled to zero length.
      /// </summary>
      private bool isZResizeAvailable = true;
      /// <summary>
      /// Face picked by SelectBoxFace; Face.None means no box drag is in progress, and MoveBoxFace
      /// returns at once in that case.
      /// </summary>
      private Face selectedFace;
      /// <summary>
      /// Outer limit for the box, with X and Y relative to the stack bounds origin and Z unshifted,
      /// matching the conversions in SetMaxBounds and GetMaxBounds.
      /// </summary>
      private BoundingBox boxMaxBoundsFloat;
      /// <summary>
      /// Current box in the same coordinates, with Maximum treated as inclusive, so the drawn
      /// extent on each axis is Maximum - Minimum + 1.
      /// </summary>
      private BoundingBox boxBoundsFloat;
      private bool isBoxHovered;
      /// <summary>
      /// Set by BuildBoxGeometry once the scene objects exist; geometry-touching methods return
      /// early while it is false.
      /// </summary>
      private bool isBoxInitialized;

      private PreviewBoxHandle xMinHandle;
      private PreviewBoxHandle xMaxHandle;
      private PreviewBoxHandle yMinHandle;
      private PreviewBoxHandle yMaxHandle;
      private PreviewBoxHandle zMinHandle;
      private PreviewBoxHandle zMaxHandle;

      /// <summary>
      /// Holds the six handles so enable, visibility, hover and size updates can loop over them
      /// instead of naming each field.
      /// </summary>
      private List<PreviewBoxHandle> handles;

      public PreviewBox(EveViewerModel model)
      {
         this.model = model;
      }

      /// <summary>
      /// Raised when a box or handle drag ends; BoundsChanging fires repeatedly during face drags.
      /// </summary>
      public event EventHandler BoundsChanged;
      public event EventHandler BoundsChanging;

      public bool IsVisible
      {
         get
         {
            return isVisible;
         }
         // UpdateVisuals skips its work until the box is initialized, but Refresh is requested
         // either way.
         set
         {
            isVisible = value;
            UpdateVisuals();
            Refresh();
         }
      }

      public bool IsEnabled
      {
         get
         {
            return isEnabled;
         }
         set
         {
            isEnabled = value;
            UpdateVisuals();
            Refresh();
         }
      }

      public BoundingBox BoxMaxBoundsFloat
      {
         get
         {
            return boxMaxBoundsFloat;
         }
         // Only stores the value; the current box is neither rechecked nor redrawn here, which
         // SetMaxBounds handles itself right after assigning.
         set
         {
            if (boxMaxBoundsFloat != value)
            {
               boxMaxBoundsFloat = value;
            }
         }
      }

      public BoundingBox BoxBoundsFloat
      {
         get
         {
            return boxBoundsFloat;
         }
         // No range check happens here; drag paths validate before assigning. An equal box skips
         // the update, so a change to isZResizeAvailable alone does not reshape the cross until
         // the box itself changes.
         set
         {
            if (boxBoundsFloat != value)
            {
               boxBoundsFloat = value;
               UpdateBoxFromBounds();
               AdjustHandlesToBoxSize();
            }
         }
      }

      public bool IsBoxHovered
      {
         get
         {
            return isBoxHovered;
         }
         // A thicker outline (4 instead of 2) marks the box as hovered; the guard avoids redundant
         // redraws.
         private set
         {
            if (isBoxHovered != value)
            {
               isBoxHovered = value;
               boxWireframe.LineWidth = isBoxHovered ? 4 : 2;
               Refresh();
            }
         }
      }

      public bool HasSelectedFace
      {
         get
         {
            return selectedFace != Face.None;
         }
      }

      // Minimum size of the box in each dimension
      private static readonly Vector3 boxMinSize = new Vector3(32, 32, 1);

      /// <summary>
      /// Geometry is built only on the first call after construction or Cleanup; every call resets
      /// handle and cross opacity to 0, so they stay hidden until hovering raises them again.
      /// </summary>
      public void InitializeBox()
      {
         if (!isBoxInitialized)
         {
            // The normalized dimensions must exist before BuildBoxGeometry, because each handle
            // receives them in its constructor.
            var scaling = model.InternalModel.RenderSettings.GetVoxelScaling();
            normalizedModelDimensions = calnera.eve.support.Utilities.NormalizeDimension(scaling, model.ClippingRegion.ToVector());
            BuildBoxGeometry();
            // Moves the freshly built geometry from its default placement to the current box.
            UpdateBoxFromBounds();
         }

         UpdateHandleOpacity(0);
         UpdateCrossOpacity(0);
         Refresh();
      }

      /// <summary>
      /// Removes the wireframe and cross from the scene and lets each handle clean itself up;
      /// clearing isBoxInitialized makes the next InitializeBox rebuild everything.
      /// </summary>
      public void Cleanup()
      {
         if (!isBoxInitialized)
         {
            return;
         }

         isBoxInitialized = false;
         model.InternalModel.SceneGeometry.Remove(boxWireframe);
         model.InternalModel.SceneGeometry.Remove(boxCross);
         foreach (PreviewBoxHandle handle in handles)
         {
            handle.Cleanup();
         }

         normalizedModelDimensions = Vector3.Zero;
      }


      /// <summary>
      /// Does nothing while disabled. Handle and cross opacity are only touched when the box's
      /// hover state flips, not on every mouse move.
      /// </summary>
      public void UpdateHoverState(Point location)
      {
         if (!isEnabled)
         {
            return;
         }
         bool needRedraw = false;


         bool isAnyFaceHovered = GetFaceUnderCursor(location) != null;
         bool hasHoveredHandle = HasHoveredHandle;
         // A hovered handle takes priority: the box counts as hovered only when some face is hit
         // and no handle is under the cursor.
         bool newHoverState = isAnyFaceHovered && !hasHoveredHandle;

         if (newHoverState != IsBoxHovered)
         {
            this.IsBoxHovered = newHoverState;
            needRedraw = true;
         }

         if (needRedraw)
         {
            // Handles and cross become fully opaque while either the box or a handle is hovered,
            // and fully transparent otherwise.
            float opacity = (IsBoxHovered || hasHoveredHandle) ? 1 : 0;
            this.UpdateHandleOpacity(opacity);
            this.UpdateCrossOpacity(opacity);

            this.Refresh();
         }
      }

      /// <summary>
      /// Can be called whether or not a drag happened: opacity returns to 1 and a redraw is
      /// requested every time, but BoundsChanged fires only if a face had been selected.
      /// </summary>
      public void FinishMoveBox()
      {
         bool needRedraw = selectedFace != Face.None;
         selectedFace = Face.None;
         UpdateOpacityAll(false);
         Refresh();
         if (needRedraw)
         {
            BoundsChanged?.Invoke(this, EventArgs.Empty);
         }
      }

      /// <summary>
      /// Starts a box drag by recording the nearest face under the cursor and dimming all parts to
      /// 0.6; a miss keeps the previous selection.
      /// </summary>
      public void SelectBoxFace(Point location)
      {
         if (!isEnabled)
         {
            return;
         }

         FaceIntersectionResult faceResult = GetFaceUnderCursor(location);
         if (faceResult == null)
         {
            return;
         }

         selectedFace = faceResult.Face;
         UpdateOpacityAll(true);
      }

      public void MoveBoxFace(float deltaX, float deltaY)
      {
         // The mask zeroes the axis normal to the selected face, so dragging a face slides the box
         // within that face's plane; for example, an XY face gives mask (1, 1, 0) and Z never
         // changes.
         Vector3 mask = Vector3.One;
         switch (selectedFace)
         {
            case Face.None:
               return;
            case Face.XYLower:
            case Face.XYUpper:
               mask = new Vector3(1, 1, 0);
               break;
            case Face.XZLower:
            case Face.XZUpper:
               mask = new Vector3(1, 0, 1);
               break;
            case Face.YZLower:
            case Face.YZUpper:
               mask = new Vector3(0, 1, 1);
               break;
         }

         // The inverse transpose of the model transform carries the camera's right and up
         // directions into model space, where the box bounds live.
         var modelTransform = Matrix.Transpose(Matrix.Invert(model.RenderCamera.ModelTransform));

         Vector3 camHorizontal = modelTransform.TransformVector(model.RenderCamera.Right);
         camHorizontal *= mask;

         Vector3 camVertical = modelTransform.TransformVector(model.RenderCamera.Up) * mask;

         // Keeping only the dominant component makes each mouse direction drive a single box axis;
         // for example, a masked right vector of (0.9, 0.3, 0) becomes (0.9, 0, 0), so horizontal
         // drags move along X only.
         var distanceHorizontal = ReduceToMostSginificant(camHorizontal) * deltaX;
         var distanceVertical = ReduceToMostSginificant(camVertical) * deltaY;

         // We want one pixel horizontal mouse movement to reflect the same amount of camera movement than one pixel vertical mouse movement
         MoveBox(distanceHorizontal * -1);
         // Each MoveBox call is validated on its own, so one direction can be applied while the
         // other is rejected at a limit.
         MoveBox(distanceVertical);

         // Raised on every call with a selected face, even if both moves were rejected.
         BoundsChanging?.Invoke(this, EventArgs.Empty);
      }


      /// <summary>
      /// Shifts X and Y back by the stack origin; the (int) cast truncates toward zero first, so
      /// 60.7 with stackBounds.X = 40 yields X1 = 100.
      /// </summary>
      public GeometryBounds GetMaxBounds()
      {
         var stackBounds = model.getStackBounds();
         GeometryBounds bounds = new GeometryBounds()
         {
            X1 = (int)boxMaxBoundsFloat.Minimum.X + stackBounds.X,
            X2 = (int)boxMaxBoundsFloat.Maximum.X + stackBounds.X,

            Y1 = (int)boxMaxBoundsFloat.Minimum.Y + stackBounds.Y,
            Y2 = (int)boxMaxBoundsFloat.Maximum.Y + stackBounds.Y,

            Z1 = (int)boxMaxBoundsFloat.Minimum.Z,
            Z2 = (int)boxMaxBoundsFloat.Maximum.Z
         };

         return bounds;
      }

      /// <summary>
      /// Converts stack coordinates into box-local ones; for example, X1 = 100 with stackBounds.X =
      /// 40 stores Minimum.X = 60. Z is copied unchanged.
      /// </summary>
      public void SetMaxBounds(GeometryBounds bounds)
      {
         Rectangle stackBounds = model.getStackBounds();
         Vector3 minimum = new Vector3()
         {
            X = bounds.X1 - stackBounds.X,
            Y = bounds.Y1 - stackBounds.Y,
            Z = bounds.Z1
         };
         BoxMaxBoundsFloat = new BoundingBox(minimum, new Vector3()
         {
            X = bounds.X2 - stackBounds.X,
            Y = bounds.Y2 - stackBounds.Y,
            Z = bounds.Z2
         });

         // The new limit may leave the current box invalid. Each axis whose extent is below
         // boxMinSize is widened to the full max range, and the result goes straight into
         // BoxBoundsFloat without another check.
         if(!AreBoundsValid(BoxBoundsFloat))
         {
            // If utilizing fixed size the current bounds could overflow the max bounds on the xy plane.
            var boundsBox = BoxBoundsFloat;
            if(boundsBox.Maximum.X - boundsBox.Minimum.X + 1f < boxMinSize.X)
            {
               boundsBox.Minimum.X = BoxMaxBoundsFloat.Minimum.X;
               boundsBox.Maximum.X = BoxMaxBoundsFloat.Maximum.X;
            }
            if(boundsBox.Maximum.Y - boundsBox.Minimum.Y + 1f < boxMinSize.Y)
            {
               boundsBox.Minimum.Y = BoxMaxBoundsFloat.Minimum.Y;
               boundsBox.Maximum.Y = BoxMaxBoundsFloat.Maximum.Y;
            }
            if(boundsBox.Maximum.Z - boundsBox.Minimum.Z + 1f < boxMinSize.Z)
            {
               boundsBox.Minimum.Z = BoxMaxBoundsFloat.Minimum.Z;
               boundsBox.Maximum.Z = BoxMaxBoundsFloat.Maximum.Z;
            }

            BoxBoundsFloat = boundsBox;
         }
      }

      /// <summary>
      /// Same conversion and truncation as GetMaxBounds, applied to the current box.
      /// </summary>
      public GeometryBounds GetBounds()
      {
         var stackBounds = model.getStackBounds();
         GeometryBounds bounds = new GeometryBounds()
         {
            X1 = (int)boxBoundsFloat.Minimum.X + stackBounds.X,
            X2 = (int)boxBoundsFloat.Maximum.X + stackBounds.X,

            Y1 = (int)boxBoundsFloat.Minimum.Y + stackBounds.Y,
            Y2 = (int)boxBoundsFloat.Maximum.Y + stackBounds.Y,

            Z1 = (int)boxBoundsFloat.Minimum.Z,
            Z2 = (int)boxBoundsFloat.Maximum.Z
         };

         return bounds;
      }

      /// <summary>
      /// Stores the box without checking it against the max bounds. isZResizeAvailable is set
      /// before assigning, so the geometry update that follows already uses the new value.
      /// </summary>
      public void SetBounds(GeometryBounds bounds)
      {
         Rectangle stackBounds = model.getStackBounds();
         // Z1 = 4 with Z2 = 5 gives a difference of 1, which disables Z resizing; Z2 = 6 keeps it
         // enabled.
         isZResizeAvailable = bounds.Z2 - bounds.Z1 > 1;
         Vector3 minimum = new Vector3()
         {
            X = bounds.X1 - stackBounds.X,
            Y = bounds.Y1 - stackBounds.Y,
            Z = bounds.Z1
         };
         BoxBoundsFloat = new BoundingBox(minimum, new Vector3()
         {
            X = bounds.X2 - stackBounds.X,
            Y = bounds.Y2 - stackBounds.Y,
            Z = bounds.Z2
         });
      }

      /// <summary>
      /// Converts the pixel location to a normalized screen position and tests all six faces of the
      /// current box. Among the hit faces, the one nearest the camera wins; null means the cursor
      /// misses the box.
      /// </summary>
      private FaceIntersectionResult GetFaceUnderCursor(Point location)
      {
         var point = calnera.eve.support.Utilities.AbsoluteToNormalizedScreenPosition(model.InternalModel.RenderSettings, location);

         var faces = new FaceIntersectionResult[6];
         faces[0] = CalculateFaceIntersection(point, Face.XYLower);
         faces[1] = CalculateFaceIntersection(point, Face.XYUpper);
         faces[2] = CalculateFaceIntersection(point, Face.XZLower);
         faces[3] = CalculateFaceIntersection(point, Face.XZUpper);
         faces[4] = CalculateFaceIntersection(point, Face.YZLower);
         faces[5] = CalculateFaceIntersection(point, Face.YZUpper);

         // Return the closest face that is hit
         return faces.Where(f => f.IsHit).OrderBy(f => f.DistanceToCam).FirstOrDefault();
      }

      /// <summary>
      /// Returns the four corners of one face, varying the first named axis before the second.
      /// XYLower lies at maximum Z and XYUpper at minimum Z, while the XZ and YZ faces follow Lower
      /// = minimum. Face.None yields an empty list.
      /// </summary>
      internal static List<Vector3> GetFaceCorners(Face face, BoundingBox box)
      {
         var minimum = box.Minimum;
         var maximum = box.Maximum;

         // Calculating the corners of the faces
         List<Vector3> corners = new List<Vector3>();
         switch (face)
         {
            case Face.XYLower:
               corners.Add(new Vector3(minimum.X, minimum.Y, maximum.Z));
               corners.Add(new Vector3(maximum.X, minimum.Y, maximum.Z));
               corners.Add(new Vector3(minimum.X, maximum.Y, maximum.Z));
               corners.Add(new Vector3(maximum.X, maximum.Y, maximum.Z));
               break;
            case Face.XYUpper:
               corners.Add(new Vector3(minimum.X, minimum.Y, minimum.Z));
               corners.Add(new Vector3(maximum.X, minimum.Y, minimum.Z));
               corners.Add(new Vector3(minimum.X, maximum.Y, minimum.Z));
               corners.Add(new Vector3(maximum.X, maximum.Y, minimum.Z));
               break;
            case Face.XZLower:
               corners.Add(new Vector3(minimum.X, minimum.Y, minimum.Z));
               corners.Add(new Vector3(maximum.X, minimum.Y, minimum.Z));
               corners.Add(new Vector3(minimum.X, minimum.Y, maximum.Z));
               corners.Add(new Vector3(maximum.X, minimum.Y, maximum.Z));
               break;
            case Face.XZUpper:
               corners.Add(new Vector3(minimum.X, maximum.Y, minimum.Z));
               corners.Add(new Vector3(maximum.X, maximum.Y, minimum.Z));
               corners.Add(new Vector3(minimum.X, maximum.Y, maximum.Z));
               corners.Add(new Vector3(maximum.X, maximum.Y, maximum.Z));
               break;
            case Face.YZLower:
               corners.Add(new Vector3(minimum.X, minimum.Y, minimum.Z));
               corners.Add(new Vector3(minimum.X, maximum.Y, minimum.Z));
               corners.Add(new Vector3(minimum.X, minimum.Y, maximum.Z));
               corners.Add(new Vector3(minimum.X, maximum.Y, maximum.Z));
               break;
            case Face.YZUpper:
               corners.Add(new Vector3(maximum.X, minimum.Y, minimum.Z));
               corners.Add(new Vector3(maximum.X, maximum.Y, minimum.Z));
               corners.Add(new Vector3(maximum.X, minimum.Y, maximum.Z));
               corners.Add(new Vector3(maximum.X, maximum.Y, maximum.Z));
               break;
         }

         return corners;
      }

      /// <summary>
      /// Tests against BoxBoundsFloat, so hit testing follows the latest stored box even between
      /// redraws.
      /// </summary>
      private FaceIntersectionResult CalculateFaceIntersection(PointF point, Face face)
      {
         var corners = PreviewBox.GetFaceCorners(face, BoxBoundsFloat);
         var intersection = calnera.eve.support.Utilities.CheckIntersection(model.InternalModel, point, corners, true);

         return new FaceIntersectionResult(face, intersection.IsHit, intersection.Depth);
      }

      private void MoveBox(Vector3 delta)
      {
         // Each screen step shrinks as zoom grows; ZoomFactorX = 1.5 gives 0.003 / 1.5 = 0.002
         // model units per normalized unit.
         var modelToScreenScaling = 0.003f / model.ZoomFactorX;

         // Retrieve the model dimension in model space units considering screen scaling
         var normalizedDimension = normalizedModelDimensions * (float) modelToScreenScaling;

         // Apply the delta
         Vector3 screenDelta = delta * normalizedDimension;

         // Minimum and maximum shift by the same delta, so the box moves without changing size.
         Vector3 bboxMinDelta = new Vector3()
         {
            X = boxBoundsFloat.Minimum.X + screenDelta.X,
            Y = boxBoundsFloat.Minimum.Y + screenDelta.Y,
            Z = boxBoundsFloat.Minimum.Z + screenDelta.Z
         };
         BoundingBox proposedNewBoxBounds = new BoundingBox(bboxMinDelta, new Vector3()
         {
            X = boxBoundsFloat.Maximum.X + screenDelta.X,
            Y = boxBoundsFloat.Maximum.Y + screenDelta.Y,
            Z = boxBoundsFloat.Maximum.Z + screenDelta.Z
         });

         // All-or-nothing: if any axis would leave the max bounds, the whole move is dropped and
         // the box stays put.
         if (AreBoundsValid(proposedNewBoxBounds))
         {
            BoxBoundsFloat = proposedNewBoxBounds;
         }
      }

      /// <summary>
      /// Extents are inclusive, so Minimum.X = 0 with Maximum.X = 31 gives 32 and just meets the 32
      /// minimum. The Z minimum of 1 only requires Maximum.Z &gt;= Minimum.Z. Every face must also
      /// lie inside boxMaxBoundsFloat.
      /// </summary>
      private bool AreBoundsValid(BoundingBox proposedNewBounds)
      {
         return proposedNewBounds.Maximum.X - proposedNewBounds.Minimum.X + 1 >= boxMinSize.X &&
               proposedNewBounds.Maximum.Y - proposedNewBounds.Minimum.Y + 1 >= boxMinSize.Y &&
               proposedNewBounds.Maximum.Z - proposedNewBounds.Minimum.Z + 1 >= boxMinSize.Z &&
               proposedNewBounds.Minimum.X >= boxMaxBoundsFloat.Minimum.X &&
               proposedNewBounds.Minimum.Y >= boxMaxBoundsFloat.Minimum.Y &&
               proposedNewBounds.Minimum.Z >= boxMaxBoundsFloat.Minimum.Z &&
               proposedNewBounds.Maximum.X <= boxMaxBoundsFloat.Maximum.X &&
               proposedNewBounds.Maximum.Y <= boxMaxBoundsFloat.Maximum.Y &&
               proposedNewBounds.Maximum.Z <= boxMaxBoundsFloat.Maximum.Z;
      }

      /// <summary>
      /// Checks only the axis the handle resizes; the other two axes are not examined, because
      /// MoveHandle leaves them unchanged.
      /// </summary>
      private bool AreBoundsValid(BoundingBox proposedNewBounds, HandleType handleType)
      {
         switch (handleType)
         {
            case HandleType.Xmin:
            case HandleType.Xmax:
               return proposedNewBounds.Maximum.X - proposedNewBounds.Minimum.X + 1 >= boxMinSize.X &&
                  proposedNewBounds.Minimum.X >= boxMaxBoundsFloat.Minimum.X &&
                  proposedNewBounds.Maximum.X <= boxMaxBoundsFloat.Maximum.X;
            case HandleType.Ymin:
            case HandleType.Ymax:
               return proposedNewBounds.Maximum.Y - proposedNewBounds.Minimum.Y + 1 >= boxMinSize.Y &&
                  proposedNewBounds.Minimum.Y >= boxMaxBoundsFloat.Minimum.Y &&
                  proposedNewBounds.Maximum.Y <= boxMaxBoundsFloat.Maximum.Y;
            case HandleType.Zmin:
            case HandleType.Zmax:
            default:
               return proposedNewBounds.Maximum.Z - proposedNewBounds.Minimum.Z + 1 >= boxMinSize.Z &&
                  proposedNewBounds.Minimum.Z >= boxMaxBoundsFloat.Minimum.Z &&
                  proposedNewBounds.Maximum.Z <= boxMaxBoundsFloat.Maximum.Z;
         }
      }

      /// <summary>
      /// Visibility and enabled state are pushed to geometry only after it has been built.
      /// </summary>
      private void UpdateVisuals()
      {
         if (!isBoxInitialized)
         {
            return;
         }

         UpdateVisibility();
         UpdateEnabledState();
      }

      /// <summary>
      /// The disabled color from Handle is applied to the wireframe and cross too, so the whole box
      /// greys out together.
      /// </summary>
      private void UpdateEnabledState()
      {
         var color = Handle.DefaultColor;
         if (!isEnabled)
         {
            color = Handle.DefaultColorDisabled;
         }

         boxWireframe.SurfaceColor = color;
         boxCross.SurfaceColor = color;
         foreach (var handle in handles)
         {
            handle.IsEnabled = isEnabled;
         }
      }

      /// <summary>
      /// The wireframe stays visible while disabled; the cross and handles need the box to be both
      /// visible and enabled.
      /// </summary>
      private void UpdateVisibility()
      {
         boxWireframe.Visible = isVisible;
         boxCross.Visible = isVisible && isEnabled;
         foreach (var handle in handles)
         {
            handle.IsVisible = isVisible && isEnabled;
         }
      }

      /// <summary>
      /// Keeps the component with the strictly largest magnitude and zeroes the others. Ties fall
      /// through to the X component; for example, (0.5, -0.5, 0) returns (0.5, 0, 0), and a zero
      /// vector returns zero.
      /// </summary>
      internal static Vector3 ReduceToMostSginificant(Vector3 vector)
      {
         Vector3 absVector = new Vector3((float)Math.Abs(vector.X), (float)Math.Abs(vector.Y), (float)Math.Abs(vector.Z));
         if (absVector.X > absVector.Y && absVector.X > absVector.Z)
         {
            // X is the most significant
            return new Vector3(vector.X, 0, 0);
         }
         else if (absVector.Y > absVector.X && absVector.Y > absVector.Z)
         {
            // Y is the most significant
            return new Vector3(0, vector.Y, 0);
         }
         else if (absVector.Z > absVector.X && absVector.Z > absVector.Y)
         {
            // Z is the most significant
            return new Vector3(0, 0, vector.Z);
         }

         return new Vector3(vector.X, 0, 0);
      }

      /// <summary>
      /// Handles are built first, because later steps position and resize them. isBoxInitialized
      /// must be set before AdjustHandlesToBoxSize, which otherwise returns early.
      /// </summary>
      private void BuildBoxGeometry()
      {
         BuildHandles();

         BuildWireframe();

         BuildCross();

         isBoxInitialized = true;
         AdjustHandlesToBoxSize();
         model.InternalModel.RaiseModelChanges(EveModelChanges.RequestRenderContext);
      }

      /// <summary>
      /// Converts the inclusive bounds into a centre and size for the unit-sized geometry. For
      /// Minimum.X = 10 and Maximum.X = 41, Size.X is 31, the drawn width is 32 and the centre is
      /// 10 + 16 = 26.
      /// </summary>
      private void UpdateBoxFromBounds()
      {
         if (!isBoxInitialized)
         {
            return;
         }

         var modelBox = boxBoundsFloat;
         Vector3 center = new Vector3(modelBox.Minimum.X + 0.5f * (modelBox.Size.X + 1),
            modelBox.Minimum.Y + 0.5f * (modelBox.Size.Y + 1),
            modelBox.Minimum.Z + 0.5f * (modelBox.Size.Z + 1));
         Vector3 size = new Vector3(modelBox.Size.X + 1, modelBox.Size.Y + 1, modelBox.Size.Z + 1);

         var stackBounds = model.getStackBounds();
         var clipRegion = model.ClippingRegion;
         // The geometry is placed relative to the clipping region, so the clip region's offset
         // from the stack origin is subtracted in X and Y, and its Z start in Z.
         center -= new Vector3(clipRegion.X - stackBounds.X, clipRegion.Y - stackBounds.Y, clipRegion.Z);

         boxWireframe.Scaling = size;
         boxWireframe.Position = center;
         // With Z resizing unavailable, the cross keeps its X and Y arms but its Z arm collapses
         // to zero length.
         Vector3 crossScalingModifier = new Vector3(1, 1, isZResizeAvailable ? 1 : 0);
         boxCross.Scaling = size * crossScalingModifier;
         boxCross.Position = center;

         // Runs after the wireframe update, because handle placement reads the wireframe's new
         // position and scaling.
         UpdateHandlesFromBox();

         Refresh();
      }

      /// <summary>
      /// The placement at the centre of the clipping region at quarter size is only an initial
      /// value; UpdateBoxFromBounds replaces it once the box is initialized.
      /// </summary>
      private void AddCrossGeometry(GeometryInstance cross)
      {
         Vector3 dim = new Vector3(model.ClippingRegion.SizeX, model.ClippingRegion.SizeY, model.ClippingRegion.SizeZ);

         cross.SurfaceColor = Handle.DefaultColor;
         cross.Position = dim / 2;
         cross.Scaling = dim * 0.25f;
         cross.SupportDrop = true;
         cross.LineWidth = 1.0f;
         cross.RenderBackdrop = false;
         var crossStyle = cross.RenderStyle;
         crossStyle.RenderMode = calnera.eve.Rendering.Geometry.GeometryRenderMode.Transparency;
         crossStyle.ShineThroughness = 0.25f;
         crossStyle.Opacity = 0.75f;
         cross.RenderStyle = crossStyle;
         cross.SupportClipping = false;

         
         model.InternalModel.SceneGeometry.Add(cross);
      }

      private void BuildCross()
      {
         // Three unit-length segments centred on the origin, one per axis, so the cross's Scaling
         // directly sets each arm's length to the box extent on that axis.
         GeometricObject unitCross = GeometryProvider.ProvideLineSet(new()
         {
            new Vector3(-0.5f, 0.0f, 0.0f),
            new Vector3(0.5f, 0.0f, 0.0f),

            new Vector3(0.0f, -0.5f, 0.0f),
            new Vector3(0.0f, 0.5f, 0.0f),

            new Vector3(0.0f, 0.0f, -0.5f),
            new Vector3(0.0f, 0.0f, 0.5f)
         });

         boxCross = new GeometryInstance(unitCross);
         AddCrossGeometry(boxCross);
      }

      /// <summary>
      /// Like the cross, the initial centred, quarter-size placement is replaced by
      /// UpdateBoxFromBounds; the wireframe uses a 2-pixel line that hover raises to 4.
      /// </summary>
      private void BuildWireframe()
      {
         Vector3 dim = new Vector3(model.ClippingRegion.SizeX, model.ClippingRegion.SizeY, model.ClippingRegion.SizeZ);
         GeometricObject unitBox = ObjectGeometryBuilder.ProvideUnitBox();

         boxWireframe = new GeometryInstance(unitBox);

         boxWireframe.SurfaceColor = Handle.DefaultColor;
         boxWireframe.Position = dim / 2;
         boxWireframe.Scaling = dim * 0.25f;
         boxWireframe.SupportDrop = true;
         boxWireframe.LineWidth = 2.0f;
         boxWireframe.RenderBackdrop = false;
         var wireframeStyle = boxWireframe.RenderStyle;
         wireframeStyle.ShineThroughness = 0.55f;
         boxWireframe.RenderStyle = wireframeStyle;
         boxWireframe.SupportClipping = false;

         model.InternalModel.SceneGeometry.Add(boxWireframe);
      }

      /// <summary>
      /// Switches the wireframe to transparency render mode on every call, since the opacity only
      /// takes effect in that mode.
      /// </summary>
      private void UpdateBoxOpacity(float opacity)
      {
         var style = boxWireframe.RenderStyle;
         style.RenderMode = calnera.eve.Rendering.Geometry.GeometryRenderMode.Transparency;
         style.Opacity = opacity;
         boxWireframe.RenderStyle = style;
      }
      /// <summary>
      /// Parts dim to 0.6 while a face or handle drag is under way and return to 1 afterwards.
      /// </summary>
      private void UpdateOpacityAll(bool interacting)
      {
         float opacity = interacting ? 0.6f : 1f;
         UpdateCrossOpacity(opacity);
         UpdateBoxOpacity(opacity);
         UpdateHandleOpacity(opacity);
      }

      private void UpdateCrossOpacity(float opacity)
      {
         var style = boxCross.RenderStyle;
         style.RenderMode = calnera.eve.Rendering.Geometry.GeometryRenderMode.Transparency;
         style.Opacity = opacity;
         boxCross.RenderStyle = style;
      }

      /// <summary>
      /// Marks the scene properties dirty before raising Refresh, so the next render picks up the
      /// changed position, scaling and style values.
      /// </summary>
      private void Refresh()
      {
         this.model.InternalModel.SceneGeometry.SetPropsDirty();
         this.model.InternalModel.RaiseModelChanges(EveModelChanges.Refresh);
      }

      public event EventHandler HandleHoverStarted;
      public event EventHandler HandleHoverEnded;


      public event EventHandler HandleInteractionStarted;
      public event EventHandler HandleInteractionEnded;

      /// <summary>
      /// Both properties scan the handle list and require BuildHandles to have run.
      /// </summary>
      public bool HasHoveredHandle
      {
         get
         {
            return handles.Any(handle => handle.IsHovered);
         }
      }

      public bool HasInteractingHandle
      {
         get
         {
            return handles.Any(handle => handle.IsInteracting);
         }
      }

      /// <summary>
      /// Resizes one face of the box by the mouse delta. Only one of the six deltas is ever
      /// non-zero, chosen by the handle type, so a drag changes exactly one bound.
      /// </summary>
      private void MoveHandle(float deltaX, float deltaY, HandleType handleType)
      {
         var modelTransform = Matrix.Transpose(Matrix.Invert(model.RenderCamera.ModelTransform));
         Vector3 camHorizontal = modelTransform.TransformVector(model.RenderCamera.Right);
         Vector3 camVertical = modelTransform.TransformVector(model.RenderCamera.Up);

         // Z is scaled by 1 / ZScaling so one pixel of drag covers a comparable screen distance on
         // every axis.
         var modelToScreenScaling = 0.003f / model.ZoomFactorX;

         // Retrieve the model dimension in model space units considering screen scaling
         Vector3 modelToGuiScaling = new Vector3(
             1.0f,
             1.0f,
             1 / model.InternalModel.RenderSettings.ZScaling
         );
         Vector3 normalizedDimension = normalizedModelDimensions * modelToGuiScaling * (float)modelToScreenScaling;

         float delta_bboxMinX = 0;
         float delta_bboxMaxX = 0;
         float delta_bboxMinY = 0;
         float delta_bboxMaxY = 0;
         float delta_bboxMinZ = 0;
         float delta_bboxMaxZ = 0;
         switch (handleType)
         {
            case HandleType.Xmin:
               // Whichever of the camera's right or up vectors lines up more with the handle's
               // axis decides whether horizontal or vertical mouse motion drives it; the sign of
               // that component makes the face follow the cursor's direction on screen.
               if (Math.Abs(camHorizontal.X) > Math.Abs(camVertical.X))
               {
                  delta_bboxMinX = -deltaX * Math.Sign(camHorizontal.X);
               }
               else
               {
                  delta_bboxMinX = deltaY * Math.Sign(camVertical.X);
               }
               break;
            case HandleType.Xmax:
               if (Math.Abs(camHorizontal.X) > Math.Abs(camVertical.X))
               {
                  delta_bboxMaxX = -deltaX * Math.Sign(camHorizontal.X);
               }
               else
               {
                  delta_bboxMaxX = deltaY * Math.Sign(camVertical.X);
               }
               break;
            case HandleType.Ymin:
               if (Math.Abs(camHorizontal.Y) > Math.Abs(camVertical.Y))
               {
                  delta_bboxMinY = -deltaX * Math.Sign(camHorizontal.Y);
               }
               else
               {
                  delta_bboxMinY = deltaY * Math.Sign(camVertical.Y);
               }
               break;
            case HandleType.Ymax:
               if (Math.Abs(camHorizontal.Y) > Math.Abs(camVertical.Y))
               {
                  delta_bboxMaxY = -deltaX * Math.Sign(camHorizontal.Y);
               }
               else
               {
                  delta_bboxMaxY = deltaY * Math.Sign(camVertical.Y);
               }
               break;
            case HandleType.Zmin:
               if (Math.Abs(camHorizontal.Z) > Math.Abs(camVertical.Z))
               {
                  delta_bboxMinZ = -deltaX * Math.Sign(camHorizontal.Z);
               }
               else
               {
                  delta_bboxMinZ = deltaY * Math.Sign(camVertical.Z);
               }
               break;
            case HandleType.Zmax:
               if (Math.Abs(camHorizontal.Z) > Math.Abs(camVertical.Z))
               {
                  delta_bboxMaxZ = -deltaX * Math.Sign(camHorizontal.Z);
               }
               else
               {
                  delta_bboxMaxZ = deltaY * Math.Sign(camVertical.Z);
               }
               break;
         }

         Vector3 bboxMinDelta = new Vector3()
         {
            X = boxBoundsFloat.Minimum.X + delta_bboxMinX * normalizedDimension.X,
            Y = boxBoundsFloat.Minimum.Y + delta_bboxMinY * normalizedDimension.Y,
            Z = boxBoundsFloat.Minimum.Z + delta_bboxMinZ * normalizedDimension.Z
         };
         BoundingBox proposedNewBoxBounds = new BoundingBox(bboxMinDelta, new Vector3()
         {
            X = boxBoundsFloat.Maximum.X + delta_bboxMaxX * normalizedDimension.X,
            Y = boxBoundsFloat.Maximum.Y + delta_bboxMaxY * normalizedDimension.Y,
            Z = boxBoundsFloat.Maximum.Z + delta_bboxMaxZ * normalizedDimension.Z
         });

         // A rejected step is dropped entirely, so the face stops at the minimum size or the max
         // bound instead of being clamped there.
         if (AreBoundsValid(proposedNewBoxBounds, handleType))
         {
            BoxBoundsFloat = proposedNewBoxBounds;
         }
      }

      /// <summary>
      /// Each handle's hover and interaction events are routed back into this class, which
      /// re-raises them and performs the resizing.
      /// </summary>
      private void BuildHandles()
      {
         xMinHandle = new PreviewBoxHandle(HandleType.Xmin, this.model, normalizedModelDimensions);
         xMaxHandle = new PreviewBoxHandle(HandleType.Xmax, this.model, normalizedModelDimensions);
         yMinHandle = new PreviewBoxHandle(HandleType.Ymin, this.model, normalizedModelDimensions);
         yMaxHandle = new PreviewBoxHandle(HandleType.Ymax, this.model, normalizedModelDimensions);
         zMinHandle = new PreviewBoxHandle(HandleType.Zmin, this.model, normalizedModelDimensions);
         zMaxHandle = new PreviewBoxHandle(HandleType.Zmax, this.model, normalizedModelDimensions);

         handles = [xMinHandle, xMaxHandle, yMinHandle, yMaxHandle, zMinHandle, zMaxHandle];

         foreach (var handle in handles)
         {
            handle.HoverStarted += OnHandleHoverStarted;
            handle.InteractionStarted += OnHandleMoveStarted;
            handle.Interacting += OnMoveHandle;
            handle.InteractionEnded += OnHandleMoveEnded;
            handle.HoverEnded += OnHandleHoverEnded;
         }
      }

      private void OnHandleHoverStarted(object sender, HandleInteractionEventArgs args)
      {
         HandleHoverStarted?.Invoke(this, args);
      }

      private void OnHandleMoveStarted(object sender, HandleInteractionEventArgs args)
      {
         HandleInteractionStarted?.Invoke(this, args);
         UpdateOpacityAll(true);
      }

      /// <summary>
      /// Deltas are halved and negated before use. A mouse step of deltaX = 10 becomes -5; for Xmin
      /// with camera right along +X, delta_bboxMinX = -(-5) * 1 = 5, so Minimum.X grows by 5 *
      /// normalizedDimension.X.
      /// </summary>
      private void OnMoveHandle(object sender, HandleInteractionEventArgs args)
      {
         (float deltaX, float deltaY) = args.MouseDelta;
         deltaX = -0.5f * deltaX;
         deltaY = -0.5f * deltaY;

         var handle = ((PreviewBoxHandle)args.Handle);

         MoveHandle(deltaX, deltaY, handle.HandleType);
      }

      /// <summary>
      /// Opacity is restored before the events fire, so listeners see the finished state; a handle
      /// drag always raises BoundsChanged, even if no step was accepted.
      /// </summary>
      private void OnHandleMoveEnded(object sender, HandleInteractionEventArgs args)
      {
         UpdateOpacityAll(false);
         HandleInteractionEnded?.Invoke(this, args);
         BoundsChanged?.Invoke(this, EventArgs.Empty);
      }

      private void OnHandleHoverEnded(object sender, HandleInteractionEventArgs args)
      {
         HandleHoverEnded?.Invoke(this, args);
      }

      /// <summary>
      /// Each handle sits just outside its face: half the box extent from the centre plus half the
      /// handle's own extent along the same axis, so the handle touches the face without
      /// overlapping it.
      /// </summary>
      private void UpdateHandlesFromBox()
      {
         // Surrounding box
         xMinHandle.Position = boxWireframe.Position
            - new Vector3(boxWireframe.Scaling.X * 0.5f, 0, 0)
            - new Vector3(xMinHandle.Scaling.X * 0.5f, 0, 0);
         xMaxHandle.Position = boxWireframe.Position
            + new Vector3(boxWireframe.Scaling.X * 0.5f, 0, 0)
            + new Vector3(xMaxHandle.Scaling.X * 0.5f, 0, 0);
         yMinHandle.Position = boxWireframe.Position
            - new Vector3(0, boxWireframe.Scaling.Y * 0.5f, 0)
            - new Vector3(0, yMinHandle.Scaling.Y * 0.5f, 0);
         yMaxHandle.Position = boxWireframe.Position
            + new Vector3(0, boxWireframe.Scaling.Y * 0.5f, 0)
            + new Vector3(0, yMaxHandle.Scaling.Y * 0.5f, 0);
         zMinHandle.Position = boxWireframe.Position
            - new Vector3(0, 0, boxWireframe.Scaling.Z * 0.5f)
            - new Vector3(0, 0, zMinHandle.Scaling.Z * 0.5f);
         zMaxHandle.Position = boxWireframe.Position
            + new Vector3(0, 0, boxWireframe.Scaling.Z * 0.5f)
            + new Vector3(0, 0, zMaxHandle.Scaling.Z * 0.5f);
      }

      /// <summary>
      /// Handles get the inclusive box extent (Size + 1 per axis), matching the size used for the
      /// wireframe.
      /// </summary>
      private void AdjustHandlesToBoxSize()
      {
         if (!isBoxInitialized)
         {
            return;
         }

         Vector3 boxSize = BoxBoundsFloat.Size + Vector3.One;
         foreach (var handle in handles)
         {
            handle.BoxSize = boxSize;
         }
      }

      /// <summary>
      /// Z handles stay fully transparent while Z resizing is unavailable, whatever opacity the
      /// other handles get.
      /// </summary>
      private void UpdateHandleOpacity(float opacity)
      {
         xMinHandle.Opacity = opacity;
         xMaxHandle.Opacity = opacity;
         yMinHandle.Opacity = opacity;
         yMaxHandle.Opacity = opacity;
         zMinHandle.Opacity = isZResizeAvailable ? opacity : 0;
         zMaxHandle.Opacity = isZResizeAvailable ? opacity : 0;
      }
   }
}
