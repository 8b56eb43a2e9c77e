/*
 * Keeps the drift figure in step with the configuration. On each update it reads the track id and
 * the three correction switches by their descriptor indices. When a track is set and a preview
 * range exists, it reloads the track through a short-lived TrackProvider. It then hands both to
 * the figure and redraws it.
 */
using calnera.data.transformation.control.interaction;
using imagecore.interop;

namespace calnera.data.transformation.geometry
{
	class DriftCorrectionTransformationTool : DataTransformationConfigurationTool
	{
		private DriftCorrectionTransformationFigure m_driftFigure;

		protected override DataTransformationConfigurationFigure createFigure()
		{
			m_driftFigure = new DriftCorrectionTransformationFigure();
			return m_driftFigure;
		}

		public override void update()
		{
			base.update();

			TrackStackData data = null;

			long trackId = getValue<long>(DriftCorrectionTransformationDescriptor.TRACK);

			if (trackId != -1 && m_previewRange != null && m_previewRange.OriginalRange != null)
			{
				using (var trackProvider = new TrackProvider(m_previewRange.OriginalRange.Document, m_previewRange.OriginalRange.UseAnalysis))
				{
					data = trackProvider.LoadTrackData(trackId);
				}
			}

			m_driftFigure.Track = data;
			m_driftFigure.Corrections = new TripletBool(getValue<bool>(DriftCorrectionTransformationDescriptor.CORRECTX), getValue<bool>(DriftCorrectionTransformationDescriptor.CORRECTY), getValue<bool>(DriftCorrectionTransformationDescriptor.CORRECTZ));

			m_driftFigure.Invalidate();
			m_driftFigure.update();
		}
	}
}
