using System;
using System.Collections.Generic;
using System.Threading;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using Xunit;

namespace Host.Tests
{
    public class JobsTests
    {
        private class TestJob : Job
        {
            private readonly Func<IProgressMonitor, JobResult> m_run;

            public TestJob(Func<IProgressMonitor, JobResult> run, ISchedulingRule rule = null, object family = null)
            {
                m_run = run;
                Rule = rule;
                Family = family;
            }

            public object Family { get; }

            public override JobResult run(IProgressMonitor monitor) => m_run(monitor);

            public override bool belongsTo(object family) => family != null && family == Family;
        }

        private class SharedRule : ISchedulingRule
        {
            public bool isConflicting(ISchedulingRule rule) => rule is SharedRule;
        }

        private static JobResult WaitForCancel(IProgressMonitor monitor, ManualResetEventSlim started)
        {
            started?.Set();
            while (!monitor.IsCanceled)
            {
                Thread.Sleep(5);
            }
            return JobResult.Canceled;
        }

        [Fact]
        public void CancelFamily_StopsTheRunningJobAndDiscardsTheQueuedOne()
        {
            var scheduler = new JobScheduler();
            var family = new object();
            var rule = new SharedRule();
            var started = new ManualResetEventSlim();
            var finished = new CountdownEvent(2);
            var running = new TestJob(m => WaitForCancel(m, started), rule, family);
            bool queuedRan = false;
            var queued = new TestJob(m => { queuedRan = true; return JobResult.OK; }, rule, family);
            running.JobFinished += j => finished.Signal();
            queued.JobFinished += j => finished.Signal();

            scheduler.schedule(running);
            Assert.True(started.Wait(5000));
            scheduler.schedule(queued);
            Assert.Equal(JobState.Queued, queued.State);

            scheduler.cancelFamily(family);

            Assert.True(finished.Wait(5000));
            Assert.Equal(JobResult.Canceled, running.Result);
            Assert.Equal(JobState.Canceled, running.State);
            Assert.Equal(JobResult.None, queued.Result);
            Assert.Equal(JobState.Discarded, queued.State);
            Assert.False(queuedRan);
            Assert.Empty(scheduler.getAllJobs());
        }

        [Fact]
        public void FailingJob_EndsFailed_AndRunJobRethrows()
        {
            var scheduler = new JobScheduler();
            var job = new TestJob(m => throw new InvalidOperationException("broken"));

            scheduler.schedule(job, JobSchedulingFlags.Wait);

            Assert.Equal(JobResult.Failed, job.Result);
            Assert.Equal(JobState.Failed, job.State);
            Assert.Equal(JobResult.Failed, JobRunner.RunSafe(job));
            Assert.Throws<InvalidOperationException>(() => JobRunner.RunJob(job));
            Assert.Equal(JobState.Failed, job.State);
        }

        [Fact]
        public void ConflictingRules_RunOneAfterAnother_InScheduleOrder()
        {
            var scheduler = new JobScheduler();
            var rule = new SharedRule();
            var order = new List<string>();
            int active = 0, maxActive = 0;
            var done = new CountdownEvent(3);
            Func<string, Func<IProgressMonitor, JobResult>> work = name => m =>
            {
                int now = Interlocked.Increment(ref active);
                lock (order)
                {
                    maxActive = Math.Max(maxActive, now);
                    order.Add(name);
                }
                Thread.Sleep(30);
                Interlocked.Decrement(ref active);
                return JobResult.OK;
            };
            foreach (string name in new[] { "a", "b", "c" })
            {
                var job = new TestJob(work(name), rule);
                job.JobFinished += j => done.Signal();
                scheduler.schedule(job);
            }

            Assert.True(done.Wait(5000));
            Assert.Equal(1, maxActive);
            Assert.Equal(new[] { "a", "b", "c" }, order);
        }

        [Fact]
        public void ProgressProvider_SeesTheJobsMonitorFromStartToEnd()
        {
            var scheduler = new JobScheduler();
            var provider = new RecordingProvider();
            var job = new TestJob(m => { m.BeginTask("work", 4); m.Worked(2); return JobResult.OK; });
            scheduler.registerProgressProvider(provider, job);

            scheduler.schedule(job, JobSchedulingFlags.Wait | JobSchedulingFlags.ShowProgress);

            Assert.Equal(new[] { "begin", "end 50" }, provider.Calls);
            Assert.Same(job, provider.Monitor.Job);
        }

        [Fact]
        public void StatusBar_ShowsTheRunningJobUntilItEnds()
        {
            var scheduler = new JobScheduler();
            var started = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var job = new TestJob(m => { m.BeginTask("work", 2); m.Worked(1); started.Set(); release.Wait(5000); return JobResult.OK; });
            using (var status = new JobProgressStatus(scheduler))
            {
                scheduler.schedule(job);
                Assert.True(started.Wait(5000));
                Assert.Same(job, status.ShownJob);
                Assert.Equal(50, status.ShownJob.ProgressMonitor.Percentage);

                release.Set();
                Assert.True(SpinWait.SpinUntil(() => status.ShownJob == null, 5000));
                Assert.Equal(JobState.Completed, job.State);
            }
        }

        private class RecordingProvider : IJobProgressProvider
        {
            public List<string> Calls { get; } = new List<string>();
            public JobProgressMonitor Monitor { get; private set; }

            public void BeginProgress(JobProgressMonitor jobProgressMonitor)
            {
                Monitor = jobProgressMonitor;
                Calls.Add("begin");
            }

            public void EndProgress(JobProgressMonitor jobProgressMonitor) => Calls.Add("end " + jobProgressMonitor.Percentage);
        }
    }
}
