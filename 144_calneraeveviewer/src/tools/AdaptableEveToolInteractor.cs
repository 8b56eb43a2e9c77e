/*
 * Bridges a volume viewer's rendering model and a browser-side tool: it forwards mouse and key
 * input as events, turns screen points into data positions or object ids, and manages feedback
 * markers drawn as scene geometry. Each marker is stored by id, subscribed for position, size and
 * visibility changes, and mapped from stack coordinates into the volume's local space by
 * subtracting the first volume source's origin. Every marker change marks scene geometry dirty and
 * then refreshes rendering through a tracked update region. Scissoring is switched on while
 * markers exist and off when the last one is removed. Mouse movement with markers present starts
 * an interactive operation that a 500 ms timer ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.interop;
using calnera.eve;
using calnera.eve.model;
using calnera.eve.support;
using calnera.eveviewer.geometry.Objects;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.meshing;
using RenderMode = calnera.eve.RenderMode;
using Vector3 = SharpDX.Vector3;

namespace calnera.eveviewer.tools
{
	/// <summary>
	/// tool that combines EVE tools and the communication with the BrowserControl
	/// </summary>
	internal class AdaptableEveToolInteractor : Interactor, IToolAdapter3d
	{
		private EveViewerModel m_eveViewModel;
		/// <summary>
		/// Screen region, as fractions of the image, covered by visible markers at the last
		/// refresh; Refresh re-renders it before computing the next one.
		/// </summary>
		private RectangleF m_currentUpdateRegion;
		private Interactor m_defaultInteractor;
		/// <summary>
		/// Markers keyed by their Id; the key must be unique because Dictionary.Add throws on a
		/// duplicate.
		/// </summary>
		private Dictionary<int, FeedbackMarker> m_feedbackMarkers;
		/// <summary>
		/// True between the first mouse move that starts an interactive operation and the timer
		/// tick that clears it.
		/// </summary>
		private bool m_isInInteractiveMode;

		public const int DefaultMarkerSize = 10;

		private System.Timers.Timer m_interactiveResetTimer = new System.Timers.Timer();

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tool">BaseTool</param>
		/// <param name="viewModel">EveViewerModel</param>
		internal AdaptableEveToolInteractor(calnera.browser.Tool tool, EveViewerModel viewModel)
		{
			m_feedbackMarkers = new Dictionary<int, FeedbackMarker> ();
			m_eveViewModel = viewModel;

			// Ticks 500 ms after the last restart in handleMouseMove; Timers.Timer raises Elapsed
			// on a thread-pool thread, not the UI thread.
			m_interactiveResetTimer.Interval = 500;
			m_interactiveResetTimer.Elapsed += InteractiveResetTimerElapsed;
		}

		#endregion Constructors

		#region Events

		public event MouseEventHandler MouseMove;

		public event MouseEventHandler MouseDown;

		public event MouseEventHandler MouseUp;

		public event MouseEventHandler MouseWheel;

		public event KeyEventHandler KeyDown;

		public event KeyEventHandler KeyUp;

		public event FeedbackMarkerEventHandler FeedbackMarkerRemoved;

		#endregion Events

		#region Development

		public DataPosition TransformToDataPosition(Point point2D)
		{
			var image = m_eveViewModel.getScope();

			if (image == null)
				return DataPosition.Invalid;

			var dataPos = DataPosition.Invalid;

			// Rendering is suspended only for the pick; the null-image return above happens before
			// suspension, so every normal path after this line reaches the matching resume.
			m_eveViewModel.EveCore.Controller.SuspendOnlineRendering();
			m_eveViewModel.EveCore.Model.RaiseModelChanges(EveModelChanges.CameraTransform);

			var dataPoint = PickDataPoint(point2D);

			if (dataPoint.HasValue)
			{
				// Picked points are normalized; GetStackCoordinates maps them to voxel indices
				// offset by the volume origin, and Z becomes the plane.
				var stackCoord = GetStackCoordinates(dataPoint.Value);

				dataPos = new DataPosition
				{
					Image = image,
					Plane = (int)stackCoord.Z,
					Frame = (int)m_eveViewModel.getTick(),
					X = (int)stackCoord.X ,
					Y = (int)stackCoord.Y
				};
			}

			m_eveViewModel.EveCore.Controller.ResumeOnlineRendering(false);

			return dataPos;
		}

		#endregion Development

		#region Feedback marker

		public IFeedbackMarker AddPointFeedbackMarker(MarkerType type, calnera.browser.interop.Vector3 stackPoint3D, float size)
		{
			GeometryInstance geometry = null;

			// A size of 0 means no size was given, so the marker gets the default of 10.
			if (size == 0)
				size = DefaultMarkerSize;

			switch (type)
			{
				case MarkerType.Sphere:
					// 18 x 9 should be OK, since sphere is scaled
					geometry = CreateSphereMarkerGeometry(size);
					break;

				case MarkerType.Box:
				default:
					// The box is created unscaled; UpdateMarker applies Size as scaling when the
					// marker is added.
					geometry = CreateRegionBoxGeometry();
					break;
			}

			var marker = new FeedbackMarker(type, geometry)
			{
				Position = stackPoint3D,
				Size = new calnera.browser.interop.Vector3(size),
				Visibility = true,
			};

			AddFeedbackMarker(marker);

			return marker;
		}

		public IFeedbackMarker AddObjectFeedbackMarker(ObjectRef objectRef)
		{
			// The object is loaded before its surface is requested so the object storage can
			// return it if already available.
			LoadObject(objectRef.ObjectId);

			var geometry = CreateObjectBasedGeometry(objectRef.ObjectId);
			var position = objectRef.Position;
			var size = objectRef.Size;
			// Without a surface the marker is drawn as a sphere of the object's size and keeps its
			// ObjectId, which marks it as waiting for the real surface; -1 means the geometry is
			// final.
			var usingSphereFallBack = geometry == null;

			if (usingSphereFallBack)
				geometry = CreateSphereMarkerGeometry(objectRef.Size);

			var marker = new FeedbackMarker(MarkerType.Object, geometry)
			{
				Position = position,
				Size = size,
				Visibility = true,
				ObjectId = usingSphereFallBack ? objectRef.ObjectId : -1
			};

			AddFeedbackMarker(marker);

			if (usingSphereFallBack)
				HookMarkerGeometryChange();

			return marker;
		}

		public IFeedbackMarker AddLineFeedbackMarker(calnera.browser.interop.Vector3 fromStackPoint3D, calnera.browser.interop.Vector3 toStackPoint3D)
		{
			var volumeProps = m_eveViewModel.InternalModel.VolumeSources[0].VolumeProperties;
			var localMin = new SharpDX.Vector3(volumeProps.X, volumeProps.Y, volumeProps.Z);

			// The volume origin is subtracted from the vertex data itself, because UpdateMarker
			// returns before positioning line geometry.
			var fromPoint3D = SharpDxConverter.fromInteropVector3(fromStackPoint3D) - localMin;
			var ToPoint3D = SharpDxConverter.fromInteropVector3(toStackPoint3D) - localMin;

			var geometry = CreateLineGeometry(new List<Vector3> { fromPoint3D, ToPoint3D });

			var marker = new FeedbackMarker(MarkerType.Line, geometry)
			{
				Position = fromStackPoint3D,
				Visibility = !fromStackPoint3D.IsEmpty && !toStackPoint3D.IsEmpty
			};

			AddFeedbackMarker(marker);

			return marker;
		}

		/// <summary>
		///		Add created marker to adapter and viewer
		/// </summary>
		/// <param name="marker"></param>
		private void AddFeedbackMarker(FeedbackMarker marker)
		{
			m_feedbackMarkers.Add(marker.Id, marker);

			HookMarkerChanges(marker);
			// Scissoring is switched on for every added marker and switched off again in
			// OnFeedbackMarkerRemoved once none remain.
			ScissoringMode = ScissoringMode.On;
			// Makes the geometry visible and adds it to the scene, scales and positions it, then
			// refreshes.
			UpdateMarker(marker);
		}

		public void RemoveFeedbackMarker(IFeedbackMarker marker)
		{
			var feedbackMarker = marker as FeedbackMarker;
			// Markers not created by this class are ignored and raise no event.
			if (feedbackMarker == null) return;

			UnHookMarkerChanges(feedbackMarker);
			RemoveGeometry(feedbackMarker.Geometry);
			m_feedbackMarkers.Remove(feedbackMarker.Id);
			InvalidateGeometry();
			Refresh();

			OnFeedbackMarkerRemoved(new[] { marker });
		}

		public void RemoveAllFeedbackMarker()
		{
			foreach (var marker in m_feedbackMarkers.Values)
			{
				UnHookMarkerChanges(marker);
				RemoveGeometry(marker.Geometry);
			}

			// The markers are copied before Clear so the removal event still receives them; with
			// no markers the event fires with an empty array.
			var removedMarkers = m_feedbackMarkers.Values.ToArray();
			m_feedbackMarkers.Clear();
			InvalidateGeometry();
			Refresh();

			OnFeedbackMarkerRemoved(removedMarkers);
		}

		protected void OnFeedbackMarkerRemoved(IFeedbackMarker[] removedMarker)
		{
			// Runs after the dictionary has changed, so Count reflects the markers that remain.
			ScissoringMode = m_feedbackMarkers.Count == 0 ? ScissoringMode.Off : ScissoringMode.On;

			if (FeedbackMarkerRemoved != null)
				FeedbackMarkerRemoved(this, new FeedbackMarkerEventArgs { Markers = removedMarker });
		}

		/// <summary>
		/// Replaces sphere fallbacks with the object's surface once it can be built; markers whose
		/// surface is still missing keep their ObjectId and are retried on the next storage change.
		/// </summary>
		private void UpdateObjectMarkerGeometry()
		{
			var volumeProps = m_eveViewModel.InternalModel.VolumeSources[0].VolumeProperties;
			var localMin = new SharpDX.Vector3(volumeProps.X, volumeProps.Y, volumeProps.Z);

			var objectMarkers = m_feedbackMarkers.Values.Where(m => m.Type == MarkerType.Object && m.ObjectId != -1);

			foreach (var marker in objectMarkers)
			{
				if (marker.ObjectId != -1)
				{
					var newGeometry = CreateObjectBasedGeometry(marker.ObjectId);

					if (newGeometry != null)
					{
						if (marker.Geometry != null)
							RemoveGeometry(marker.Geometry);

						marker.Geometry = newGeometry;
						marker.ObjectId = -1;
						// The marker position is taken from the new geometry, moved back from
						// local space to stack space by adding the volume origin.
						marker.Position = SharpDxConverter.fromSharpDxVector3(newGeometry.Position + localMin);
					}
				}
			}
		}

		public long FindObjectAt(Point point2D)
		{
			// FirstOrDefault yields 0 when nothing is hit.
			var geoId = PickGeometryPoint(point2D).FirstOrDefault();
			return m_eveViewModel.GetObjectId(geoId);
		}

		public bool SelectObjectAt(Point point2D)
		{
			var geoId = PickGeometryPoint(point2D).FirstOrDefault();
			// Ids below 4, including the 0 returned for an empty hit list, count as no object.
			if (geoId >= 4)
			{
				m_eveViewModel.SelectItem(geoId, false, false);
				return true;
			}
			else
			{
				// Clicking empty space clears the selection unless Shift is held, so Shift-clicks
				// keep it.
				if (!ShiftKeyPressed)
					m_eveViewModel.DeselectAll();
			}
			return false;
		}

		#region update marker geometry

		private void HookMarkerChanges(FeedbackMarker marker)
		{
			if (marker == null)
				return;

			marker.PositionChanged += MarkerChanged;
			marker.SizeChanged +=  MarkerChanged;
			marker.VisibilityChanged +=  MarkerChanged;
		}

		private void UnHookMarkerChanges(FeedbackMarker marker)
		{
			if (marker == null)
				return;

			marker.PositionChanged -= MarkerChanged;
			marker.SizeChanged -=  MarkerChanged;
			marker.VisibilityChanged -=  MarkerChanged;

			// Object markers also drop the model-change hook that fallback markers use.
			if (marker.Type == MarkerType.Object)
				UnHookMarkerGeometryChange();
		}

		private void MarkerChanged(object sender, EventArgs e)
		{
			var marker = sender as FeedbackMarker;

			if (marker == null)
				return;

			UpdateMarker(marker);
		}

		/// <summary>
		///		Changes geometry of geometry instance
		/// </summary>
		/// <param name="marker"></param>
		private void UpdateMarker(FeedbackMarker marker)
		{
			var geo = marker.Geometry;

			// Update Geometry Visibility
			geo.Visible = !marker.Position.IsEmpty && marker.Visibility;

			if (geo.Visible && !ContainsGeometry(geo))
				AddGeometry(geo);

			// Line geometry already holds local-space vertices, so it gets neither scaling nor
			// position.
			if (marker.Type == MarkerType.Line)
				return;

			switch (marker.Type)
			{
				case MarkerType.Box:
				case MarkerType.Sphere:
					// Box and sphere sizes are given in stack units and converted to scaling;
					// object geometry keeps the scaling of its surface.
					geo.Scaling = GetRenderSpaceScaling(marker.Size);
					break;
			}

			var volumeProps = m_eveViewModel.InternalModel.VolumeSources[0].VolumeProperties;
			// Stack position minus volume origin, e.g. stack (150, 40, 10) with origin (100, 0, 0)
			// gives local (50, 40, 10).
			geo.Position = marker.Position.fromInteropVector3() - new SharpDX.Vector3(volumeProps.X, volumeProps.Y , volumeProps.Z);
			
			InvalidateGeometry();
			Refresh();
		}

		#endregion update marker geometry

		public calnera.browser.interop.Vector3 GetStackSize3D(calnera.browser.interop.Vector3 size)
		{
			// Multiplies the stack size by voxel scaling per axis, then scales the result by
			// RenderSpaceDimension.
			SharpDX.Vector3 renderSpaceSize = new SharpDX.Vector3((float)(size.X * VoxelScaling.X),
				(float)(size.Y * VoxelScaling.Y), (float)(size.Z * VoxelScaling.Z)).ScaleVector(RenderSpaceDimension);

			return new calnera.browser.interop.Vector3(renderSpaceSize.X, renderSpaceSize.Y, renderSpaceSize.Z);
		}

		/// <summary>
		///		Gets if the shift key is pressed
		/// </summary>
		protected bool ShiftKeyPressed
		{
			// Reads the modifier state at the moment of the call, not the state stored with an
			// event.
			get { return ((Control.ModifierKeys & Keys.Shift) == Keys.Shift); }
		}

		#endregion Feedback marker

		#region IMouseInteractor members

		public void disengage(bool rerender)
		{
		}

		public void handleKeyDown(Keys key)
		{
			if (KeyDown != null)
				KeyDown(this, new KeyEventArgs(key));
		}

		public void handleKeyUp(Keys key)
		{
			if (KeyUp != null)
				KeyUp(this, new KeyEventArgs(key));
		}

		public void handleMouseDoubleClick(Point location, MouseButtons button)
		{
			// A double click is forwarded as MouseDown with a click count of 2; listeners must
			// check Clicks to tell them apart.
			if (MouseDown != null)
				MouseDown(this, new MouseEventArgs(button, 2, location.X, location.Y, 0));
		}

		public void handleMouseDown(Point location, MouseButtons button)
		{
			if (MouseDown != null)
				MouseDown(this, new MouseEventArgs(button, 1, location.X, location.Y, 0));
		}

		public void handleMouseMove(Point location)
		{
			// The interactive operation starts once per mouse-move burst and only while markers
			// exist; later moves do not restart the timer while the flag is set.
			if (m_feedbackMarkers.Count > 0 && !m_isInInteractiveMode)
			{
				m_interactiveResetTimer.Stop();
				m_interactiveResetTimer.Start();

				m_eveViewModel.EveCore.Model.StartInteractiveOperation();
				m_isInInteractiveMode = true;
			}

			if (MouseMove != null)
				MouseMove(this, new MouseEventArgs(MouseButtons.None, 1, location.X, location.Y, 0));
		}

		private void InteractiveResetTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// If the model still reports scene interaction, the operation is ended and a camera
			// change is raised to redraw; otherwise only the flag is cleared.
			if (m_isInInteractiveMode && m_eveViewModel.InternalModel.RenderSettings.UI.SceneInteractionInProgress)
			{
				m_isInInteractiveMode = false;
				m_interactiveResetTimer.Stop();

				m_eveViewModel.EveCore.Model.EndInteractiveOperation();
				m_eveViewModel.EveCore.Model.RaiseModelChanges(EveModelChanges.CameraTransform);
			}
			else if (m_isInInteractiveMode)
			{
				m_isInInteractiveMode = false;
				m_interactiveResetTimer.Stop();
			}
		}

		public void handleMouseUp(Point location, MouseButtons button)
		{
			if (MouseUp != null)
				MouseUp(this, new MouseEventArgs(button, 1, location.X, location.Y, 0));
		}

		public void handleMouseWheel(float delta, Point location)
		{
		}

		#endregion IMouseInteractor members

		#region Eve members

		// picks and returns data point at given location
		public Vector3? PickDataPoint(Point point)
		{
			if (m_eveViewModel == null) return null;

			// In maximum intensity projection the brightest sample along the ray is picked, in
			// other modes the closest sample.
			if (m_eveViewModel.InternalModel.RenderSettings.RenderMode == RenderMode.Mip)
			{
				var foundSample = m_eveViewModel.EveCore.DataLocationService.FindMaximumValue(
						m_eveViewModel.CurrentVolumeInstance, point, 0.05f);

				if (!foundSample.HasValue) return null;

				return foundSample.Value.PickingSample.Location;
			}
			else
			{
				calnera.eve.ExtendedPickingSample? foundSample = m_eveViewModel.EveCore.DataLocationService.FindClosestValue(
					m_eveViewModel.CurrentVolumeInstance, point, 0.05f);

				if (!foundSample.HasValue) return null;

				return foundSample.Value.PickingSample.Location;
			}
		}

		public List<int> PickGeometryPoint(Point point)
		{
			if (m_eveViewModel == null) return null;

			// Uses one sample per pixel with dilation on; returns null when there is no view
			// model.
			return m_eveViewModel.EveCore.Controller.PickGeometryId(
				point.X, point.Y, numberOfSamplesPerPixel: 1, dilatationMode: true);
		}

		public Vector3 RenderSpaceDimension
		{
			get
			{
				// Without a view model, dimension falls back to zero, voxel scaling to 1 and
				// scissoring to On.
				if (m_eveViewModel == null) return Vector3.Zero;

				return m_eveViewModel.InternalModel.RenderSettings.GetVolumeDimension();
			}
		}

		public Vector3 VoxelScaling
		{
			get
			{
				if (m_eveViewModel == null) return new Vector3(1);

				return m_eveViewModel.InternalModel.RenderSettings.GetVoxelScaling();
			}
		}

		public PerformanceSettings PerformanceSettings
		{
			get
			{
				if (m_eveViewModel == null) return null;

				return m_eveViewModel.InternalModel.RenderSettings.PerformanceSettings;
			}
		}

		public ScissoringMode ScissoringMode
		{
			get
			{
				if (m_eveViewModel == null) return ScissoringMode.On;
				return m_eveViewModel.InternalModel.RenderSettings.PerformanceSettings.ScissoringMode;
			}
			set
			{
				if (m_eveViewModel == null) return;
				m_eveViewModel.InternalModel.RenderSettings.PerformanceSettings.ScissoringMode = value;
			}
		}

		public void AddGeometry(GeometryInstance geometry)
		{
			if (m_eveViewModel == null)
				return;
			if (geometry == null)
				return;

			m_eveViewModel.InternalModel.SceneGeometry.Add(geometry);
		}

		public void RemoveGeometry(GeometryInstance geometry)
		{
			if (m_eveViewModel == null)
				return;
			if (geometry == null)
				return;

			m_eveViewModel.InternalModel.SceneGeometry.Remove(geometry);
		}

		public bool ContainsGeometry(GeometryInstance geometry)
		{
			if (m_eveViewModel == null)
				return false;
			if (geometry == null)
				return false;

			// Membership is checked by InstanceId lookup in the scene rather than by reference.
			return m_eveViewModel.InternalModel.SceneGeometry.GetGeometryInstanceById(geometry.InstanceId) != null;
		}

		/// <summary>
		///		Converts renderspace size to scaling vector
		/// </summary>
		/// <param name="size"></param>
		/// <returns></returns>
		private Vector3 GetRenderSpaceScaling(double size)
		{
			if (m_eveViewModel == null)
				return Vector3.Zero;

			// A single size is applied uniformly to all three axes.
			return GetRenderSpaceScaling(new calnera.browser.interop.Vector3((float)size, (float)size, (float)size));
		}

		/// <summary>
		///		Converts stackspace size to scaling vector
		/// </summary>
		/// <param name="size"></param>
		/// <returns></returns>
		private Vector3 GetRenderSpaceScaling(calnera.browser.interop.Vector3 size)
		{
			if (m_eveViewModel == null)
				return Vector3.Zero;

			// Divides each axis by voxel scaling, e.g. size 10 with voxel scaling (1, 1, 2) gives
			// scaling (10, 10, 5).
			return new Vector3((float)(size.X / VoxelScaling.X), (float)(size.Y / VoxelScaling.Y), (float)(size.Z / VoxelScaling.Z));
		}

		protected Vector3 GetStackCoordinates(Vector3 normalizedStackPos)
		{
			var volumeProps = m_eveViewModel.InternalModel.VolumeSources[0].VolumeProperties;
			// The cast truncates, e.g. X 0.5 with SizeX 200 and origin X 100 gives index 200.
			var i = (int)(normalizedStackPos.X * volumeProps.SizeX) + volumeProps.X;
			var j = (int)(normalizedStackPos.Y * volumeProps.SizeY) + volumeProps.Y;
			var k = (int)(normalizedStackPos.Z * volumeProps.SizeZ) + volumeProps.Z;

			return new Vector3(i,j,k);
		}

		protected Vector3 GetRenderCoordinates(Vector3 stackCoordinates)
		{
			var image = m_eveViewModel.getScope();

			if (image == null)
				return Vector3.Zero;

			Vector3 imageSize3D = new Vector3((float)image.Bounds.SizeX, (float)image.Bounds.SizeY, (float)image.Bounds.SizeZ);
			// Removes the image origin and then the clipping-region origin before normalizing by
			// image size.
			stackCoordinates -= new Vector3(image.Bounds.X, image.Bounds.Y, image.Bounds.Z);

			stackCoordinates -= new Vector3(m_eveViewModel.ClippingRegion.X, m_eveViewModel.ClippingRegion.Y, m_eveViewModel.ClippingRegion.Z);

			Vector3 pickedNormalized = (stackCoordinates).ScaleVector(imageSize3D.OneOver());

			// Maps the normalized point onto the voxel-scaled render extent and subtracts half of
			// it to center it; e.g. stack X 150, bounds X 50, clipping X 0 and image width 200
			// give 0.5, which lands on 0.
			Vector3 pickedRenderPos =
				pickedNormalized.ScaleVector(RenderSpaceDimension.ScaleVector(VoxelScaling)) - // Zoom to correct view space
				RenderSpaceDimension.ScaleVector(VoxelScaling) * 0.5f;//center

			// The transposed camera model transform carries the point from volume space into
			// render space.
			return SharpDX.Matrix.Transpose(m_eveViewModel.RenderCamera.ModelTransform).TransformPoint(pickedRenderPos);
		}

		protected GeometryInstance GetSurfaceForObject(long objectId)
		{
			return m_eveViewModel.ObjectHandler.ObjectStorage.GetSurfaceForObject(objectId);
		}

		protected void LoadObject(long objectId)
		{
			m_eveViewModel.ObjectHandler.LoadObjects(new[] { objectId });
		}

		private void HookMarkerGeometryChange()
		{
			// Removing before adding keeps one subscription when several fallback markers are
			// created.
			m_eveViewModel.InternalModel.EveModelChanged -= HandleMarkerGeometryChange;
			m_eveViewModel.InternalModel.EveModelChanged += HandleMarkerGeometryChange;
		}

		private void UnHookMarkerGeometryChange()
		{
			m_eveViewModel.InternalModel.EveModelChanged -= HandleMarkerGeometryChange;
		}

		private void HandleMarkerGeometryChange(object sender, EveModelChangedEventArgs e)
		{
			// Reacts only when the change equals ObjectStorageContent exactly; RefreshGeometry
			// raises this same change kind.
			if (e.Changes == EveModelChanges.ObjectStorageContent)
			{
				UpdateObjectMarkerGeometry();

				// all markers up to date?
				if (!m_feedbackMarkers.Values.Any(m => m.Type == MarkerType.Object && m.ObjectId != -1))
					UnHookMarkerGeometryChange();
			}
		}

		public System.Drawing.RectangleF CalculateUpdateRegion(GeometryInstance geometry)
		{
			if (m_eveViewModel == null)
				return RectangleF.Empty;

			var size = geometry.Scaling;

			List<SharpDX.Vector3> checkPoints = new List<Vector3>();
			// The eight corners of the geometry's scaled box, centred on its position, bound its
			// projection.
			checkPoints.Add(geometry.Position + new Vector3(size.X / 2, size.Y / 2, -size.Z / 2));
			checkPoints.Add(geometry.Position + new Vector3(-size.X / 2, size.Y / 2, -size.Z / 2));
			checkPoints.Add(geometry.Position + new Vector3(size.X / 2, -size.Y / 2, -size.Z / 2));
			checkPoints.Add(geometry.Position + new Vector3(-size.X / 2, -size.Y / 2, -size.Z / 2));

			checkPoints.Add(geometry.Position + new Vector3(-size.X / 2, size.Y / 2, size.Z / 2));
			checkPoints.Add(geometry.Position + new Vector3(size.X / 2, size.Y / 2, size.Z / 2));
			checkPoints.Add(geometry.Position + new Vector3(size.X / 2, -size.Y / 2, size.Z / 2));
			checkPoints.Add(geometry.Position + new Vector3(-size.X / 2, -size.Y / 2, size.Z / 2));

			float left, right, up, down;
			left = down = float.MaxValue;
			float wx, wy;
			wx = wy = float.MinValue;

			var renderSettings = m_eveViewModel.InternalModel.RenderSettings;
			foreach (var pos3 in checkPoints)
			{
				System.Drawing.PointF pos2 = renderSettings.Camera.ProjectToImageplane(pos3, renderSettings);
				left = Math.Min(left, pos2.X);
				down = Math.Min(down, pos2.Y);
				wx = Math.Max(wx, pos2.X);
				wy = Math.Max(wy, pos2.Y);
			}

			System.Drawing.PointF position2d = renderSettings.Camera.ProjectToImageplane(geometry.Position, renderSettings);

			// Extents are measured from the projected centre, e.g. centre x 0.5 with corners at
			// 0.4 and 0.6 gives 0.1 on each side.
			left = position2d.X - left;
			right = wx - position2d.X;
			down = position2d.Y - down;
			up = wy - position2d.Y;

			const float minBorder = 0.01f;
			const float borderScale = 0.5f;

			// add border
			left += Math.Max(minBorder, left * borderScale);
			// Each extent grows by half its size with a minimum of 0.01, so 0.1 becomes 0.15 and
			// the region runs from 0.35 with width 0.3.
			right += Math.Max(minBorder, right * borderScale);
			down += Math.Max(minBorder, down * borderScale);
			up += Math.Max(minBorder, up * borderScale);

			// The origin is clamped at 0 and width and height are capped at 1, matching the
			// image-fraction coordinates of the full frame (0, 0, 1, 1).
			return new RectangleF(
				Math.Max(0, position2d.X - left),
				Math.Max(0, position2d.Y - up),
				Math.Min(1, left + right),
				Math.Min(1, up + down));
		}

		protected void Refresh()
		{
			// Geometry content is refreshed before rendering so the redraw sees current markers.
			RefreshGeometry();

			if (!m_currentUpdateRegion.IsEmpty)
			{
				// First re-renders the region the markers covered last time, then computes the
				// region of the currently visible markers and stores it for the next call.
				RefreshRendering(m_currentUpdateRegion);
				m_currentUpdateRegion = CalculateUpdateRegion();
				RefreshRendering(m_currentUpdateRegion.IsEmpty ? m_currentUpdateRegion : new RectangleF(0, 0, 1, 1));
			}
			else
			{
				m_currentUpdateRegion = CalculateUpdateRegion();
				RefreshRendering(m_currentUpdateRegion.IsEmpty ? m_currentUpdateRegion : new RectangleF(0, 0, 1, 1));
			}
		}

		public void InvalidateGeometry()
		{
			if (m_eveViewModel == null)
				return;

			// Marks all scene geometry properties dirty so position, scaling and visibility
			// changes are picked up.
			m_eveViewModel.InternalModel.SceneGeometry.SetAllPropsDirty();
		}

		public void RefreshRendering(System.Drawing.RectangleF? subregion = null)
		{
			if (m_eveViewModel == null)
				return;

			// A null subregion is passed through as is.
			m_eveViewModel.InternalModel.RaiseModelChanges(
				EveModelChanges.CameraTransform,
				subregion
				);
		}

		public void RefreshGeometry()
		{

			if (m_eveViewModel == null)
				return;

			m_eveViewModel.InternalModel.RaiseModelChanges(EveModelChanges.ObjectStorageContent);
		}

		protected virtual GeometryInstance CreateSphereMarkerGeometry(float radius)
		{
			return CreateSphereMarkerGeometry(new calnera.browser.interop.Vector3(radius));
		}

		protected virtual GeometryInstance CreateSphereMarkerGeometry(calnera.browser.interop.Vector3 size)
		{
			// A unit sphere, so the radius comes entirely from Scaling; it stays hidden until
			// UpdateMarker shows it.
			var geo = new GeometryInstance(GeometryProvider.ProvideSphere(1f, 18, 9, false))
			{
				SurfaceColor = (SharpDX.Color3)new SharpDX.Vector3(1),
				SupportDrop = false,
				Scaling = GetRenderSpaceScaling(size),
				Visible = false
			};

			var style = geo.RenderStyle;
			style.RenderMode =	 calnera.eve.Rendering.Geometry.GeometryRenderMode.SurfaceWithLines;
			geo.RenderStyle = style;

			return geo;
		}

		protected virtual GeometryInstance CreateRegionBoxGeometry()
		{
			var geo = new GeometryInstance(calnera.eveviewer.geometry.Objects.Geometry.ObjectGeometryBuilder.ProvideUnitBox())
			{
				SurfaceColor = (SharpDX.Color3)new SharpDX.Vector3(1),
				SupportDrop = false,
				LineWidth = 2,
			};

			// The box gets its own clip region from -2 to 2 on each axis instead of the scene's
			// clipping.
			geo.CustomClippingRegion = new GeometryClippingRegion
			{
				CustomClipRegionLower = new Vector3(-2),
				CustomClipRegionUpper = new Vector3(2)
			};

			geo.Visible = false;

			var style = geo.RenderStyle;

			style.Opacity = 1f;
			style.ShineThroughness = 0.5f;

			geo.RenderStyle = style;

			return geo;
		}

		protected virtual GeometryInstance CreateObjectBasedGeometry(long objectId)
		{
			var surface= GetSurfaceForObject(objectId);

			// Without a stored surface, the object is read from the object store and meshed on the
			// spot; objects that are not SegmentObject give null, which makes the caller fall back
			// to a sphere.
			if (surface == null && m_eveViewModel != null)
			{
				var image = m_eveViewModel.getScope();
				var os = m_eveViewModel.getDocument().GetObjectStoreFactory(m_eveViewModel.ObjectSettings.UseAnalysis).CreateCommands();
				
				var obj = os.GetObject(objectId) as SegmentObject;

				if (obj != null)
				{
					obj.Geometries = os.GetGeometry(objectId).ToList();
					// A default CancellationToken cannot be cancelled, so meshing always runs to
					// the end.
					surface = calnera.objectstore.meshing.ObjectMesher.GetGeoInstance(obj, ObjectMeshingSettings.LiveSettings, new MeshingProgressMonitor(new CancellationToken()));
				}
			}

			GeometryInstance geo = null;

			if (surface != null)
			{
				// The marker works on a copy returned by getDeepCopy, and the copy is restyled and
				// hidden until UpdateMarker shows it.
				geo = surface.getDeepCopy();

				geo.SurfaceColor = (SharpDX.Color3)new SharpDX.Vector3(1);
				geo.SupportDrop = false;

				var style = geo.RenderStyle;
				style.Opacity = 1f;
				style.ShineThroughness = 0.5f;
				geo.RenderStyle = style;
				geo.Visible = false;
			}

			return geo;
		}

		protected virtual GeometryInstance CreateLineGeometry(List<Vector3> linePoints)
		{
			return new GeometryInstance(GeometryProvider.ProvideLinestrip(linePoints))
			{
				SurfaceColor = (SharpDX.Color3)new SharpDX.Vector3(1),
				SupportDrop = false,
				LineWidth = 2,
				RenderStyle = new calnera.eve.Rendering.Geometry.GeometryRenderStyle()
				{
					Opacity = 1f,
					ShineThroughness = 0.5f
				},
				Visible = false
			};
		}

		#endregion Eve members

		#region Update region

		protected System.Drawing.RectangleF CalculateUpdateRegion()
		{
			var updateRegion = RectangleF.Empty;

			// Only visible markers with geometry contribute; with none the result stays empty.
			foreach (var marker in m_feedbackMarkers.Values)
			{
				var geometry = marker.Geometry;

				if (geometry != null && geometry.Visible)
					updateRegion = RectangleF.Union(updateRegion, CalculateUpdateRegion(geometry));
			}

			return updateRegion;
		}

		#endregion Update region

	}
}
