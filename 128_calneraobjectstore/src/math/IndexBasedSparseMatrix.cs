/*
 * Sparse matrix base whose reference and subject collections must be lists, so positions can be
 * read and found directly. Key-based members turn keys into positions with IList.IndexOf and pass
 * them to the index-based members, which subclasses store under. Key-based reads map the returned
 * positions back to keys through GetSubject or GetReference. A key not in its list becomes -1 and
 * is passed on as a position unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.math
{
    internal abstract class IndexBasedSparseMatrix<ReferenceType, SubjectType, ValueType> : BaseSparseMatrix<ReferenceType, SubjectType, ValueType>
    {
        protected IndexBasedSparseMatrix(IList<ReferenceType> references, IList<SubjectType> subjects)
            : base(references, subjects)
        { }

        /// <summary>
        /// The constructor accepts only IList, and References is set nowhere else, so this cast
        /// returns the list that was passed in.
        /// </summary>
        public IList<ReferenceType> ReferenceList
        {
            get
            {
                return References as IList<ReferenceType>;
            }
        }

        public IList<SubjectType> SubjectList
        {
            get
            {
                return Subjects as IList<SubjectType>;
            }
        }

        public override int ReferenceCount
        {
            get
            {
                return ReferenceList.Count;
            }
        }

        public override int SubjectCount
        {
            get
            {
                return SubjectList.Count;
            }
        }

        public override ReferenceType GetReference(int index)
        {
            return ReferenceList[index];
        }

        public override SubjectType GetSubject(int index)
        {
            return SubjectList[index];
        }

        /// <summary>
        /// Uses the list's own IndexOf, a linear search giving the first match or -1.
        /// </summary>
        public override int IndexOfReference(ReferenceType reference)
        {
            return ReferenceList.IndexOf(reference);
        }

        public override int IndexOfSubject(SubjectType subject)
        {
            return SubjectList.IndexOf(subject);
        }

        public override void SetValue(ReferenceType reference, SubjectType subject, ValueType value)
        {
            SetValue(IndexOfReference(reference), IndexOfSubject(subject), value);
        }

        public override void SetReferenceValues(ReferenceType reference, IEnumerable<KeyValuePair<SubjectType, ValueType>> values)
        {
            // The projected sequence is lazy, so IndexOfSubject runs per pair while the
            // index-based overload enumerates it. Since the projection is not an IDictionary, a
            // subclass's dictionary fast path is skipped, and cells merge into the row instead of
            // replacing it.
            SetReferenceValues(IndexOfReference(reference), values.Select(pair => new KeyValuePair<int, ValueType>(IndexOfSubject(pair.Key), pair.Value)));
        }

        public override void SetSubjectValues(SubjectType subject, IEnumerable<KeyValuePair<ReferenceType, ValueType>> values)
        {
            SetSubjectValues(IndexOfSubject(subject), values.Select(pair => new KeyValuePair<int, ValueType>(IndexOfReference(pair.Key), pair.Value)));
        }

        public override bool TryGetValue(ReferenceType reference, SubjectType subject, out ValueType value)
        {
            return TryGetValue(IndexOfReference(reference), IndexOfSubject(subject), out value);
        }

        public override IEnumerable<KeyValuePair<SubjectType, ValueType>> GetReferenceValues(ReferenceType reference)
        {
            // Lazy projection: GetSubject turns each stored subject position back into its key
            // when enumerated.
            return GetReferenceValues(IndexOfReference(reference)).Select(pair => new KeyValuePair<SubjectType, ValueType>(GetSubject(pair.Key), pair.Value));
        }

        public override IEnumerable<KeyValuePair<ReferenceType, ValueType>> GetSubjectValues(SubjectType subject)
        {
            return GetSubjectValues(IndexOfSubject(subject)).Select(pair => new KeyValuePair<ReferenceType, ValueType>(GetReference(pair.Key), pair.Value));
        }

        /// <summary>
        /// Writes one cell per pair, so cells already in the row but absent from values remain.
        /// </summary>
        public override void SetReferenceValues(int referenceIndex, IEnumerable<KeyValuePair<int, ValueType>> values)
        {
            foreach (KeyValuePair<int, ValueType> pair in values)
            {
                SetValue(referenceIndex, pair.Key, pair.Value);
            }
        }
        public override void SetSubjectValues(int subjectIndex, IEnumerable<KeyValuePair<int, ValueType>> values)
        {
            foreach (KeyValuePair<int, ValueType> pair in values)
            {
                SetValue(pair.Key, subjectIndex, pair.Value);
            }
        }

        /// <summary>
        /// Fallback lookup that scans the whole row for the subject position; cost grows with the
        /// row's size.
        /// </summary>
        public override bool TryGetValue(int referenceIndex, int subjectIndex, out ValueType value)
        {
            value = default(ValueType);
            foreach (var pair in GetReferenceValues(referenceIndex))
            {
                if (pair.Key == subjectIndex)
                {
                    value = pair.Value;
                    return true;
                }
            }
            return false;
        }
    }
}
