/*
 * Abstract unit of feature copying: Run copies its values from one source object to one target
 * object.
 */
using System.Collections.Immutable;

using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.analysisoperations.util
{
  internal abstract class CopyTask
  {
    public abstract int GetFeatureCount();
    public abstract void Run(long sourceObjectId, long targetObjectId);
  }
}
