/*
 * Groups inputs by OriginalId and keeps, for each one, the last input seen with that OriginalId.
 * Groups stay in the order their OriginalId first appeared. For example, A1, B1, A2, where A1 and
 * A2 share OriginalId a, gives Latest as A2 then B1, and IsLatest(A1) is false. The parameterless
 * constructor leaves both collections null, and every member then behaves as if the collection
 * were empty.
 */
using System.Collections.Generic;
using System.Linq;

using calnera.analysis.core;

namespace calnera.analysisui.settings
{
	public class LatestCollection
	{
		private Dictionary<string, InputIdentifier> m_latestInputs;
		private List<string> m_latestIds;

		public LatestCollection() { }

		public LatestCollection(IEnumerable<InputIdentifier> inputs)
		{
			m_latestInputs = new Dictionary<string, InputIdentifier>();
			m_latestIds = new List<string>();

			foreach (var inpt in inputs)
			{
				// The first occurrence fixes the position of that OriginalId in the order.
				if (!m_latestInputs.ContainsKey(inpt.OriginalId))
					m_latestIds.Add(inpt.OriginalId);

				// Later inputs with the same OriginalId overwrite earlier ones, so the last one
				// wins.
				m_latestInputs[inpt.OriginalId] = inpt;
			}
		}

		public IEnumerable<InputIdentifier> Latest
		{
			get
			{
				if (m_latestIds == null || m_latestInputs == null)
					return [];
				return m_latestIds.Select(id => m_latestInputs[id]);
			}
		}

		public int Count
		{
			get
			{
				if (m_latestIds == null || m_latestInputs == null)
					return 0;
				return m_latestIds.Count;
			}
		}

		public bool IsLatest(InputIdentifier input)
		{
			if (input == null)
				return false;

			if (!TryGetValue(input.OriginalId, out InputIdentifier latest))
				return false;

			return latest == input;
		}

		public (bool found, int index) GetLatestIndex(InputIdentifier input)
		{
			// Index 0 is also returned when the input is not found, so check found before using
			// index.
			if (input == null)
				return (false, 0);
			
			if (TryGetValue(input.OriginalId, out InputIdentifier latestInput) && latestInput == input)
			{
				return (true, m_latestIds.IndexOf(input.OriginalId));
			}
			return (false, 0);
		}

		public bool TryGetValue(string originalId, out InputIdentifier latestInput)
		{
			if (m_latestInputs == null)
			{
				latestInput = null;
				return false;
			}
			return m_latestInputs.TryGetValue(originalId, out latestInput);
		}
	}
}
