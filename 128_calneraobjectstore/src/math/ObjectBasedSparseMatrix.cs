/*
 * Sparse matrix base whose subclasses store cells by key. Position-based members turn positions
 * into keys with GetReference and GetSubject, then call the key-based members. Position-based
 * reads map keys back with IndexOfSubject or IndexOfReference, each a search through the key
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.math
{
    internal abstract class ObjectBasedSparseMatrix<ReferenceType, SubjectType, ValueType> : BaseSparseMatrix<ReferenceType, SubjectType, ValueType>
    {
        protected ObjectBasedSparseMatrix(IEnumerable<ReferenceType> references, IEnumerable<SubjectType> subjects)
            : base(references, subjects)
        { }

        /// <summary>
        /// Writes one cell per pair, merging into the row; existing cells not in values stay.
        /// </summary>
        public override void SetReferenceValues(ReferenceType reference, IEnumerable<KeyValuePair<SubjectType, ValueType>> values)
        {
            foreach (KeyValuePair<SubjectType, ValueType> pair in values)
            {
                SetValue(reference, pair.Key, pair.Value);
            }
        }

        public override void SetSubjectValues(SubjectType subject, IEnumerable<KeyValuePair<ReferenceType, ValueType>> values)
        {
            foreach (KeyValuePair<ReferenceType, ValueType> pair in values)
            {
                SetValue(pair.Key, subject, pair.Value);
            }
        }

        /// <summary>
        /// Scans the row with Equals on each subject key;
        /// ConcurrentDictionaryBackedObjectBasedSparseMatrix overrides this with a direct lookup.
        /// </summary>
        public override bool TryGetValue(ReferenceType reference, SubjectType subject, out ValueType value)
        {
            value = default(ValueType);
            foreach(var pair in GetReferenceValues(reference))
            {
                if (pair.Key.Equals(subject))
                {
                    value = pair.Value;
                    return true;
                }
            }
            return false;
        }

        public override void SetValue(int referenceIndex, int subjectIndex, ValueType value)
        {
            // An out-of-range position fails in GetReference or GetSubject before any write
            // happens.
            SetValue(GetReference(referenceIndex), GetSubject(subjectIndex), value);
        }

        public override void SetReferenceValues(int referenceIndex, IEnumerable<KeyValuePair<int, ValueType>> values)
        {
            // The converted sequence is lazy and is not an IDictionary, so the subclass's
            // replace-the-row path is skipped and cells merge pair by pair.
            SetReferenceValues(GetReference(referenceIndex), values.Select(pair => new KeyValuePair<SubjectType, ValueType>(GetSubject(pair.Key), pair.Value)));
        }
        public override void SetSubjectValues(int subjectIndex, IEnumerable<KeyValuePair<int, ValueType>> values)
        {
            SetSubjectValues(GetSubject(subjectIndex), values.Select(pair => new KeyValuePair<ReferenceType, ValueType>(GetReference(pair.Key), pair.Value)));
        }

        public override bool TryGetValue(int referenceIndex, int subjectIndex, out ValueType value)
        {
            return TryGetValue(GetReference(referenceIndex), GetSubject(subjectIndex), out value);
        }

        public override IEnumerable<KeyValuePair<int, ValueType>> GetReferenceValues(int referenceIndex)
        {
            // Each returned pair costs one IndexOfSubject search; a stored key missing from
            // Subjects comes back as -1.
            return GetReferenceValues(GetReference(referenceIndex)).Select(pair => new KeyValuePair<int, ValueType>(IndexOfSubject(pair.Key), pair.Value));
        }
        public override IEnumerable<KeyValuePair<int, ValueType>> GetSubjectValues(int subjectIndex)
        {
            return GetSubjectValues(GetSubject(subjectIndex)).Select(pair => new KeyValuePair<int, ValueType>(IndexOfReference(pair.Key), pair.Value));
        }
    }
}
