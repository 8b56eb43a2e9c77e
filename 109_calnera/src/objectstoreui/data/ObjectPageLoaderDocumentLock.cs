/*
 * Reference-counted holder for a reader-only document lock, acquired on construction. The lock is
 * released once, after release has been requested and no page still holds a reference. Callers
 * pair IncrementRef and DecrementRef around each use, and RequestRelease ends the holder's life.
 */
using calnera.browser;
using calnera.objectstore;

namespace calnera.objectstoreui.data;

internal class ObjectPageLoaderDocumentLock
{
  private readonly object m_syncRoot = new();
  /// <summary>
  /// Number of pages currently reading through this holder.
  /// </summary>
  private int m_refCount;
  private bool m_releaseRequested;
  private DocumentLock? m_documentLock;

  public ObjectPageLoaderDocumentLock(Document document, IObjectStoreFactory factory)
  {
    Document = document;
    Factory = factory;
    m_documentLock = new DocumentLock(document)
    {
      Label = "Object Dialog Page Loader",
      ReaderOnly = true
    };
    m_documentLock.Acquire();
  }

  public void IncrementRef()
  {
    lock (m_syncRoot)
    {
      m_refCount++;
    }
  }

  public void DecrementRef()
  {
    lock (m_syncRoot)
    {
      // Release happens only at the drop to zero after a request; without a request the count just
      // goes down.
      if (--m_refCount == 0 && m_releaseRequested)
      {
        InternalRelease();
      }
    }
  }

  public void RequestRelease()
  {
    lock (m_syncRoot)
    {
      if (m_refCount == 0)
      {
        InternalRelease();
      }
      else
      {
        m_releaseRequested = true;
      }
    }
  }

  public Document Document { get; private set; }
  public IObjectStoreFactory Factory { get; private set; }

  private void InternalRelease()
  {
    // Nulling the lock makes any later release call a no-op.
    if (m_documentLock != null)
    {
      m_documentLock.Release();
      m_documentLock = null;
    }
  }
}
