/*
 * A factory for sparse matrices over reference and subject lists. The IndexBased flag selects the
 * index-based concurrent-dictionary implementation; otherwise the object-based one is built, and
 * other flags have no effect here.
 */
using System;
using System.Collections.Generic;

namespace calnera.objectstore.math
{
    public static class SparseMatrixCreator
    {
        public static ISparseMatrix<ReferenceType, SubjectType, ValueType> CreateMatrix<ReferenceType, SubjectType, ValueType>(
            IList<ReferenceType> references, IList<SubjectType> subjects, SparseMatrixCreationProperties creation = SparseMatrixCreationProperties.None)
        {
            // HasFlag is also true when IndexBased is combined with other flags.
            if (creation.HasFlag(SparseMatrixCreationProperties.IndexBased))
            {
                return new ConcurrentDictionaryBackedIndexBasedSparseMatrix<ReferenceType, SubjectType, ValueType>(references, subjects);
            }
            else
            {
                return new ConcurrentDictionaryBackedObjectBasedSparseMatrix<ReferenceType, SubjectType, ValueType>(references, subjects);
            }
        }
    }
}
