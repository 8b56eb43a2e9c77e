/*
 * Sub-monitor that puts its own progress, as a percentage, in front of the task text it passes to
 * its parent. Each change of work done, and each new task, rebuilds the text from the last task
 * given and the current Progress.
 */
namespace calnera.analysis.core
{
    using System;
    
    using ImageAbstraction;

    
    /// <summary>
    /// Helper class for updating progress during pipeline execution
    /// </summary>
    internal class PipelineProgressMonitor : SubProgressMonitor
    {
        public PipelineProgressMonitor(IProgressMonitor parent, int parentWorkTicks)
            : base(parent, parentWorkTicks, SubProgressMonitorStyles.SetPercent)
        {
            this.m_originalTask = string.Empty;
        }

        protected override bool InternalSetWorkDone(double value)
        {
            // The task text is rebuilt only when the base reports that the work value actually
            // changed.
            if (base.InternalSetWorkDone(value))
            {
                base.InternalSetTask(GetParentTask());
                return true;
            }

            return false;
        }

        protected override bool InternalSetTask(string task)
        {
            // Keeps the unprefixed text, so later progress updates rebuild from it rather than
            // prefixing an already prefixed string.
            this.m_originalTask = task;
            return base.InternalSetTask(GetParentTask());
        }

        string GetParentTask()
        {
            // Progress 0 shows the task alone; Progress 0.25 with task "Segment" shows about
            // "25.0%: Segment", the exact percent format depending on culture; an empty task shows
            // only the percentage.
            if (this.Progress == 0.0)
            {
                return this.m_originalTask;
            }
            else if (string.IsNullOrEmpty(this.m_originalTask))
            {
                return string.Format("{0:P1}", this.Progress);
            }
            else
            {
                return string.Format("{0:P1}: {1}", this.Progress, this.m_originalTask);
            }
        }

        private string m_originalTask;
    }
}
