/*
 * Job that negates the given plane's normal once at construction, then in run locks the source
 * document (not for writing) and runs a SectionalPlaneCalculator with the projection info and that
 * plane.
 */
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.math;

namespace projection;

internal class SectionalPlaneCalculatorJob : ProjectionInfoJob
{
    protected Plane3D m_plane;

    public SectionalPlaneCalculatorJob(ProjectionInfo info, Plane3D plane)
        : base(info)
    {
        base.Name = "Create sectional plane";
        m_plane = plane;
        // The flip happens only here, so run always passes the negated plane.
        Vector3D normalVector = m_plane.NormalVector * -1.0;
        m_plane.NormalVector = normalVector;
    }

    public override JobResult run(IProgressMonitor progressMonitor)
    {
        SectionalPlaneCalculator sectionalPlaneCalculator = new SectionalPlaneCalculator();
        sectionalPlaneCalculator.Info = m_info;
        sectionalPlaneCalculator.SectionalPlane = m_plane;
        AcquireDocumentLock(m_info.Document, false);
        return sectionalPlaneCalculator.Run(progressMonitor);
    }
}
