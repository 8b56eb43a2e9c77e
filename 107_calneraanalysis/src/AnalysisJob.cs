/*
 * Base for a named job whose Run reports to a progress monitor and returns an AnalysisJobResult.
 */
using calnera.analysis.runner;
using calnera.analysis.impl;
using calnera.analysis.core;
using calnera.ImageAbstraction;

namespace calnera.analysis;

public abstract class AnalysisJob
{
    public abstract AnalysisJobResult Run(IProgressMonitor monitor);

    public string Name { get; init; }
}
