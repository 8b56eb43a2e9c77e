using System.Collections.Generic;
using calnera.analysisoperations.tracking.model;
using calnera.ImageAbstraction;
using System.Linq;
using System.Threading.Tasks;
using calnera.analysis.utils;

namespace calnera.analysisoperations.tracking.similarity
{
	/// <summary>
	/// Sparse track-by-entry similarity table keyed by object ids; missing pairs read as 0.
	/// </summary>
	internal class SimilarityMatrix
	{
		ISimilarityMeasure m_similarityMeasure;

		Dictionary<long, Dictionary<long, double>> m_similarities = new Dictionary<long, Dictionary<long, double>>();

		public ISimilarityMeasure SimilarityMeasure
		{
			get { return m_similarityMeasure; }
			set { m_similarityMeasure = value; }
		}

		public double GetSimilarity(TrackEntry left, TrackEntry right)
		{
			if(!m_similarities.TryGetValue(left.Id, out Dictionary<long, double> connectEntries))
			{
				return 0.0;
			}
			else
			{
				return connectEntries.TryGetValue(right.Id, out double value) ? value : 0.0;
			}
		}

		public Dictionary<long, double>? GetSimilarities(TrackEntry entry)
		{
			return m_similarities.TryGetValue(entry.Id, out Dictionary<long, double> similarities) ? similarities : null;
		}

		internal void SetSimilarities(TrackEntry entry, Dictionary<long, double>? similarities)
		{
			// Empty rows are not stored so memory stays proportional to real candidate pairs.
			if(similarities == null || similarities.Count == 0)
			{
				// Leave out nodes without any valid connections (e.g. root tracks and entries)
				return;
			}

			m_similarities[entry.Id] = similarities;
			return;
		}

		public void CalculateSimilarities(ICollection<TrackEntry> tracks, ICollection<TrackEntry> entries, ICancelMonitor monitor)
		{
			// Previous results are dropped even when one side is empty, leaving an empty matrix.
			m_similarities.Clear();

			// Optimize matrix calculation by computing the similarities in parallel
			if(tracks.Count > 0 && entries.Count > 0)
			{
				ParallelSimilarityMatrixCalculator.Calculate(this, tracks, entries, monitor);
			}
		}

		// Allows calculating a NxM similarity matrix in parallel on several threads
		class ParallelSimilarityMatrixCalculator
		{
			SimilarityMatrix m_matrix;

			TrackEntry[] m_tracks;
			TrackEntry[] m_entries;

			ICancelMonitor m_monitor;

			Dictionary<long, double>?[] m_similarities;

			public static void Calculate(SimilarityMatrix matrix, ICollection<TrackEntry> tracks, ICollection<TrackEntry> entries, ICancelMonitor monitor)
			{
				new ParallelSimilarityMatrixCalculator
				{
					m_matrix = matrix,
					m_tracks = tracks.ToArray(),
					m_entries = entries.ToArray(),
					m_monitor = monitor
				}.Run();
			}

			/// <summary>
			/// Track rows must be stored before the entry pass, because entry rows are read back
			/// from the matrix rather than recomputed.
			/// </summary>
			void Run()
			{
				ParallelOptions options = new ParallelOptions();
				options.MaxDegreeOfParallelism = Memory.AvailableProcessors();

				// Each worker writes only its own slot, so the array needs no locking; a slot
				// stays null on cancel or no match.
				m_similarities = new Dictionary<long, double>[m_tracks.Length];
				Parallel.For(0, m_tracks.Length, options, FillTrackSimilarities);

				for(int i = 0; i < m_tracks.Length; ++i)
				{
					m_matrix.SetSimilarities(m_tracks[i], m_similarities[i]);
				}

				m_similarities = new Dictionary<long, double>[m_entries.Length];
				Parallel.For(0, m_entries.Length, options, FillEntrySimilarities);

				for(int i = 0; i < m_entries.Length; ++i)
				{
					m_matrix.SetSimilarities(m_entries[i], m_similarities[i]);
				}
			}

			void FillTrackSimilarities(int i, ParallelLoopState state)
			{
				TrackEntry track = m_tracks[i];

				// This dictionary is quite memory intensive, and is going to be stored in a full NxM matrix size. In order to save memory, we do not store empty matches
				Dictionary<long, double> similarities = new Dictionary<long, double>();
				foreach(var entry in m_entries)
				{
					if(m_monitor.IsCanceled)
					{
						state.Stop();
						return;
					}

					double similarity = m_matrix.SimilarityMeasure.GetSimilarity(track, entry);
					// Only positive similarities are candidates, matching the veto rule of the
					// compound measure.
					if(similarity > 0.0)
						similarities[entry.Id] = similarity;
				}

				// Only if there are actual connections, add this track to the similarity matrix
				if(similarities.Count > 0)
				{
					m_similarities[i] = similarities;
				}
			}

			void FillEntrySimilarities(int i, ParallelLoopState state)
			{
				TrackEntry entry = m_entries[i];

				// This dictionary is quite memory intensive, and is going to be stored in a full NxM matrix size. In order to save memory, we do not store empty matches
				Dictionary<long, double> similarities = new Dictionary<long, double>();
				foreach(var track in m_tracks)
				{
					if(m_monitor.IsCanceled)
					{
						state.Stop();
						return;
					}

					double similarity = m_matrix.GetSimilarity(track, entry);
					if(similarity > 0.0)
						similarities[track.Id] = similarity;
				}

				// Only if there are actual connections, add this entry to the similarity matrix
				if(similarities.Count > 0)
				{
					m_similarities[i] = similarities;
				}
			}
		}
	}
}
