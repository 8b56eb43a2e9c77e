/*
 * Per-application priority queue; Dequeue and Peek take the caller's priority cursor by reference
 * and advance it as they skip priorities.
 */
using System.Collections.Generic;

namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    public interface IPriorityJobQueue<T> where T : IPriorityJob
    {
        void Enqueue(T item);
        T Dequeue(ref Priority priority, ref int counter);
        T Peek(ref Priority priority, ref int counter);
        int Count();
        IList<T> Jobs();
        bool ContainsJob(T item);
    }
}
