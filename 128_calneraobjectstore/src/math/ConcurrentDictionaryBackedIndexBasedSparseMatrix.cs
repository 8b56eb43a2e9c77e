/*
 * Stores a sparse matrix in two nested ConcurrentDictionary maps keyed by integer positions: a row
 * map from reference index to subject index to value, and a column map holding the same cells
 * transposed. Every write path updates both maps, because row reads use only the row map and
 * column reads use only the column map. Key-based calls are turned into positions by the
 * IndexBasedSparseMatrix base and arrive at the index-based overrides here.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.math
{
    internal class ConcurrentDictionaryBackedIndexBasedSparseMatrix<ReferenceType, SubjectType, ValueType> : IndexBasedSparseMatrix<ReferenceType, SubjectType, ValueType>
    {
        /// <summary>
        /// Row map; a reference index gets its inner dictionary only on the first write to that
        /// row.
        /// </summary>
        ConcurrentDictionary<int, IDictionary<int, ValueType>> m_referenceToSubjectValues;
        /// <summary>
        /// Column map, the transposed twin of the row map.
        /// </summary>
        ConcurrentDictionary<int, IDictionary<int, ValueType>> m_subjectToReferenceValues;

        /// <summary>
        /// Factory handed to GetOrAdd; the key argument is ignored, and each new inner map is
        /// itself a ConcurrentDictionary.
        /// </summary>
        private Func<int, IDictionary<int, ValueType>> m_dictionaryCreator = i => new ConcurrentDictionary<int, ValueType>();

        public ConcurrentDictionaryBackedIndexBasedSparseMatrix(IList<ReferenceType> references, IList<SubjectType> subjects)
            : base(references, subjects)
        {
            // Concurrency level is the processor count, and initial capacity is one slot per
            // reference (below, per subject).
            m_referenceToSubjectValues = new ConcurrentDictionary<int, IDictionary<int, ValueType>>(Environment.ProcessorCount, references.Count);
            m_subjectToReferenceValues = new ConcurrentDictionary<int, IDictionary<int, ValueType>>(Environment.ProcessorCount, subjects.Count);
        }

        protected void SetReferenceToSubjectValue(int referenceIndex, int subjectIndex, ValueType value)
        {
            // GetOrAdd yields the existing row or a fresh empty one, then the indexer adds or
            // overwrites the single cell.
            m_referenceToSubjectValues.GetOrAdd(referenceIndex, m_dictionaryCreator)[subjectIndex] = value;
        }

        protected void SetSubjectToReferenceValue(int subjectIndex, int referenceIndex, ValueType value)
        {
            m_subjectToReferenceValues.GetOrAdd(subjectIndex, m_dictionaryCreator)[referenceIndex] = value;
        }

        /// <summary>
        /// Row first, then column; leaving out either write would make GetReferenceValues and
        /// GetSubjectValues disagree about the cell.
        /// </summary>
        public override void SetValue(int referenceIndex, int subjectIndex, ValueType value)
        {
            SetReferenceToSubjectValue(referenceIndex, subjectIndex, value);
            SetSubjectToReferenceValue(subjectIndex, referenceIndex, value);
        }

        /// <summary>
        /// Only a dictionary argument replaces the row; any other sequence goes to the base, which
        /// writes pair by pair and keeps existing cells. E.g. row 2 holds {0:a, 5:b}: a dictionary
        /// {5:c} leaves {5:c} and drops 2 from column 0, while a list [(5,c)] leaves {0:a, 5:c}.
        /// </summary>
        public override void SetReferenceValues(int referenceIndex, IEnumerable<KeyValuePair<int, ValueType>> values)
        {
            var subjectIndices = values as IDictionary<int, ValueType>;
            if (subjectIndices != null)
            {
                // Stores a concurrent copy of the caller's dictionary as the row. Column entries
                // the new row no longer holds are cleared.
                IDictionary<int, ValueType> oldRow;
                if (m_referenceToSubjectValues.TryGetValue(referenceIndex, out oldRow))
                {
                    // Snapshot of the old row's keys missing from the new row, taken before the
                    // row is replaced.
                    foreach (var staleKey in oldRow.Keys.Where(k => !subjectIndices.ContainsKey(k)).ToList())
                    {
                        IDictionary<int, ValueType> column;
                        if (m_subjectToReferenceValues.TryGetValue(staleKey, out column))
                        {
                            column.Remove(referenceIndex);
                        }
                    }
                }
                m_referenceToSubjectValues[referenceIndex] = new ConcurrentDictionary<int, ValueType>(subjectIndices);
                // Writes every new cell into its column, creating the column's inner map when
                // absent.
                foreach (var pair in values)
                {
                    SetSubjectToReferenceValue(pair.Key, referenceIndex, pair.Value);
                }
            }
            else
            {
                base.SetReferenceValues(referenceIndex, values);
            }
        }

        public override void SetSubjectValues(int subjectIndex, IEnumerable<KeyValuePair<int, ValueType>> values)
        {
            var referenceIndices = values as IDictionary<int, ValueType>;
            if (referenceIndices != null)
            {
                // Column counterpart of SetReferenceValues: stores a concurrent copy of the
                // dictionary and clears row entries the new column no longer holds.
                IDictionary<int, ValueType> oldColumn;
                if (m_subjectToReferenceValues.TryGetValue(subjectIndex, out oldColumn))
                {
                    foreach (var staleKey in oldColumn.Keys.Where(k => !referenceIndices.ContainsKey(k)).ToList())
                    {
                        IDictionary<int, ValueType> row;
                        if (m_referenceToSubjectValues.TryGetValue(staleKey, out row))
                        {
                            row.Remove(subjectIndex);
                        }
                    }
                }
                m_subjectToReferenceValues[subjectIndex] = new ConcurrentDictionary<int, ValueType>(referenceIndices);
                foreach (var pair in values)
                {
                    SetReferenceToSubjectValue(pair.Key, subjectIndex, pair.Value);
                }
            }
            else
            {
                base.SetSubjectValues(subjectIndex, values);
            }
        }

        /// <summary>
        /// Reads the row map only; value stays default when the row or the cell is absent.
        /// </summary>
        public override bool TryGetValue(int referenceIndex, int subjectIndex, out ValueType value)
        {
            value = default(ValueType);
            IDictionary<int, ValueType> subjects;
            if (!m_referenceToSubjectValues.TryGetValue(referenceIndex, out subjects))
            {
                return false;
            }
            if (!subjects.TryGetValue(subjectIndex, out value))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the stored inner dictionary itself, not a copy, so later writes to this row show
        /// during enumeration; a never-written row yields an empty array.
        /// </summary>
        public override IEnumerable<KeyValuePair<int, ValueType>> GetReferenceValues(int referenceIndex)
        {
            IDictionary<int, ValueType> subjects;
            if (!m_referenceToSubjectValues.TryGetValue(referenceIndex, out subjects))
            {
                return new KeyValuePair<int, ValueType>[0];
            }
            else
            {
                return subjects;
            }
        }

        public override IEnumerable<KeyValuePair<int, ValueType>> GetSubjectValues(int subjectIndex)
        {
            IDictionary<int, ValueType> references;
            if (!m_subjectToReferenceValues.TryGetValue(subjectIndex, out references))
            {
                return new KeyValuePair<int, ValueType>[0];
            }
            else
            {
                return references;
            }
        }
    }
}
