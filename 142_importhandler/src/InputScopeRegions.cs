/*
 * Enumerates the pixel regions to read for one import scope, each as an InputPixelRegion bound to
 * the given import definition. GetEnumerator picks the iterator from the scope's isSparseFile
 * flag. For sparse files it wraps the scope's own region list. Otherwise it builds one full-size
 * region per plane and time point. Every call returns a new iterator, so separate enumerations do
 * not share position.
 */
#region Using directives

using calnera.browser.importexport;
using calnera.MediaHandler;
using importexportcore.util;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace importhandler
{


  public class InputScopeRegions : IEnumerable<InputPixelRegion>
  {
    private ImportScopeInfo m_scopeInfo;
    private ImportExportDefinition m_ied;


    public InputScopeRegions(ImportScopeInfo importScopeInfo, ImportExportDefinition ied)
    {
      m_scopeInfo = importScopeInfo;
      m_ied = ied;
    }

    public IEnumerator<InputPixelRegion> GetEnumerator()
    {
      // The cast on the first branch gives the conditional a common type, since the two iterator
      // classes are unrelated apart from the interface.
      return m_scopeInfo.isSparseFile
        ? (IEnumerator<InputPixelRegion>) new SparseFileRegionIterator(m_scopeInfo, m_ied)
        : new DefaultIterator(m_scopeInfo, m_ied);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return m_scopeInfo.isSparseFile
        ? (IEnumerator) new SparseFileRegionIterator(m_scopeInfo, m_ied)
        : new DefaultIterator(m_scopeInfo, m_ied);
    }



    /// <summary>
    /// Walks planes inside frames. With 2 planes and 2 frames it yields (T0,Z0), (T0,Z1), (T1,Z0),
    /// (T1,Z1), then stops.
    /// </summary>
    private class DefaultIterator : IEnumerator<InputPixelRegion>
    {
      private int m_frame;
      private int m_plane;
      private ImportScopeInfo m_scopeInfo;
      private ImportExportDefinition m_ied;


      public DefaultIterator(ImportScopeInfo scopeInfo, ImportExportDefinition ied)
      {
        m_frame = 0;
        // Starting at -1 makes the first MoveNext land on plane 0, as IEnumerator requires that
        // Current is read only after MoveNext.
        m_plane = -1;
        m_scopeInfo = scopeInfo;
        m_ied = ied;
      }

      public void Dispose()
      {
      }

      public InputPixelRegion Current => GetCurrent();

      object IEnumerator.Current => GetCurrent();

      /// <summary>
      /// When planes remain in the current frame, the plane index advances. Otherwise the iterator
      /// moves to plane 0 of the next frame, or returns false after the last frame.
      /// </summary>
      public bool MoveNext()
      {
        if (m_plane < m_scopeInfo.planes - 1)
        {
          m_plane++;
        }
        else
        {
          if (m_frame >= m_scopeInfo.frames - 1)
          {
            return false;
          }
          m_frame++;
          m_plane = 0;
        }
        return true;
      }

      public void Reset()
      {
        m_frame = 0;
        m_plane = -1;
      }

      /// <summary>
      /// Builds a new region on every read of Current, so two reads give distinct but equal
      /// objects. X, Y, width and height always cover the scope's whole area.
      /// </summary>
      private InputPixelRegion GetCurrent()
      {
        InputPixelRegion current = new InputPixelRegion(m_ied);
        current.X = m_scopeInfo.x;
        current.Y = m_scopeInfo.y;
        current.Width = m_scopeInfo.width;
        current.Height = m_scopeInfo.height;

        current.Z = m_plane;
        current.T = m_frame;
        current.Scope = m_scopeInfo.scope;
        current.Channels = SingleFileImport.ToArray(0, m_scopeInfo.channels);
        current.Transform = null;

        return current;
      }
    }


    /// <summary>
    /// Passes the sparse file's own regions through, with their position, channels and transform.
    /// </summary>
    private class SparseFileRegionIterator : IEnumerator<InputPixelRegion>
    {
      private IEnumerator<SparseFileRegion> m_wrapped;
      private ImportExportDefinition m_ied;


      public SparseFileRegionIterator(ImportScopeInfo scopeInfo, ImportExportDefinition ied)
      {
        m_wrapped = ((IEnumerable<SparseFileRegion>) scopeInfo.Regions).GetEnumerator();
        m_ied = ied;
      }


      public InputPixelRegion Current => GetCurrent();

      object IEnumerator.Current => GetCurrent();

      public void Dispose()
      {
        m_wrapped.Dispose();
      }

      public bool MoveNext()
      {
        // Skips any wrapped region whose width or height is zero or negative. The loop ends either
        // on a usable region or when the wrapped sequence runs out.
        do
        {
          if (!m_wrapped.MoveNext())
          {
            return false;
          }
        } while (Current.Width <= 0 || Current.Height <= 0);
        return true;
      }

      public void Reset()
      {
        m_wrapped.Reset();
      }

      private InputPixelRegion GetCurrent()
      {
        SparseFileRegion sfRegion = m_wrapped.Current;
        InputPixelRegion current = new InputPixelRegion(m_ied);
        current.X = sfRegion.X;
        current.Y = sfRegion.Y;
        current.Width = sfRegion.Width;
        current.Height = sfRegion.Height;

        current.Z = sfRegion.Z;
        current.T = sfRegion.T;
        current.Scope = sfRegion.Scope;
        current.Channels = sfRegion.Channels;
        current.Transform = sfRegion.Transform;

        return current;
      }
    }
  }
}
