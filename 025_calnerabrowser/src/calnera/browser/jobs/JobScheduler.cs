using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;

namespace calnera.browser.jobs
{
    /// <summary>
    /// The job manager: each job runs on a background thread of its own; a job whose scheduling
    /// rule conflicts with a running job (or with a job queued before it) waits in the queue.
    /// </summary>
    public class JobScheduler : IJobManager
    {
        private static readonly ILogger s_log = LogManager.GetLogger(typeof(JobScheduler));

        private class Entry
        {
            public Entry(Job job, JobSchedulingFlags flags)
            {
                Job = job;
                Flags = flags;
            }

            public Job Job { get; }
            public JobSchedulingFlags Flags { get; }
            public ManualResetEventSlim Done { get; } = new ManualResetEventSlim(false);
            public List<IJobProgressProvider> Providers { get; } = new List<IJobProgressProvider>();
        }

        private readonly object m_lock = new object();
        private readonly List<Entry> m_queue = new List<Entry>();
        private readonly List<Entry> m_running = new List<Entry>();
        private readonly Dictionary<Job, List<IJobProgressProvider>> m_jobProviders = new Dictionary<Job, List<IJobProgressProvider>>();
        private readonly List<KeyValuePair<object, IJobProgressProvider>> m_familyProviders = new List<KeyValuePair<object, IJobProgressProvider>>();

        public event JobChangedEventHandler JobChanged;

        public void schedule(Job job)
        {
            schedule(job, JobSchedulingFlags.None);
        }

        public void schedule(Job job, JobSchedulingFlags flags)
        {
            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            var discarded = new List<Entry>();
            lock (m_lock)
            {
                // A job that is queued or running already stays as it is.
                if (Find(job) != null)
                {
                    return;
                }
                job.Reset();
                if ((flags & JobSchedulingFlags.RemoveFamily) != 0)
                {
                    discarded.AddRange(m_queue.Where(e => e.Job.GetType() == job.GetType()));
                    m_queue.RemoveAll(discarded.Contains);
                }
            }

            foreach (Entry e in discarded)
            {
                Discard(e);
            }
            // The job is Queued before it can start, so its state changes come in order.
            job.ManagerChanged = OnJobChanged;
            job.SetState(JobState.Queued, flags);

            var entry = new Entry(job, flags);
            lock (m_lock)
            {
                if (Find(job) != null)
                {
                    return;
                }
                if ((flags & JobSchedulingFlags.HighPriority) != 0)
                {
                    m_queue.Insert(0, entry);
                }
                else
                {
                    m_queue.Add(entry);
                }
            }
            StartReadyJobs();

            if ((flags & JobSchedulingFlags.Wait) != 0)
            {
                WaitFor(entry);
            }
        }

        public void cancelJob(Job job)
        {
            Cancel(e => e.Job == job);
        }

        public void cancelFamily(object family)
        {
            Cancel(e => e.Job.belongsTo(family));
        }

        public void cancelJobs(ISchedulingRule rule)
        {
            Cancel(e => rule != null && ReferenceEquals(e.Job.Rule, rule));
        }

        public IEnumerable<Job> getAllJobs()
        {
            lock (m_lock)
            {
                return m_running.Concat(m_queue).Select(e => e.Job).ToList();
            }
        }

        public void registerProgressProvider(IJobProgressProvider provider, Job job)
        {
            Entry running;
            lock (m_lock)
            {
                running = m_running.FirstOrDefault(e => e.Job == job);
                if (running == null)
                {
                    if (!m_jobProviders.TryGetValue(job, out List<IJobProgressProvider> providers))
                    {
                        providers = new List<IJobProgressProvider>();
                        m_jobProviders.Add(job, providers);
                    }
                    providers.Add(provider);
                    return;
                }
                running.Providers.Add(provider);
            }
            // The job runs already: the provider joins at once.
            Begin(provider, job.ProgressMonitor);
        }

        public void registerFamilyProgressProvider(IJobProgressProvider provider, object family)
        {
            lock (m_lock)
            {
                m_familyProviders.Add(new KeyValuePair<object, IJobProgressProvider>(family, provider));
            }
        }

        public void unregisterFamilyProgressProvider(IJobProgressProvider provider, object family)
        {
            lock (m_lock)
            {
                m_familyProviders.RemoveAll(p => p.Value == provider && Equals(p.Key, family));
            }
        }

        private Entry Find(Job job)
        {
            return m_running.FirstOrDefault(e => e.Job == job) ?? m_queue.FirstOrDefault(e => e.Job == job);
        }

