/*
 * Runs a sequence of migration steps in one transaction, so they commit together or, on any
 * exception, roll back together before the exception is rethrown.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace calnera.objectstore.sqlite.database;

internal class MigrationStepGroup : IMigrationStep
{
    private readonly List<IMigrationStep> m_steps;

    public MigrationStepGroup(IEnumerable<IMigrationStep> steps) =>
        m_steps = steps as List<IMigrationStep> ?? steps.ToList();

    /// <summary>
    /// The group reports the last step's version, so step order matters, and an empty group throws
    /// here.
    /// </summary>
    public string Version => m_steps.Last().Version;
    public bool Required => m_steps.Any(x => x.Required);

    public void Execute(DbConnection db)
    {
        var trans = db.BeginTransaction();
        try
        {
            foreach (var step in m_steps)
                step.Execute(db);

            trans.Commit();
        }
        catch
        {
            trans.Rollback();
            throw;
        }
        finally
        {
            trans.Dispose();
        }
    }
}
