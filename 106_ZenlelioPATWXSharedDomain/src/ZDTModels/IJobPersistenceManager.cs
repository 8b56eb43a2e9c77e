/*
 * Stores and restores a queue's complete job list as one snapshot.
 */
using System.Collections.Generic;

namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    public interface IJobPersistenceManager<T> where T: IApplicationJob
    {
         void Save(IList<T> jobs);
         IList<T> Load();
    }
}