        private void Cancel(Func<Entry, bool> match)
        {
            List<Entry> discarded;
            lock (m_lock)
            {
                discarded = m_queue.Where(match).ToList();
                m_queue.RemoveAll(discarded.Contains);
                foreach (Entry e in m_running.Where(match))
                {
                    e.Job.RequestCancel();
                }
            }
            foreach (Entry e in discarded)
            {
                Discard(e);
            }
            // A discarded job may have held back others.
            if (discarded.Count > 0)
            {
                StartReadyJobs();
            }
        }

        private void Discard(Entry entry)
        {
            lock (m_lock)
            {
                m_jobProviders.Remove(entry.Job);
            }
            try
            {
                entry.Job.Discard(entry.Flags);
            }
            finally
            {
                entry.Job.ManagerChanged = null;
                entry.Done.Set();
            }
        }

        private static bool Conflicts(Entry a, Entry b)
        {
            if (((a.Flags | b.Flags) & JobSchedulingFlags.Exclusive) != 0)
            {
                return true;
            }
            ISchedulingRule ruleA = a.Job.Rule;
            ISchedulingRule ruleB = b.Job.Rule;
            if (ruleA == null || ruleB == null)
            {
                return false;
            }
            return ruleA.isConflicting(ruleB) || ruleB.isConflicting(ruleA);
        }

        private void StartReadyJobs()
        {
            var ready = new List<Entry>();
            lock (m_lock)
            {
                var waiting = new List<Entry>();
                foreach (Entry e in m_queue)
                {
                    bool immediately = (e.Flags & JobSchedulingFlags.Immediately) != 0;
                    // A job does not overtake a conflicting job queued before it.
                    if (immediately || !m_running.Any(r => Conflicts(e, r)) && !waiting.Any(w => Conflicts(e, w)))
                    {
                        ready.Add(e);
                        m_running.Add(e);
                    }
                    else
                    {
                        waiting.Add(e);
                    }
                }
                m_queue.RemoveAll(ready.Contains);
            }

            foreach (Entry e in ready)
            {
                var thread = new Thread(() => Run(e));
                thread.IsBackground = true;
                thread.Name = "Job: " + e.Job.Name;
                thread.Start();
            }
        }

        private void Run(Entry entry)
        {
            Job job = entry.Job;
            JobProgressMonitor monitor = job.CreateMonitor();
            List<IJobProgressProvider> providers;
            lock (m_lock)
            {
                if (m_jobProviders.TryGetValue(job, out List<IJobProgressProvider> jobProviders))
                {
                    entry.Providers.AddRange(jobProviders);
                    m_jobProviders.Remove(job);
                }
                entry.Providers.AddRange(m_familyProviders.Where(p => job.belongsTo(p.Key)).Select(p => p.Value));
                providers = entry.Providers.ToList();
            }
            foreach (IJobProgressProvider provider in providers)
            {
                Begin(provider, monitor);
            }

            JobResult result = job.RunInternal(monitor, entry.Flags, out _);

            lock (m_lock)
            {
                m_running.Remove(entry);
                providers = entry.Providers.ToList();
            }
            foreach (IJobProgressProvider provider in providers)
            {
                try
                {
                    provider.EndProgress(monitor);
                }
                catch (Exception e)
                {
                    s_log.Error("A progress provider failed at the end of job '" + job.Name + "'.", e);
                }
            }
            try
            {
                job.Finish(result, entry.Flags);
            }
            catch (Exception e)
            {
                s_log.Error("A handler of job '" + job.Name + "' failed.", e);
            }
            finally
            {
                job.ManagerChanged = null;
                if ((entry.Flags & JobSchedulingFlags.AutoDelete) != 0)
                {
                    job.Free();
                }
                entry.Done.Set();
                StartReadyJobs();
            }
        }

        private static void Begin(IJobProgressProvider provider, JobProgressMonitor monitor)
        {
            try
            {
                provider.BeginProgress(monitor);
            }
            catch (Exception e)
            {
                s_log.Error("A progress provider failed at the start of job '" + monitor.Job.Name + "'.", e);
            }
        }

        private void OnJobChanged(JobChangedEventArgs args)
        {
            try
            {
                JobChanged?.Invoke(args);
            }
            catch (Exception e)
            {
                s_log.Error("A JobChanged handler failed.", e);
            }
        }

        /// <summary>
        /// Waits for the job to end. A thread that runs a message loop keeps handling its messages
        /// meanwhile, so a job that calls into the UI thread does not lock up.
        /// </summary>
        private static void WaitFor(Entry entry)
        {
            if (Application.MessageLoop)
            {
                while (!entry.Done.Wait(20))
                {
                    Application.DoEvents();
                }
            }
            else
            {
                entry.Done.Wait();
            }
        }
    }
}
