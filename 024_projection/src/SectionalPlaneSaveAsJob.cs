/*
 * Sectional-plane job that chooses where the result goes: a new scope in the source document, an
 * existing scope by id, or a new file. Each factory passes exactly one of file name, scope id or
 * scope name to the private constructor. run turns that choice into a target document and storage,
 * delegates the calculation to the base job, then saves any separate document it created.
 */
using calnera;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.math;

namespace projection;

internal class SectionalPlaneSaveAsJob : SectionalPlaneCalculatorJob
{
    private string m_targetFileName;

    private string m_targetScopeId;

    private string m_targetScopeName;

    public static SectionalPlaneSaveAsJob NewScope(ProjectionInfo info, Plane3D plane, string scopeName)
    {
        return new SectionalPlaneSaveAsJob(info, plane, null, null, scopeName);
    }

    public static SectionalPlaneSaveAsJob ExistingScope(ProjectionInfo info, Plane3D plane, string scopeId)
    {
        return new SectionalPlaneSaveAsJob(info, plane, null, scopeId, null);
    }

    public static SectionalPlaneSaveAsJob NewFile(ProjectionInfo info, Plane3D plane, string fileName)
    {
        return new SectionalPlaneSaveAsJob(info, plane, fileName, null, null);
    }

    public override JobResult run(IProgressMonitor progressMonitor)
    {
        global::calnera.browser.Document document;
        // No file name: write into the source document, using m_targetScopeId or m_targetScopeName
        // as given.
        if (m_targetFileName == null)
        {
            document = m_info.Document;
        }
        else
        {
            // A new file gets one scope whose channel count and pixel type copy the source; its
            // fixed id becomes the target scope id.
            ScopeDescription scopeDescription = new ScopeDescription
            {
                Id = "sectionalplane",
                Channels = m_info.SourceChannels.Length,
                PixelType = m_info.SourceScope.PixelType
            };
            StackDescription stackDescription = new StackDescription();
            stackDescription.Scopes.Add(scopeDescription);
            string imageFileName = m_targetFileName;
            document = Browser.DocumentHandler.createDocument(imageFileName, stackDescription);
            m_targetScopeId = "sectionalplane";
        }
        // A null document ends the job with Error before any lock is taken or storage is created.
        if ((object)document == null)
        {
            return JobResult.Error;
        }
        // The target document is locked for writing too, since it can differ from the source
        // locked in base.run.
        AcquireDocumentLock(document, true);
        m_info.TargetStorage = ProjectionStorage.CreateStorage(document, m_targetScopeId, m_targetScopeName);
        JobResult result = base.run(progressMonitor);
        // Only a newly created file is saved, and the save runs whatever base.run returned,
        // including Cancel.
        if (!ReferenceEquals(document, m_info.Document))
        {
            Browser.ExecuteCommand(Browser.CommandFactory.getSaveFileCommand(document));
        }
        return result;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    public override bool belongsTo(object family)
    {
        return false;
    }

    private SectionalPlaneSaveAsJob(ProjectionInfo info, Plane3D plane, string targetFileName, string targetScopeId, string targetScopeName)
        : base(info, plane)
    {
        m_targetFileName = targetFileName;
        m_targetScopeId = targetScopeId;
        m_targetScopeName = targetScopeName;
    }
}
