/*
 * Declares a sparse table that maps a reference and a subject to a value, plus flags describing
 * how such a table is built. Each entry can be addressed either by the reference and subject
 * objects or by their integer positions. IndexOfReference, IndexOfSubject, GetReference and
 * GetSubject convert between those two forms. Values are set singly or a whole row or column at a
 * time, read with the TryGetValue pattern, and walked per reference or per subject as key-value
 * pairs.
 */
using System.Collections.Generic;

namespace calnera.objectstore.math;

[Flags]
public enum SparseMatrixCreationProperties
{
    /// <summary>
    /// Each value is a single bit, so values combine. Bit 3, value 8, is left unassigned between
    /// ManyReferencesToOneSubject and IndexBased.
    /// </summary>
    None = 0,
    OneReferenceToOneSubject = 1 << 0,
    OneReferenceToManySubjects = 1 << 1,
    ManyReferencesToOneSubject = 1 << 2,
    IndexBased = 1 << 4,
    SubjectBased = 1 << 5,
    IndividualValues = 1 << 6,
    MultiThreaded = 1 << 7,
    SkipOpposites = 1 << 8
}

public interface ISparseMatrix<ReferenceType, SubjectType, ValueType>
{
    IEnumerable<ReferenceType> References { get; }
    IEnumerable<SubjectType> Subjects { get; }
    bool IsSameSet { get; }
    int ReferenceCount { get; }
    int SubjectCount { get; }

    ReferenceType GetReference(int index);
    SubjectType GetSubject(int index);

    int IndexOfReference(ReferenceType reference);
    int IndexOfSubject(SubjectType subject);

    void SetValue(ReferenceType reference, SubjectType subject, ValueType value);
    void SetReferenceValues(ReferenceType reference, IEnumerable<KeyValuePair<SubjectType, ValueType>> values);
    void SetSubjectValues(SubjectType subject, IEnumerable<KeyValuePair<ReferenceType, ValueType>> values);

    bool TryGetValue(ReferenceType reference, SubjectType subject, out ValueType value);

    bool HasValuesForReference(ReferenceType reference);
    bool HasValuesForSubject(SubjectType subject);

    IEnumerable<KeyValuePair<SubjectType, ValueType>> GetReferenceValues(ReferenceType reference);
    IEnumerable<KeyValuePair<ReferenceType, ValueType>> GetSubjectValues(SubjectType subject);

    // Index based operations
    void SetValue(int referenceIndex, int subjectIndex, ValueType value);
    void SetReferenceValues(int referenceIndex, IEnumerable<KeyValuePair<int, ValueType>> values);
    void SetSubjectValues(int subjectIndex, IEnumerable<KeyValuePair<int, ValueType>> values);

    bool TryGetValue(int referenceIndex, int subjectIndex, out ValueType value);

    bool HasValuesForReference(int referenceIndex);
    bool HasValuesForSubject(int subjectIndex);

    IEnumerable<KeyValuePair<int, ValueType>> GetReferenceValues(int referenceIndex);
    IEnumerable<KeyValuePair<int, ValueType>> GetSubjectValues(int subjectIndex);
}
