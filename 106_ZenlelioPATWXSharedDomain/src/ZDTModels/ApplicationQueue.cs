/*
 * Keeps one PriorityJobQueue per application id and serves the applications in turn: each Dequeue
 * takes one job from the application at currentIndex, moves to the next application and restarts
 * priority selection at High. The priority and counter fields are passed by reference into the
 * per-application queue, which advances them as it skips empty or exhausted priorities. Every
 * change, and every successful Peek, rewrites the full job list through the persistence manager,
 * and the constructor reloads that list. Public operations other than ResetCounters lock
 * queueLock, which is reentrant, so the nested locked calls do not deadlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.PA.TWX.Shared.Domain.ZDTModels;

namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    public class ApplicationQueue<T> : IApplicationQueue<T> where T : class, IApplicationJob
    {
        private readonly IJobPersistenceManager<T> persistenceManager;

        /// <summary>
        /// Position of the application being served, counted in the sorted key order of
        /// applicationQueues; adding a new application id shifts the keys that follow it, and
        /// Enqueue moves the index along with them.
        /// </summary>
        private int currentIndex = 0;
        /// <summary>
        /// Shared priority cursor, handed by reference to whichever application queue is served;
        /// ResetCounters sets it back to High and 0 after each Dequeue.
        /// </summary>
        private int currentPriorityCounter = 0;
        private Priority currentPriority;

        /// <summary>
        /// Sorted by application id, so index positions follow key order rather than arrival order.
        /// </summary>
        private readonly SortedDictionary<string, IPriorityJobQueue<T>> applicationQueues = new SortedDictionary<string, IPriorityJobQueue<T>>();
        private readonly object queueLock = new object();

        public ApplicationQueue(IJobPersistenceManager<T> persistenceManager)
        {
            this.persistenceManager = persistenceManager;
            Initialize();
        }

        public void Enqueue(T item)
        {
            lock (queueLock)
            {
                // Example: ids b and c exist and currentIndex is 1, serving c. Adding a finds zero
                // keys before it, and 0 ≤ 1, so the index becomes 2 and still points at c. Adding
                // d finds two keys before it and leaves the index alone.
                if (!applicationQueues.ContainsKey(item.ApplicationId))
                {
                    applicationQueues.Add(item.ApplicationId, new PriorityJobQueue<T>());
                    // A new id sorted at or before the application being served shifts it one
                    // place on, so the index follows it.
                    if (applicationQueues.Count > 1 && applicationQueues.Keys.TakeWhile(k => k != item.ApplicationId).Count() <= currentIndex) { currentIndex++; }
                }
                // A job already present, by the job's Equals, is ignored and not saved again;
                // otherwise the whole list is persisted after each enqueue.
                if (!applicationQueues[item.ApplicationId].ContainsJob(item))
                {
                    applicationQueues[item.ApplicationId].Enqueue(item);
                    persistenceManager.Save(GetAllJobs());
                }
            }
        }

        public T Dequeue()
        {
            lock (queueLock)
            {
                // If the application at currentIndex has no jobs while others do, its queue
                // returns null and the index still advances. Peek, by contrast, first moves the
                // index to an application that has a job.
                if (Count() > 0)
                {
                    var result = GetApplicationQueue(currentIndex).Dequeue(ref currentPriority, ref currentPriorityCounter);
                    persistenceManager.Save(GetAllJobs());
                    currentIndex++;
                    ResetCounters();
                    // Wraps after the last application: with three ids the last index is 2, so 3
                    // goes back to 0.
                    if (currentIndex > ApplicationsIdsAmount()) { currentIndex = 0; }
                    return result;
                }
                return null;
            }
        }
        /// <summary>
        /// Removes a job from the queue.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        /// <exception cref="InvalidJobRemovalException">Thrown if trying to remove a job that is not in the head position of the queue.</exception>
        public T RemoveFromQueue(T job)
        {
            lock (queueLock)
            {

                if (Count() > 0)
                {
                    // Succeeds only for the job at the head of the current application under the
                    // current priority cursor, and then removes it through Dequeue; any other job,
                    // or an empty queue, throws InvalidJobRemovalException.
                    if (GetApplicationQueue(currentIndex).Peek(ref currentPriority, ref currentPriorityCounter).Equals(job))
                    {
                        var result = Dequeue();
                        return result;
                    }
                    else
                    {
                        throw new InvalidJobRemovalException("Tried to remove invalid job from queue.");
                    }
                }
                else
                {
                    throw new InvalidJobRemovalException("Tried to remove invalid job from queue.");
                }
            }
        }

        public T Peek()
        {
            lock (queueLock)
            {
                // Skips applications whose queue yields null, wrapping at the end, and leaves
                // currentIndex on the application that has a job, so a following Dequeue or
                // RemoveFromQueue serves that same job.
                while (Count() > 0)
                {
                    var result = GetApplicationQueue(currentIndex).Peek(ref currentPriority, ref currentPriorityCounter);

                    if (result == null)
                    {
                        currentIndex++;
                        if(currentIndex > ApplicationsIdsAmount()) { currentIndex = 0; }
                    }
                    else
                    {
                        persistenceManager.Save(GetAllJobs());
                        return result;
                    }
                }

                return null;
            }
        }

        public int Count()
        {
            lock (queueLock)
            {
                return this.applicationQueues.Sum(i => i.Value.Count());
            }

        }

        public void ResetCounters()
        {
            this.currentPriority = Priority.High;
            this.currentPriorityCounter = 0;
        }

        /// <summary>
        /// Flattens the jobs in application key order; this is the list that gets persisted and
        /// that the constructor reloads.
        /// </summary>
        public List<T> GetAllJobs()
        {
            lock (queueLock)
            {
                return applicationQueues.Values.SelectMany(i => i.Jobs()).ToList();
            }

        }

        /// <summary>
        /// Returns the last valid index, that is the count minus one.
        /// </summary>
        private int ApplicationsIdsAmount()
        {
            lock (queueLock)
            {
                return applicationQueues.Count - 1;
            }

        }

        /// <summary>
        /// ElementAt walks the sorted values, so each call takes time in proportion to the number
        /// of applications.
        /// </summary>
        private IPriorityJobQueue<T> GetApplicationQueue(int index)
        {
            lock (queueLock)
            {
                return this.applicationQueues.Values.ElementAt(index);
            }
        }

        /// <summary>
        /// Runs from the constructor without locking or duplicate checks and saves nothing; each
        /// loaded job goes straight into its application's queue.
        /// </summary>
        private void Initialize()
        {
            foreach (T item in this.persistenceManager.Load())
            {
                if (!applicationQueues.ContainsKey(item.ApplicationId))
                {
                    applicationQueues.Add(item.ApplicationId, new PriorityJobQueue<T>());
                }
                applicationQueues[item.ApplicationId].Enqueue(item);
            }
        }
    }
}
