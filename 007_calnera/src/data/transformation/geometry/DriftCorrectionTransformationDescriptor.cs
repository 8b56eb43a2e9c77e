/*
 * Builds and configures a drift correction that shifts each frame of an image stack relative to
 * the earliest point of a chosen track. The descriptor publishes five properties at fixed indices,
 * carries them over when they are rebuilt, and turns them into a DriftCorrectionTransformation.
 * The transformation loads the track during validation, or lazily when the shift bounds are first
 * requested. It then reports the overall shift range and the per-frame shift to its
 * ShiftedTiledDataTransformation base. The static determineShift is also used by the preview
 * figure, so the preview and the result are interpolated the same way.
 */
using calnera.data.transformation.control.interaction;
using calnera.ImageAbstraction;
using imagecore.interop;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace calnera.data.transformation.geometry
{
	/// <summary>
	/// Holds the selected track id and the per-axis switches. m_trackData caches the loaded track
	/// between validation and the shift queries.
	/// </summary>
	class DriftCorrectionTransformation : ShiftedTiledDataTransformation
	{
		public long TrackId;
		public TripletBool Corrections;

		private TrackStackData m_trackData;

		public DriftCorrectionTransformation()
		{
			Description = "Correcting Drift in Data";

			// All three axes are corrected by default. EXPAND matches the default of the
			// descriptor's Cropping property.
			Corrections = new TripletBool(true, true, true);

			BoundaryHandling = ShiftBoundaryHandling.EXPAND;
		}

		/// <summary>
		/// Equal only when the track, the per-axis switches and the boundary mode all match. The
		/// cached track data is not compared.
		/// </summary>
		public override bool equalsTransformation(DataTransformation transformation)
		{
			if (transformation == null)
			{
				return false;
			}

			if (!(transformation is DriftCorrectionTransformation))
			{
				return false;
			}

			DriftCorrectionTransformation drift = (DriftCorrectionTransformation)transformation;

			if (!Corrections.EqualsTriplet(drift.Corrections))
			{
				return false;
			}

			if (BoundaryHandling != drift.BoundaryHandling)
			{
				return false;
			}

			return drift.TrackId.Equals(TrackId);
		}

		public override bool validateParameters(StringBuilder error)
		{
			// -1 is the value the descriptor uses for "no track selected".
			if (TrackId == -1)
			{
				error.AppendLine("No track available.");
				return false;
			}

			// Loading here fills the cache, so the later shift queries need no further store
			// access.
			using (var trackProvider = new TrackProvider(m_sourceRange.Document, m_sourceRange.UseAnalysis))
			{
				m_trackData = trackProvider.LoadTrackData(TrackId);
			}

			if (m_trackData == null)
			{
				error.AppendLine("Selected track contains no data.");
				return false;
			}

			return base.validateParameters(error);
		}

		public override void fillAuditTrailEntry(AuditTrailEntry entry)
		{
			entry.AddProperty("Track", TrackId.ToString());

			entry.AddProperty("Boundary handling", new ShiftBoundaryHandlingEnumConverter().ConvertToInvariantString(BoundaryHandling));

			entry.AddProperty("Corrections", Corrections.ToString());
		}

		/// <summary>
		/// Each shift is the first point minus the current point, so the first point contributes 0
		/// and 0 always lies inside the range. For example, X values 10, 14 and 7 give shifts 0, -4
		/// and 3, so minXShift is -4 and maxXShift is 3. Axes that are switched off stay at 0.
		/// </summary>
		internal override void determineShifts(out int minXShift, out int minYShift, out int minZShift, out int maxXShift, out int maxYShift, out int maxZShift)
		{
			minXShift = 0;
			maxXShift = 0;

			minYShift = 0;
			maxYShift = 0;

			minZShift = 0;
			maxZShift = 0;

			// Loads the track here when validateParameters has not run first.
			if (m_trackData == null)
			{
				using (var trackProvider = new TrackProvider(m_sourceRange.Document, m_sourceRange.UseAnalysis))
				{
					m_trackData = trackProvider.LoadTrackData(TrackId);
				}
			}

			if (m_trackData == null)
			{
				return;
			}

			if (m_trackData.StackCoordinates.Length == 0)
			{
				return;
			}

			StackCoordinate start = m_trackData.StackCoordinates[0];

			foreach (var current in m_trackData.StackCoordinates)
			{
				if (Corrections.X)
				{
					minXShift = Math.Min(minXShift, start.X - current.X);
					maxXShift = Math.Max(maxXShift, start.X - current.X);
				}

				if (Corrections.Y)
				{
					minYShift = Math.Min(minYShift, start.Y - current.Y);
					maxYShift = Math.Max(maxYShift, start.Y - current.Y);
				}

				if (Corrections.Z)
				{
					minZShift = Math.Min(minZShift, start.Z - current.Z);
					maxZShift = Math.Max(maxZShift, start.Z - current.Z);
				}
			}
		}

		internal override TripletInt determineShift(int frame, int plane, int channel)
		{
			// The frame index is mapped through m_input.Frames, and the result is compared against
			// the T values of the track points.
			int time = m_input.Frames[frame];

			return determineShift(m_trackData, time, Corrections);
		}

		/// <summary>
		/// Returns the first point minus the point whose T equals frame when one exists. Otherwise
		/// it linearly blends the nearest earlier and later points, or uses the only side present
		/// when frame lies before or after the track. Fewer than two points give no shift.
		/// </summary>
		public static TripletInt determineShift(TrackStackData track, int frame, TripletBool corrections)
		{
			if (track == null || track.StackCoordinates.Length < 2)
			{
				return new TripletInt(0, 0, 0);
			}

			int finalXShift = 0;
			int finalYShift = 0;
			int finalZShift = 0;

			// Sentinels make the first earlier or later point found always replace them.
			int previousT = int.MinValue;
			int followingT = int.MaxValue;

			TripletInt previousShift = null;
			TripletInt followingShift = null;

			StackCoordinate start = track.StackCoordinates[0];

			foreach (var current in track.StackCoordinates)
			{
				if (current.T == frame)
				{
					if (corrections.X)
					{
						finalXShift = start.X - current.X;
					}

					if (corrections.Y)
					{
						finalYShift = start.Y - current.Y;
					}

					if (corrections.Z)
					{
						finalZShift = start.Z - current.Z;
					}

					return new TripletInt(finalXShift, finalYShift, finalZShift);
				}
				else if (current.T < frame && current.T > previousT)
				{
					if (corrections.X)
					{
						finalXShift = start.X - current.X;
					}

					if (corrections.Y)
					{
						finalYShift = start.Y - current.Y;
					}

					if (corrections.Z)
					{
						finalZShift = start.Z - current.Z;
					}

					previousT = current.T;
					previousShift = new TripletInt(finalXShift, finalYShift, finalZShift);
				}
				else if (current.T > frame && current.T < followingT)
				{
					if (corrections.X)
					{
						finalXShift = start.X - current.X;
					}

					if (corrections.Y)
					{
						finalYShift = start.Y - current.Y;
					}

					if (corrections.Z)
					{
						finalZShift = start.Z - current.Z;
					}

					followingT = current.T;
					followingShift = new TripletInt(finalXShift, finalYShift, finalZShift);
				}
			}

			// With no earlier point, the nearest later shift is used unchanged, and the reverse
			// applies after the last point.
			if (previousShift == null)
			{
				return followingShift;
			}

			if (followingShift == null)
			{
				return previousShift;
			}

			finalXShift = followingShift.X - previousShift.X;
			finalYShift = followingShift.Y - previousShift.Y;
			finalZShift = followingShift.Z - previousShift.Z;

			// Example: previous T = 2 with an X shift of -4, following T = 6 with an X shift of 4.
			// For frame 3 the interpolation is 0.25, giving -4 + 0.25 * 8 = -2.
			double interpolation = (double)(frame - previousT) / (followingT - previousT);

			return new TripletInt((int)Math.Round(previousShift.X + interpolation * finalXShift), (int)Math.Round(previousShift.Y + interpolation * finalYShift), (int)Math.Round(previousShift.Z + interpolation * finalZShift));
		}
	}

	public class DriftCorrectionTransformationDescriptor : DataTransformationDescriptor
	{
		/// <summary>
		/// These constants are both property ids and positions in the array that createProperties
		/// returns; every other method indexes by them.
		/// </summary>
		public const int TRACK = 0;
		public const int BOUNDARYHANDLING = 1;
		public const int CORRECTX = 2;
		public const int CORRECTY = 3;
		public const int CORRECTZ = 4;

		/// <summary>
		/// -1 means no track. createProperties resets the default to -1 when the stored id is not a
		/// valid track for the current image.
		/// </summary>
		public long DefaultTrackID = -1;

		public DriftCorrectionTransformationDescriptor()
		{
			Id = "calnera.data.transformation.geometry.DriftCorrection";
			Name = "Drift Correction";

			Description = "Allows a drift correction with regards to a selected track.";

			Category = DataTransformationDescriptor.CATEGORY_GEOMETRY;

			HelpId = 3001;
		}

		public override string GetSuffix()
		{
			return "drift corrected";
		}

		public override bool arePropertiesDependingOn(PropertyDependency dependency)
		{
			switch (dependency)
			{
				case PropertyDependency.Track:
				case PropertyDependency.Image:
				case PropertyDependency.Annotations:
					return true;
				default:
					return false;
			}
		}

		public override browser.Property[] createProperties(DataTransformationRange range, DataTransformationRange oldRange, browser.Property[] oldProperties, PropertyDependencySet changedDependencies)
		{
			// With no document or image the track cannot be checked, so an empty list is returned.
			// resetProperties and createTransformation then treat an empty array as nothing to
			// apply.
			if (range == null || range.Document == null || range.Image == null)
			{
				return new browser.Property[] { };
			}

			if (DefaultTrackID != -1)
			{
				using (var trackProvider = new TrackProvider(range.Document, range.UseAnalysis))
				{
					if (!trackProvider.IsValidTrack(DefaultTrackID, range.Image))
					{
						DefaultTrackID = -1;
					}
				}
			}

			var properties = new browser.Property[]
			{
				new browser.Integer64Property(TRACK, "Track", DefaultTrackID)
				{
					Category = "Correction",
					Description = "Select a track as the basis for the drift correction."
				},
				new browser.EnumProperty<ShiftBoundaryHandling>(BOUNDARYHANDLING, "Cropping", ShiftBoundaryHandling.EXPAND)
				{
					Category = "Boundary",
					Description = "Define the cropping of the image stack regarding the individual shift of the different frames"
				},
				new browser.BoolProperty(CORRECTX, "Correct x-shifts", true)
				{
					Category = "Correction",
					Description = "Define whether to correct the x-coordinates of the different frames."
				},
				new browser.BoolProperty(CORRECTY, "Correct y-shifts", true)
				{
					Category = "Correction",
					Description = "Define whether to correct the y-coordinates of the different frames."
				},
				new browser.BoolProperty(CORRECTZ, "Correct plane-shifts", true)
				{
					Category = "Correction",
					Description = "Define whether to correct the plane-coordinates of the different frames."
				}
			};

			// A previous set of exactly five properties replaces the fresh defaults, so earlier
			// choices survive a rebuild.
			if (oldProperties != null && oldProperties.Length == 5)
			{
				properties[TRACK] = oldProperties[TRACK];
				properties[BOUNDARYHANDLING] = oldProperties[BOUNDARYHANDLING];
				properties[CORRECTX] = oldProperties[CORRECTX];
				properties[CORRECTY] = oldProperties[CORRECTY];
				properties[CORRECTZ] = oldProperties[CORRECTZ];
			}

			return properties;
		}

		public override void resetProperties(DataTransformationRange range, browser.Property[] properties)
		{
			// Applies the same defaults as createProperties, with the track taken from the current
			// DefaultTrackID.
			if (properties.Length == 0)
			{
				return;
			}
			((browser.Integer64Property)properties[TRACK]).IntValue = DefaultTrackID;
			((browser.EnumProperty<ShiftBoundaryHandling>)properties[BOUNDARYHANDLING]).EnumValue = ShiftBoundaryHandling.EXPAND;
			((browser.BoolProperty)properties[CORRECTX]).BoolValue = true;
			((browser.BoolProperty)properties[CORRECTY]).BoolValue = true;
			((browser.BoolProperty)properties[CORRECTZ]).BoolValue = true;
		}

		public override bool hasCustomUI()
		{
			return true;
		}

		public override Control createConfigurationControl(DataTransformationConfigurationProperties properties)
		{
			return new DriftCorrectionTransformationUI(properties);
		}

		public override bool hasCustomTool()
		{
			return true;
		}

		public override DataTransformationConfigurationTool createConfigurationTool()
		{
			return new DriftCorrectionTransformationTool();
		}

		public override DataTransformation createTransformation()
		{
			return new DriftCorrectionTransformation();
		}

		public override DataTransformation createTransformation(browser.Property[] properties)
		{
			DriftCorrectionTransformation transformation = new DriftCorrectionTransformation();

			// An empty array leaves the constructor defaults in place.
			if (properties.Length == 0)
			{
				return transformation;
			}

			long trackId = ((browser.Integer64Property)properties[TRACK]).IntValue;
			transformation.TrackId = trackId;

			transformation.BoundaryHandling = ((browser.EnumProperty<ShiftBoundaryHandling>)properties[BOUNDARYHANDLING]).EnumValue;
			transformation.Corrections = new TripletBool(((browser.BoolProperty)properties[CORRECTX]).BoolValue, ((browser.BoolProperty)properties[CORRECTY]).BoolValue, ((browser.BoolProperty)properties[CORRECTZ]).BoolValue);

			return transformation;
		}
	}
}
