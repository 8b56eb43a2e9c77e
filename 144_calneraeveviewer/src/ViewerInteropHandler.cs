/*
 * Implements the 3D view model interface for interop callers by translating interop property
 * values into viewer model state. Camera is the only property whose getter reports live values;
 * every other getter returns an empty list or a default, so those properties are effectively
 * write-only. Setters push values onto settings adapters, render settings, the camera or the
 * object store, and most then raise model change events so the view refreshes. Camera positions
 * are rescaled between projection factors so the framing is preserved. StartInteractiveOperation
 * and EndInteractiveOperation bracket a batch of changes, and the end call raises UnknownChanges.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.interop;
using calnera.browser.opacity;
using calnera.eve;
using calnera.eve.model;
using calnera.eve.support;
using calnera.eveviewer.actions;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry;
using calnera.eveviewer.Model;
using calnera.eveviewer.OpacityHandling;
using calnera.eveviewer.preferences;
using calnera.eveviewer.viewer;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.meshing;
using calnera.visionui;
using ChannelSettings = calnera.ImageAbstraction.ChannelSettings;
using Vector2 = calnera.browser.interop.Vector2;
using Vector3 = calnera.browser.interop.Vector3;
using Vector4 = calnera.browser.interop.Vector4;

#pragma warning disable 67

namespace calnera.eveviewer;
internal class ViewerInteropHandler : IViewModel3d
{
	private EveViewerModel m_model;

	public ViewerInteropHandler(EveViewerModel model)
	{
		m_model = model;
	}

	#region Camera

	public calnera.browser.interop.CameraProperties Camera
	{
		get
		{
			var cam = m_model.RenderCamera;
			// LookAt is one unit along the view direction from the camera's actual position,
			// computed before the position is adjusted below.
			var focus = cam.Position + cam.ViewDirection;
			var pos = cam.Position;
			var boundingBox = m_model.InternalModel.RenderSettings.Camera.CalculateVolumeOrigin();
			// The reported position is moved along the line from the volume origin to where it
			// would be at the default projection factor. The setter applies the reverse
			// conversion, so a get followed by a set keeps the same framing.
			var dir = SharpDX.Vector3.Normalize(pos - boundingBox);
			var origDist = (pos - boundingBox).Length();
			// The shift is added along dir, a unit vector from the volume origin, and both
			// distances are measured from the volume origin as well.
			var newDist = CalculateProjectionAdjustedDistance(cam.ProjectionFactor, CameraStates.DefaultProjectionFactor,
			                                                  pos - boundingBox);
			var distChange = newDist - origDist;
			pos += dir * distChange;

			var res = new calnera.browser.interop.CameraProperties
			{
				Position = SharpDxConverter.fromSharpDxVector3(pos),
				LookAt = SharpDxConverter.fromSharpDxVector3(focus),
				Front = SharpDxConverter.fromSharpDxVector3(cam.ViewDirection),
				Up = SharpDxConverter.fromSharpDxVector3(cam.Up),
				Right = SharpDxConverter.fromSharpDxVector3(cam.Right),
				ModelTransform = SharpDxConverter.fromSharpDxMatrix(cam.ModelTransform),
				FOV = cam.ProjectionFactor
			};
			return res;
		}
		set
		{
			var cam = m_model.RenderCamera;

			// Values above 1 are read as percentages and values of 1 or less as fractions, so 50
			// and 0.5 both give a factor of 0.5.
			float projFactor = value.FOV > 1f ? value.FOV / 100f : value.FOV;
			var pos = SharpDxConverter.fromInteropVector3(value.Position);

			var boundingBox = m_model.InternalModel.RenderSettings.Camera.CalculateVolumeOrigin();
			var dir = SharpDX.Vector3.Normalize(pos - boundingBox);
			var origDist = (pos - boundingBox).Length();
			// The incoming position is treated as if it were taken at the default factor and moved
			// to keep the same framing at projFactor. LookAt is not read; orientation comes from
			// Front, Up, Right and ModelTransform.
			var newDist = CalculateProjectionAdjustedDistance(CameraStates.DefaultProjectionFactor, projFactor,
			                                                  pos - boundingBox);
			var distChange = newDist - origDist;
			pos += dir * distChange;

			var cp = new calnera.eve.CameraProperties
			{
				Position = pos,
				Front = SharpDxConverter.fromInteropVector3(value.Front),
				Up = SharpDxConverter.fromInteropVector3(value.Up),
				Right = SharpDxConverter.fromInteropVector3(value.Right),
				ModelCenter = SharpDxConverter.fromInteropVector3(value.ModelCenter),
				ModelRotation = SharpDxConverter.fromInteropMatrix(value.ModelTransform),
				ModelScale = 1,
				ProjectionFactor = projFactor
			};
			m_model.SetCameraState(cp, false, true);
		}
	}

	/// <summary>
	/// Each projection factor is mapped linearly into a field of view between the camera's minimum
	/// and maximum. The distance is then scaled so that tan(FOV/2) times distance, the half height
	/// of the view at the origin, stays the same. For example, with an old FOV of 60 and a new one
	/// of 30 at distance 10: tan 30 gives 0.577, so the shift is 5.77, and dividing by tan 15
	/// (0.268) gives about 21.5.
	/// </summary>
	internal static float CalculateProjectionAdjustedDistance(float oldProjFactor, float newProjFactor, SharpDX.Vector3 currentPos)
	{
		float oldFOV = EveCamera.MinimumFov + oldProjFactor * (EveCamera.MaximumFov - EveCamera.MinimumFov);
		float newFOV = EveCamera.MinimumFov + newProjFactor * (EveCamera.MaximumFov - EveCamera.MinimumFov);
		float height = (float)System.Math.Tan(GeometryOperations.DegToRad * oldFOV * 0.5f);
		float distance = currentPos.Length();
		float shift = height * distance;

		float newHeight = (float)System.Math.Tan(GeometryOperations.DegToRad * newFOV * 0.5f);
		return shift / newHeight;
	}

	#endregion

	#region Clipping

	public List<ClippingProperties> Clipping
	{
		get
		{
			// No getter
			return new List<ClippingProperties>();
		}
		set
		{
			var clipModel = m_model.GetAdapter<ClippingSettingsModel>();

			// Only the first entry for each plane is used; later duplicates for the same plane are
			// ignored.
			var xyClipping = value.Where(c => c.ClippingPlane == ClippingPlane.XYPlane).FirstOrDefault();
			var xzClipping = value.Where(c => c.ClippingPlane == ClippingPlane.XZPlane).FirstOrDefault();
			var yzClipping = value.Where(c => c.ClippingPlane == ClippingPlane.YZPlane).FirstOrDefault();

			UpdateSliceFromInterop(clipModel.PlaneXY, xyClipping);
			UpdateSliceFromInterop(clipModel.PlaneXZ, xzClipping);
			UpdateSliceFromInterop(clipModel.PlaneYZ, yzClipping);
		}
	}

	private void UpdateSliceFromInterop(ClippingPlaneModel planeModel, ClippingProperties clipping)
	{
		// The flags are copied from the interop values, except object clipping, which is set on
		// for every plane.
		planeModel.IsEnabled = clipping.Enabled;
		planeModel.IsBackClipped = clipping.ClipCounterNormal;
		planeModel.IsFrontClipped = clipping.ClipNormal;
		planeModel.IsClippingData = clipping.ApplyClippingToVolumeRendering;
		planeModel.IsClippingObjects = true;
		planeModel.IsOutlineVisible = clipping.OutlineVisible;
		// The interop position is scaled by the volume dimension times the voxel scaling to give
		// an absolute position. The plane model then converts that back into its own position with
		// FromAbsolutePosition.
		planeModel.Position = planeModel.FromAbsolutePosition(CalculatePosition(clipping.Position));
		planeModel.Yaw = clipping.Angle1;
		planeModel.Pitch = clipping.Angle2;
		planeModel.RenderMode = TranslateRendermode(clipping.RenderMode);
		planeModel.Color = new Color3(clipping.Color.R, clipping.Color.G, clipping.Color.B);
	}

	private SharpDX.Vector3 CalculatePosition(Vector3 position)
	{
		return VectorEx.ScaleVector(SharpDxConverter.fromInteropVector3(position),
		                            m_model.InternalModel.RenderSettings.GetVolumeDimension() * m_model.InternalModel.RenderSettings.GetVoxelScaling());
	}

	/// <summary>
	/// Unknown values fall back to None, the same result as Disabled.
	/// </summary>
	private SliceRenderMode TranslateRendermode(calnera.browser.interop.SliceRenderMode renderMode)
	{
		switch (renderMode)
		{
			case calnera.browser.interop.SliceRenderMode.Disabled:
				return SliceRenderMode.None;
			case calnera.browser.interop.SliceRenderMode.Etched:
				return SliceRenderMode.TexturedBinary;
			case calnera.browser.interop.SliceRenderMode.Removed:
				return SliceRenderMode.ColoredTransparent;
			case calnera.browser.interop.SliceRenderMode.Outline:
				return SliceRenderMode.TexturedOpaque;
			case calnera.browser.interop.SliceRenderMode.TransparentCut:
				return SliceRenderMode.TexturedTransparent;
			default:
				return SliceRenderMode.None;
		}
	}

	#endregion

	#region SceneProperties

	public calnera.browser.interop.SceneProperties SceneProperties
	{
		get
		{
			// No getter
			return default(calnera.browser.interop.SceneProperties);
		}
		set
		{
			var sceneModel = m_model.GetAdapter<SceneSettingsModel>();
			// The measure box is shown when either the box or its scale is requested. The
			// orientation cross position is then set to AtAxis on every call, whatever the input.
			sceneModel.IsMeasureBoxVisible = value.BoxVisible || value.BoxScaleVisible;
			sceneModel.IsOrientationCrossVisible = value.OrientationCrossVisible;
			m_model.PreferenceHandler.SetMeasurebox(value.BoxVisible, value.BoxGridVisible, value.BoxScaleVisible, value.BoxTextVisible);
			m_model.PreferenceHandler.SetOrientationCrossPosition(OrientationCrossPosition.AtAxis);
		}
	}

	#endregion

	#region Projection

	public ProjectionProperties Projection
	{
		get
		{
			// No getter
			return default(ProjectionProperties);
		}
		set
		{
			// A value of -1 or lower leaves that setting unchanged. The same rule applies to the
			// angle and zoom below.
			if (value.ScaleZ > -1)
			{
				var newScaleZ = (float)value.ScaleZ;
				if (newScaleZ > 400)
				{
					newScaleZ = 400f;
				}
				else if (newScaleZ < 10)
				{
					newScaleZ = 10f;
				}
				// ScaleZ is a percentage clamped to 10 to 400, giving a Z scaling of 0.1 to 4.0.
				// For example, 250 becomes 2.5 and 5 becomes 0.1.
				newScaleZ /= 100f;
				m_model.InternalModel.RenderSettings.ZScaling = newScaleZ;
			}

			if (value.ProjectionAngle > -1)
			{
				var newProj = (float)value.ProjectionAngle;
				if (newProj > 100)
				{
					newProj = 100f;
				}
				else if (newProj < 0)
				{
					newProj = 0f;
				}
				// The angle is clamped to 0 to 100 and becomes a projection factor of 0 to 1, so
				// 75 gives 0.75.
				newProj /= 100f;
				m_model.RenderCamera.ProjectionFactor = newProj;
			}

			if (value.Zoom > -1)
			{
				// Zoom is a percentage with no clamping here, so 150 gives 1.5.
				var newZoom = (float)value.Zoom / 100f;
				StackViewModelCommands.SetZoom(m_model.ViewerContext, newZoom);
			}
		}
	}

	#endregion

	#region Lighting

	public calnera.browser.interop.LightingProperties Lighting
	{
		get
		{
			// No getter
			return default(calnera.browser.interop.LightingProperties);
		}
		set
		{
			var lightModel = m_model.GetAdapter<LightingSettingsModel>();
			// With no lighting adapter the call does nothing.
			if (lightModel == null)
			{
				return;
			}
			// The changes are bracketed by BeginUpdate and EndUpdate. Azimuth and Elongation are
			// truncated to int, while white point correction and shininess are fixed values
			// regardless of input.
			lightModel.BeginUpdate();
			lightModel.Azimuth = (int)value.Azimuth;
			lightModel.Elongation = (int)value.Elongation;
			lightModel.Exposure = (float)value.Intensity;
			lightModel.WhitePointCorrection = -0.1f;
			lightModel.VolumeShininess = 1;
			switch (value.Mode)
			{
				case calnera.browser.interop.LightMode.Point:
					lightModel.LightMode = calnera.eveviewer.viewer.LightMode.Point;
					break;
				case calnera.browser.interop.LightMode.Directional:
					lightModel.LightMode = calnera.eveviewer.viewer.LightMode.Directional;
					break;
				// Uniform lighting maps to UniformEnhanced only when tone mapping is on. Without
				// tone mapping, and for any unlisted mode, it maps to Uniform.
				case calnera.browser.interop.LightMode.Uniform when value.IsTonemappingEnabled:
					lightModel.LightMode = calnera.eveviewer.viewer.LightMode.UniformEnhanced;
					break;
				default:
					lightModel.LightMode = calnera.eveviewer.viewer.LightMode.Uniform;
					break;
			}

			lightModel.IsToneMappingEnabled = value.IsTonemappingEnabled;

			lightModel.EndUpdate();
		}
	}

	#endregion

	#region Channels

	public List<ChannelProperties> Channels
	{
		get
		{
			// No getter
			return new List<ChannelProperties>();
		}
		set
		{

		}
	}

	#endregion

	#region RenderMode

	public calnera.browser.interop.RenderMode RenderMode
	{
		get
		{
			// No getter
			return default(calnera.browser.interop.RenderMode);
		}
		set
		{

			ObjectViewSettings objectsSettings = m_model.ObjectSettings;
			calnera.eve.RenderMode desiredMode;
			switch (value)
			{
				// MIP, AverageIntensity and EmbossMIP map to volumetric rendering only when
				// advanced features are enabled; otherwise they fall through to the default object
				// rendering. SingleChannelMIP always maps to ObjectsOnly.
				case calnera.browser.interop.RenderMode.MIP when m_model.EnableAdvancedFeatures:
					desiredMode = calnera.eve.RenderMode.Volumetric;
					m_model.InternalModel.RenderSettings.VolumetricEnhancementMode = VolumetricEnhancementMode.Hybrid;
					// ShowObjects is set only for MIP and SingleChannelMIP; the other cases leave
					// it as it was.
					objectsSettings.ShowObjects = true;
					break;
				case calnera.browser.interop.RenderMode.AverageIntensity when m_model.EnableAdvancedFeatures:
					desiredMode = calnera.eve.RenderMode.Volumetric;
					m_model.InternalModel.RenderSettings.VolumetricEnhancementMode = VolumetricEnhancementMode.None;
					break;
				case calnera.browser.interop.RenderMode.SingleChannelMIP:
					desiredMode = calnera.eve.RenderMode.ObjectsOnly;
					m_model.InternalModel.RenderSettings.VolumetricEnhancementMode = VolumetricEnhancementMode.None;
					objectsSettings.ShowObjects = true;
					break;
				case calnera.browser.interop.RenderMode.EmbossMIP when m_model.EnableAdvancedFeatures:
					desiredMode = calnera.eve.RenderMode.Volumetric;
					m_model.InternalModel.RenderSettings.VolumetricEnhancementMode = VolumetricEnhancementMode.Hybrid;
					break;
				default:
					desiredMode = calnera.eve.RenderMode.Objects;
					m_model.InternalModel.RenderSettings.VolumetricEnhancementMode = VolumetricEnhancementMode.None;
					break;
			}
			m_model.InternalModel.RenderSettings.RenderMode = desiredMode;
			m_model.InternalModel.RaiseModelChanges(EveModelChanges.Color);
			// The edited settings are assigned back to the model and then passed to the object
			// handler so the object view follows the new mode.
			m_model.ObjectSettings = objectsSettings;
			m_model.ObjectHandler.UpdateObjectSettings(m_model.ObjectSettings);
		}
	}


	#endregion

	#region Background

	public Color3 Background
	{
		get
		{
			// No getter
			return default(Color3);
		}
		set
		{
			// Components are expected in 0 to 1 and scaled to 0 to 255 with Math.Round, which
			// rounds halves to even. For example, 0.5 gives 127.5, which rounds to 128. A result
			// outside 0 to 255 makes Color.FromArgb throw ArgumentException.
			Color color = Color.FromArgb((int)System.Math.Round(value.R * 255f),
			                             (int)System.Math.Round(value.G * 255f),
			                             (int)System.Math.Round(value.B * 255f));
			// Both background colors get the same value, so the background is a single solid
			// color.
			m_model.UI.BackgroundColor1 = color;
			m_model.UI.BackgroundColor2 = color;
			m_model.UpdateUIColors();
			m_model.UpdateLegend();
			m_model.InternalModel.RaiseModelChanges(EveModelChanges.Color);
		}
	}

	#endregion

	#region Opacity

	public List<OpacityGradation> Opacity
	{
		get
		{
			// No getter
			return new List<OpacityGradation>();
		}
		set
		{
			var curveProvider = m_model.GetAdapter<IOpacityCurveProvider>();
			var channels = m_model.InternalModel.RenderSettings.GetChannels();
			// Gradations are matched to channels by index, so the list needs at least one entry
			// per channel.
			for (var i = 0; i < channels.Count; i++)
			{
				ChannelSettings colorRange = m_model.DataReader.Scope.GetChannelSettings(i);
				var rangeDelta = (float)colorRange.RangeMax - (float)colorRange.RangeMin;
				PointF[] pts;
				// For 8-bit data whose display range is narrower than 255, X is taken as a
				// fraction of the full 8-bit range and remapped into the channel's range. For
				// example, with RangeMin 50 and RangeMax 150, X = 0.4 gives (102 - 50) / 100 =
				// 0.52.
				if (rangeDelta < 255 && m_model.DataReader.Scope.PixelType == PixelType.UInt8)
				{
					pts = value[i].Points.Select(p => new PointF((255f * p.X - (float)colorRange.RangeMin) / rangeDelta, p.Y)).ToArray();
				}
				else
				{
					// do a simple conversion without any scaling
					pts = value[i].Points.Select(p => new PointF(p.X, p.Y)).ToArray();
				}
				var itf = (channels[i].ITF as EveItf);
				itf.NormalizedOpacityPoints = pts;
				// The transfer function is rebuilt after new points are set. Each channel is
				// notified individually, and a single TransferFunction change is raised after the
				// loop.
				itf.buildATF();
				(curveProvider as OpacityCurveProvider)?.NotifyOpacityCurvesChanged(i); // ITF is a reference so it will update implicitly, we should still communicate this
			}
			m_model.InternalModel.RaiseModelChanges(EveModelChanges.TransferFunction);
		}
	}

	#endregion

	#region IsoSurface

	/// <summary>
	/// Constant defines the tag for isosurfaces imported via this interop interface.
	/// </summary>
	private const string TAG_ISOSURFACE_FROM_ZEN = "Zen Bridge";

	public List<IsoSurfaceProperties> IsoSurfaces
	{
		get
		{
			// No getter
			return new List<IsoSurfaceProperties>();
		}
		set
		{
			// All objects carrying this tag in the current scope are deleted first, so each
			// assignment replaces the previous set, and an empty list removes them all. The store
			// is disposed in the finally block even if loading or deleting throws.
			var extractor = new IsosurfaceExtractor(m_model, TAG_ISOSURFACE_FROM_ZEN);
			bool changed = false;
			var store = m_model.getDocument().GetObjectStoreFactory(m_model.ObjectSettings.UseAnalysis).CreateStore();
			try
			{
				var selection = new Selection();
				selection.SetTags(new[] { TAG_ISOSURFACE_FROM_ZEN });
				selection.SetScope(store.GetScopeID(m_model.getScope()));
				long[] ids = ObjectStoreHelper.LoadObjects(store, selection).Select(obj => obj.Id).ToArray();
				if (ids.Length > 0)
				{
					var delObjs = new DeleteObjectsCommand(m_model.getDocument());
					delObjs.SetObjectIds(ids);
					delObjs.UseAnalysisStore = m_model.ObjectSettings.UseAnalysis;
					Browser.ExecuteCommand(delObjs);
				}
			}
			finally
			{
				store?.Dispose();
			}
			// Running mesh extraction jobs are cancelled before new extractions start.
			Browser.JobManager.cancelFamily(MeshExtractionJob.JobFamily);
			foreach (IsoSurfaceProperties surf in value)
			{
				// Invisible surfaces are skipped, so they are removed without being re-extracted.
				if (surf.IsVisible)
				{
					SurfaceQuality quality = SurfaceQuality.Native;
					int dilation = 0;
					var instColor = Color.FromArgb((int)System.Math.Round(surf.Color.R * 255f),
					                               (int)System.Math.Round(surf.Color.G * 255f),
					                               (int)System.Math.Round(surf.Color.B * 255f));
					var surfThres = surf.Threshold;
					var chInfos = m_model.getScope().GetChannelSettings(surf.Channel);
					var max = (float)chInfos.RangeMax;
					var min = (float)chInfos.RangeMin;
					// The threshold is a fraction of the channel's display range. For example,
					// with min 100, max 1100 and threshold 0.25, the intensity is 1000 * 0.25 +
					// 100 = 350.
					var iThres = ((max - min) * surfThres) + min;
					extractor.RunExtractionHeadless(surf.Channel, iThres, instColor, quality, dilation);
					changed = true;
				}
			}
			if (changed)
			{
				// Runs only when at least one extraction was started; the object settings are
				// reassigned and passed to the object handler.
				var settings = m_model.ObjectSettings;
				m_model.ObjectSettings = settings;
				m_model.ObjectHandler.UpdateObjectSettings(m_model.ObjectSettings);
			}
		}
	}

	#endregion

	public void StartInteractiveOperation()
	{
		m_model.InternalModel.StartInteractiveOperation();
	}

	/// <summary>
	/// The end of an interactive operation raises UnknownChanges so that every dependent part of
	/// the view refreshes.
	/// </summary>
	public void EndInteractiveOperation()
	{
		m_model.InternalModel.EndInteractiveOperation();
		m_model.InternalModel.RaiseModelChanges(EveModelChanges.UnknownChanges);
	}
}
