/*
 * Contract for a persisted job queue grouped by application, which ApplicationQueue implements
 * with turn-by-turn serving.
 */
using System.Collections.Generic;

namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    public interface IApplicationQueue<T> where T : IApplicationJob
    {
        void Enqueue(T item);
        T Dequeue();
        T Peek();
        int Count();
        void ResetCounters();
        List<T> GetAllJobs();
        T RemoveFromQueue(T job);
    }
}
