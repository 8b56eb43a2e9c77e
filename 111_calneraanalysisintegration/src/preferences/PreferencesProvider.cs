/*
 * Creates the four preference sources up front, each loading from its node, and serves their live
 * models by exact type. Any other type gets a fresh instance bound to no node, so edits to it are
 * never stored.
 */
using calnera.analysis.integration.preferences;
using calnera.analysis.preferences;

namespace calnera.analysis.integration.preferences
{
	internal class PreferencesProvider : IAnalysisPreferences
	{
		private AiModelPreferencesSource m_aiModelPreferencesSource = new AiModelPreferencesSource();
		private CudaPreferencesSource m_cudaPreferencesSource = new CudaPreferencesSource();
		private AnalysisPreferencesSource m_analysisPreferencesSource = new AnalysisPreferencesSource();
		private CellposePreferencesSource m_cellposePreferencesSource = new CellposePreferencesSource();

		/// <summary>
		/// Disposing a source saves its model one last time and detaches it from node and model
		/// events, so edits made afterwards are no longer synced in either direction.
		/// </summary>
		public void ApplyChanges()
		{
			m_aiModelPreferencesSource.Dispose();
			m_cudaPreferencesSource.Dispose();
			m_analysisPreferencesSource.Dispose();
			m_cellposePreferencesSource.Dispose();
		}

		public T GetPreferences<T>() where T : class, new()
		{
			if (typeof(T) == typeof(AiModelPreferences) && m_aiModelPreferencesSource.Value as T is { } aiModelSource)
				return aiModelSource;

			if (typeof(T) == typeof(CudaPreferences) && m_cudaPreferencesSource.Value as T is { } cudaSource)
				return cudaSource;

			if (typeof(T) == typeof(AnalysisPreferences) && m_analysisPreferencesSource.Value as T is { } analysisSource)
				return analysisSource;

			if (typeof(T) == typeof(CellposePreferences) && m_cellposePreferencesSource.Value as T is { } cellposeSource)
				return cellposeSource;

			return new T();
		}
	}
}
