/*
 * Provides aggregation storage backed by an SQLite file. Create opens an object store factory on
 * the file and passes that factory's aggregation store factory to the base class. The object store
 * factory is kept so that disposing can close and dispose it after the base class has released its
 * commands.
 */
using calnera.objectstore;
using calnera.objectstore.sqlite;
using calnera.objectstore.aggregation;

namespace calnera.analysisoperations.aggregatefeatures;

class FileAggregationStorage : AggregationStorage
{
    private readonly IObjectStoreFactory m_objectStoreFactory;

    private FileAggregationStorage(IObjectStoreFactory objectStoreFactory) 
        : base(objectStoreFactory.GetAggregationStoreFactory())
    {
        m_objectStoreFactory = objectStoreFactory;
    }
    public static FileAggregationStorage Create(string filename)
    {
        var objectStoreFactory = ObjectStoreFactory.FromSQLiteFile(filename);
        return new FileAggregationStorage(objectStoreFactory);
    }

    public override void RaiseAggregationStoreChanged(calnera.ImageAbstraction.IDocument document, long aggregationRunId, long regionId)
    {
         // do nothing here as we do not have valid aggregation ids
    }

    #region IDisposable
    protected override void Dispose(bool disposing)
    {
        // The base disposes its commands first, before the factory they came from is closed.
        base.Dispose(disposing);

        if (disposing)
        {
            m_objectStoreFactory.Close(true);
            m_objectStoreFactory.Dispose();
        }
    }
    #endregion IDisposable
}
