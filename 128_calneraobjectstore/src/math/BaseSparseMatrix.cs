/*
 * Abstract base for a sparse matrix whose row keys and column keys are two sequences given at
 * construction. It answers key-to-position and position-to-key questions by walking those
 * sequences. All cell storage is left to subclasses through two parallel sets of abstract members:
 * one set takes keys, the other takes zero-based positions in References and Subjects. The
 * HasValues checks are built on the subclasses' Get*Values results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

namespace calnera.objectstore.math
{
    // the sparse matrix class has 'References' as rows and 'Subjects' as columns in the matrix.
    internal abstract class BaseSparseMatrix<ReferenceType, SubjectType, ValueType> : ISparseMatrix<ReferenceType, SubjectType, ValueType>
    {
        public IEnumerable<ReferenceType> References { get; private set; }
        public IEnumerable<SubjectType> Subjects { get; private set; }

        public bool IsSameSet
        {
            get
            {
                // Compares the two sequences by object identity, so it is true only when the
                // constructor was handed one instance for both; two distinct collections with
                // equal contents give false.
                return (object)References == (object)Subjects;
            }
        }

        public virtual int ReferenceCount
        {
            get
            {
                // Computed on each read; LINQ's Count takes the count directly from a collection
                // type that exposes one and otherwise walks the whole sequence.
                return References.Count();
            }
        }

        public virtual int SubjectCount
        {
            get
            {
                return Subjects.Count();
            }
        }

        protected BaseSparseMatrix(IEnumerable<ReferenceType> references, IEnumerable<SubjectType> subjects)
        {
            // The sequences are stored as passed, with no copy, so later changes to the caller's
            // collections change the matrix's keys and positions.
            References = references;
            Subjects = subjects;
        }

        public virtual ReferenceType GetReference(int index)
        {
            return References.ElementAt(index);
        }

        public virtual SubjectType GetSubject(int index)
        {
            return Subjects.ElementAt(index);
        }

        /// <summary>
        /// Linear scan with Equals that returns the position of the first matching element, so with
        /// duplicates the later ones are never found; e.g. References [a, b, c] and b give 1, and a
        /// missing key gives -1.
        /// </summary>
        public virtual int IndexOfReference(ReferenceType reference)
        {
            int index = 0;
            foreach (var r in References)
            {
                if (r.Equals(reference))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        public virtual int IndexOfSubject(SubjectType subject)
        {
            int index = 0;
            foreach (var s in Subjects)
            {
                if (s.Equals(subject))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        public abstract void SetValue(ReferenceType reference, SubjectType subject, ValueType value);

        public abstract void SetReferenceValues(ReferenceType reference, IEnumerable<KeyValuePair<SubjectType, ValueType>> values);

        public abstract void SetSubjectValues(SubjectType subject, IEnumerable<KeyValuePair<ReferenceType, ValueType>> values);

        public abstract bool TryGetValue(ReferenceType reference, SubjectType subject, out ValueType value);

        public abstract IEnumerable<KeyValuePair<SubjectType, ValueType>> GetReferenceValues(ReferenceType reference);

        public abstract IEnumerable<KeyValuePair<ReferenceType, ValueType>> GetSubjectValues(SubjectType subject);

        public virtual bool HasValuesForReference(ReferenceType reference)
        {
            // True when the subclass's row for this key yields at least one pair; Any stops after
            // the first.
            return GetReferenceValues(reference).Any();
        }

        public virtual bool HasValuesForSubject(SubjectType subject)
        {
            return GetSubjectValues(subject).Any();
        }

        public abstract void SetValue(int referenceIndex, int subjectIndex, ValueType value);

        public abstract void SetReferenceValues(int referenceIndex, IEnumerable<KeyValuePair<int, ValueType>> values);

        public abstract void SetSubjectValues(int subjectIndex, IEnumerable<KeyValuePair<int, ValueType>> values);

        public abstract bool TryGetValue(int referenceIndex, int subjectIndex, out ValueType value);

        public abstract IEnumerable<KeyValuePair<int, ValueType>> GetReferenceValues(int referenceIndex);

        public abstract IEnumerable<KeyValuePair<int, ValueType>> GetSubjectValues(int subjectIndex);

        public virtual bool HasValuesForReference(int referenceIndex)
        {
            return GetReferenceValues(referenceIndex).Any();
        }

        public virtual bool HasValuesForSubject(int subjectIndex)
        {
            return GetSubjectValues(subjectIndex).Any();
        }
    }
}
