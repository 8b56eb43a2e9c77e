/*
 * Keeps a sparse matrix in two nested ConcurrentDictionary maps keyed by the reference and subject
 * objects themselves: a row map from reference to subject to value, and a column map holding the
 * same cells transposed. Writes update both maps; row reads come from the row map and column reads
 * from the column map. Keys match through the dictionaries' default equality. Position-based calls
 * reach here after ObjectBasedSparseMatrix converts positions to keys.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.math
{
    internal class ConcurrentDictionaryBackedObjectBasedSparseMatrix<ReferenceType, SubjectType, ValueType> : ObjectBasedSparseMatrix<ReferenceType, SubjectType, ValueType>
    {
        /// <summary>
        /// Row map; a reference gets its inner dictionary on the first write to its row.
        /// </summary>
        ConcurrentDictionary<ReferenceType, IDictionary<SubjectType, ValueType>> m_referenceToSubjectValues;
        /// <summary>
        /// Column map holding the same cells keyed subject first.
        /// </summary>
        ConcurrentDictionary<SubjectType, IDictionary<ReferenceType, ValueType>> m_subjectToReferenceValues;

        public ConcurrentDictionaryBackedObjectBasedSparseMatrix(IList<ReferenceType> references, IList<SubjectType> subjects)
            : base(references, subjects)
        {
            // Sized with the processor count as concurrency level and the key-list lengths as
            // initial capacity.
            m_referenceToSubjectValues = new ConcurrentDictionary<ReferenceType, IDictionary<SubjectType, ValueType>>(Environment.ProcessorCount, references.Count);
            m_subjectToReferenceValues = new ConcurrentDictionary<SubjectType, IDictionary<ReferenceType, ValueType>>(Environment.ProcessorCount, subjects.Count);
        }

        protected void SetReferenceToSubjectValue(ReferenceType reference, SubjectType subject, ValueType value)
        {
            // Creates the row on first use, then adds or overwrites the cell; a null reference key
            // makes ConcurrentDictionary throw ArgumentNullException.
            m_referenceToSubjectValues.GetOrAdd(reference, r => new ConcurrentDictionary<SubjectType, ValueType>())[subject] = value;
        }

        protected void SetSubjectToReferenceValue(SubjectType subject, ReferenceType reference, ValueType value)
        {
            m_subjectToReferenceValues.GetOrAdd(subject, s => new ConcurrentDictionary<ReferenceType, ValueType>())[reference] = value;
        }

        public override void SetValue(ReferenceType reference, SubjectType subject, ValueType value)
        {
            // Both maps must get the cell, or row-wise and column-wise reads would disagree.
            SetReferenceToSubjectValue(reference, subject, value);
            SetSubjectToReferenceValue(subject, reference, value);
        }

        public override void SetReferenceValues(ReferenceType reference, IEnumerable<KeyValuePair<SubjectType, ValueType>> values)
        {
            // Fast path: a concurrent copy of a dictionary argument is stored as the row, so the
            // caller's dictionary is never written to by this matrix.
            IDictionary<SubjectType, ValueType> subjectIndices = values as IDictionary<SubjectType, ValueType>;
            if (subjectIndices != null)
            {
                // Replaces the whole row, and removes old entries in the subject-to-reference map
                // for subjects that the new row no longer has.
                IDictionary<SubjectType, ValueType> previousSubjects;
                // Fetches the old row before the overwrite below; it stays null when this
                // reference had no row.
                m_referenceToSubjectValues.TryGetValue(reference, out previousSubjects);
                m_referenceToSubjectValues[reference] = new ConcurrentDictionary<SubjectType, ValueType>(subjectIndices);
                if (previousSubjects != null)
                {
                    foreach (SubjectType oldSubject in previousSubjects.Keys.ToList())
                    {
                        IDictionary<ReferenceType, ValueType> column;
                        // Only subjects absent from the new row lose this reference; subjects kept
                        // in it are overwritten by the loop below anyway. E.g. old row {s1, s2}
                        // and new {s2, s3}: only column s1 drops the reference.
                        if (!subjectIndices.ContainsKey(oldSubject) && m_subjectToReferenceValues.TryGetValue(oldSubject, out column))
                        {
                            column.Remove(reference);
                        }
                    }
                }
                // Adds or updates this reference in the column of every subject in the new row.
                foreach (KeyValuePair<SubjectType, ValueType> pair in values)
                {
                    SetSubjectToReferenceValue(pair.Key, reference, pair.Value);
                }
            }
            else
            {
                // A non-dictionary sequence takes the per-pair path, which merges into the row and
                // removes nothing.
                base.SetReferenceValues(reference, values);
            }
        }

        public override void SetSubjectValues(SubjectType subject, IEnumerable<KeyValuePair<ReferenceType, ValueType>> values)
        {
            // Mirrors SetReferenceValues. A concurrent copy of the passed dictionary becomes the
            // column, and stale reference-side entries are removed.
            IDictionary<ReferenceType, ValueType> referenceIndices = values as IDictionary<ReferenceType, ValueType>;
            if (referenceIndices != null)
            {
                IDictionary<ReferenceType, ValueType> previousReferences;
                // Old column, or null when none exists, read before it is replaced.
                m_subjectToReferenceValues.TryGetValue(subject, out previousReferences);
                m_subjectToReferenceValues[subject] = new ConcurrentDictionary<ReferenceType, ValueType>(referenceIndices);
                if (previousReferences != null)
                {
                    foreach (ReferenceType oldReference in previousReferences.Keys.ToList())
                    {
                        IDictionary<SubjectType, ValueType> row;
                        if (!referenceIndices.ContainsKey(oldReference) && m_referenceToSubjectValues.TryGetValue(oldReference, out row))
                        {
                            // Drops this subject from the rows of references the new column no
                            // longer lists.
                            row.Remove(subject);
                        }
                    }
                }
                foreach (KeyValuePair<ReferenceType, ValueType> pair in values)
                {
                    SetReferenceToSubjectValue(pair.Key, subject, pair.Value);
                }
            }
            else
            {
                // Same non-dictionary merge path as in SetReferenceValues.
                base.SetSubjectValues(subject, values);
            }
        }

        public override bool TryGetValue(ReferenceType reference, SubjectType subject, out ValueType value)
        {
            // Uses the row map only; value is left at default when either lookup fails.
            value = default(ValueType);
            IDictionary<SubjectType, ValueType> subjects;
            if (!m_referenceToSubjectValues.TryGetValue(reference, out subjects))
            {
                return false;
            }
            if (!subjects.TryGetValue(subject, out value))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The live inner dictionary is returned, not a copy, so it reflects later writes to the
        /// row; an absent row gives an empty array.
        /// </summary>
        public override IEnumerable<KeyValuePair<SubjectType, ValueType>> GetReferenceValues(ReferenceType reference)
        {
            IDictionary<SubjectType, ValueType> subjects;
            if (!m_referenceToSubjectValues.TryGetValue(reference, out subjects))
            {
                return new KeyValuePair<SubjectType, ValueType>[0];
            }
            else
            {
                return subjects;
            }
        }

        public override IEnumerable<KeyValuePair<ReferenceType, ValueType>> GetSubjectValues(SubjectType subject)
        {
            IDictionary<ReferenceType, ValueType> references;
            if (!m_subjectToReferenceValues.TryGetValue(subject, out references))
            {
                return new KeyValuePair<ReferenceType, ValueType>[0];
            }
            else
            {
                return references;
            }
        }
    }
}
