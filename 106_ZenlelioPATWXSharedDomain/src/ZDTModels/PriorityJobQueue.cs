/*
 * Holds one concurrent FIFO queue per priority and serves them in a weighted rotation. The
 * caller's priority and counter, passed by reference, decide which queue is read, and a priority
 * is left once it is empty or has served its quota. Quotas grow geometrically from Low upward, and
 * the rotation runs High, Normal, Low and back to High, where the wrap ends the call with null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    public class PriorityJobQueue<T> : IPriorityJobQueue<T> where T : class, IPriorityJob
    {
        /// <summary>
        /// With the default factor 2, the quotas are Low 1, Normal 2 and High 4; a factor of 3
        /// gives 1, 3 and 9.
        /// </summary>
        private IDictionary<Priority, int> priorityLoopSettings;

        /// <summary>
        /// Every priority gets a queue at construction, so the indexer in Dequeue and Peek finds
        /// one.
        /// </summary>
        private readonly ConcurrentDictionary<Priority, ConcurrentQueue<T>> queuesDictionary = new ConcurrentDictionary<Priority, ConcurrentQueue<T>>();

        public PriorityJobQueue(int priorityLoopIncreaser = 2)
        {
            this.priorityLoopSettings = GetPriorityLoopSettings(priorityLoopIncreaser);
            InitializeQueues();
        }

        public void Enqueue(T item)
        {
            if (!queuesDictionary.ContainsKey(item.Priority))
            {
                queuesDictionary.TryAdd(item.Priority, new ConcurrentQueue<T>());
            }
            queuesDictionary[item.Priority].Enqueue(item);
        }

        /// <summary>
        /// Example: High holds five jobs and Normal one, starting at High with counter 0. Four
        /// calls return High jobs; the fifth sees counter 4 reach the quota, switches to Normal and
        /// returns its job. The sixth passes the empty Normal and Low queues, wraps to High and
        /// returns null although a High job remains, and the next call returns that job.
        /// </summary>
        public T Dequeue(ref Priority priority, ref int counter)
        {
            while (Count() > 0)
            {

            
            var queue = queuesDictionary[priority];

            if (QueueIsEmptyOrPriorityCounterReachedMax(queue, priority, counter))
            {
                counter = 0;
                priority = GetNextPriority(priority);
                if (CurrentPriorityIsFirst(priority)) { return null; }
                continue;
            }

            // A TryDequeue that fails because of a concurrent removal just goes round the loop
            // again.
            if (queue.TryDequeue(out T result))
            {
                counter++;
                return result;
            }
            }

            return null;
        }

        /// <summary>
        /// Same traversal as Dequeue, but it neither takes nor counts the job; it still moves the
        /// cursor past empty or exhausted priorities.
        /// </summary>
        public T Peek(ref Priority priority, ref int counter)
        {
            while (Count() > 0)
            {

            
            var queue = queuesDictionary[priority];
            if (QueueIsEmptyOrPriorityCounterReachedMax(queue, priority, counter))
            {
                counter = 0;
                priority = GetNextPriority(priority);
                if (CurrentPriorityIsFirst(priority)) { return null; }
                continue;
            }
            if (queue.TryPeek(out T result))
            {
                return result;
            }
            }
            return null;
        }

        public int Count()
        {
            int sum = Enum.GetValues(typeof(Priority)).Cast<Priority>().ToList().Where(priority => queuesDictionary.ContainsKey(priority)).Sum(priority => queuesDictionary[priority].Count());
            return sum;
        }

        private bool CurrentPriorityIsFirst(Priority priority)
        {
            // High, with value 0, is the first priority, where a full rotation stops.
            return (int)priority == Enum.GetValues(typeof(Priority)).Cast<int>().Min();
        }

        private bool QueueIsEmptyOrPriorityCounterReachedMax(ConcurrentQueue<T> queue, Priority priority, int counter)
        {
            return queue.IsEmpty || priorityLoopSettings[priority] <= counter;
        }

        private IDictionary<Priority, int> GetPriorityLoopSettings(int priorityLoopIncreaser)
        {
            var priorities = Enum.GetValues(typeof(Priority)).Cast<Priority>().OrderByDescending(i => i).ToList();
            var resultDict = new Dictionary<Priority, int>();
            int currentProprityIncreaser = 1;
            foreach (var priority in priorities)
            {
                resultDict.Add(priority, currentProprityIncreaser);
                currentProprityIncreaser *= priorityLoopIncreaser;
            }
            return resultDict;
        }

        /// <summary>
        /// Uses the value as a list index, so Low, the last priority, wraps to High.
        /// </summary>
        private Priority GetNextPriority(Priority priority)
        {
            var priorities = Enum.GetValues(typeof(Priority)).Cast<Priority>().ToList();
            if (priorities.Count - 1 == (int)priority)
            {
                return priorities[0];
            }
            else
            {
                return priorities[(int)priority + 1];
            }
        }

        private void InitializeQueues()
        {
            foreach (Priority priority in Enum.GetValues(typeof(Priority)).Cast<Priority>().ToList())
            {
                queuesDictionary.TryAdd(priority, new ConcurrentQueue<T>());
            }
        }

        /// <summary>
        /// Returns a snapshot list; each queue keeps its own order, but the priorities come in
        /// ConcurrentDictionary enumeration order, which is unspecified.
        /// </summary>
        public IList<T> Jobs()
        {
            return queuesDictionary.Values.SelectMany(v => v).ToList();
        }

        /// <summary>
        /// Linear scan that compares each job using its Equals.
        /// </summary>
        public bool ContainsJob(T item)
        {
            var jobs = Jobs();
            bool result = false;
            foreach (var job in jobs)
            {
                 result = job.Equals( item); 
                if (result) { break; }
            }
            return result;
        }
    }
}
