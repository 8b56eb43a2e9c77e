/*
 * Declares the contract for a data transformation. It exposes a description and a source document,
 * and takes a source range, a result subset, a target document and a target scope through setters.
 * It offers three validation checks that each return a bool and take a StringBuilder named error.
 * It also fills an audit trail entry, computes a scope description from the range, and runs under
 * a progress monitor. The interface itself imposes no order on these calls.
 */
using calnera.browser;
using calnera.ImageAbstraction;

using calnera.data.transformation.geometry;
using System.Text;

namespace calnera.data.transformation
{
    public interface DataTransformation
    {
        string Description
        {
            get;
        }

        Document SourceDocument
        {
            get;
        }

        bool equalsTransformation(DataTransformation transformation);

        void setTransformationRange(DataTransformationRange sourceRange);

        void setTransformationSubSet(DataTransformationResultSubset subset);

        void setTargetDocument(Document targetDocument);

        void setTargetScope(calnera.ImageAbstraction.IImage5D targetScope);

        bool validateArguments(StringBuilder error);

        bool validateSources(StringBuilder error);

        bool validateParameters(StringBuilder error);

        void fillAuditTrailEntry(imagecore.interop.AuditTrailEntry entry);

        ScopeDescription transformRange();

        void run(IProgressMonitor monitor);
    }
}
