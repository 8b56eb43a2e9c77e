/*
 * Records a current time point and the set of loaded object ids.
 */
using System.Collections.Generic;

namespace calnera.eveviewer.geometry.Objects.Storage
{
    internal class ObjectStorageState
    {
        public int CurrentT;
        public ISet<long> Loaded;
    }
}
