/*
 * Contract for building tracks from a similarity matrix. ConnectTracks links new entries into
 * existing tracks, and OptimizeTracks works from a source storage into separate track and segment
 * target storages. Both take a cancel monitor.
 */
using calnera.analysis.core;
using calnera.analysisoperations.tracking.model;
using calnera.analysisoperations.tracking.similarity;
using calnera.ImageAbstraction;
using System.Collections.Generic;


namespace calnera.analysisoperations.tracking.matchings
{
	internal interface IMatching
	{
		void ConnectTracks(SimilarityMatrix matrix, ICollection<TrackEntry> tracks,
	   ICollection<TrackEntry> entries, ICancelMonitor monitor);

		/// <summary>
		/// Takes entries as an IEnumerable, while ConnectTracks needs ICollections.
		/// </summary>
		void OptimizeTracks(ObjectStorage source, ObjectStorage trackTarget, ObjectStorage segmentTarget,
		SimilarityMatrix matrix, IEnumerable<TrackEntry> entries, ICancelMonitor monitor);
	}
}
