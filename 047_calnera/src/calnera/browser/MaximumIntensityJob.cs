/*
 * Document job aimed at one frame and tile of a maximum-intensity tile source within a target
 * scope, exposing those targets to callers.
 */
using calnera.ImageAbstraction;
using calnera.browser.image;
using calnera.browser.gallery;
using calnera.browser.jobs;
using System;
using System.Drawing;
using ColorCorrection;

namespace calnera.browser
{
	class MaximumIntensityJob
		: DocumentJob
	{
		MaximumIntensityTileSourceDescriptor m_source;
		ScopeDescriptor m_targetScope;
		Rectangle m_zoomedCalculationBounds;
		Rectangle m_zoomedCalculationRegion;

		/// <summary>
		/// Family membership is a reference comparison: the job belongs only to the exact document
		/// object of its target scope.
		/// </summary>
		public override bool belongsTo(object family)
		{
			bool result = (family == m_targetScope.Document);
			GC.KeepAlive(this);
			return result;
		}

		public ScopeDescriptor TargetScope
		{
			get { return m_targetScope; }
		}

		public UInt32 TargetFrame
		{
			get
			{
				UInt32 frame = m_source.Frame;
				GC.KeepAlive(this);
				return frame;
			}
		}

		public UInt32 TargetTile
		{
			get
			{
				UInt32 frame = m_source.TileIndex;
				GC.KeepAlive(this);
				return frame;
			}
		}
	}
}
