using System;
using System.Threading;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// A sub progress monitor controls progress reporting from a sub-operation that is part of a long-running operation
	/// that is controlled by a different progress monitor.
	/// </summary>
	public class SubProgressMonitor : ProgressMonitor
	{
		/// <summary>
		/// Constructs a new sub progress monitor instance for the given parent progress monitor.
		/// </summary>
		/// <param name="parent">A long-running operation progress monitor.</param>
		/// <param name="parentWork">Fraction/amount of work of <paramref name="parent"/> that progress-monitoring of this 
		/// instance covers.</param>
		public SubProgressMonitor(IProgressMonitor parent, double parentWork) : base(parent?.Token ?? CancellationToken.None)
		{
			// A null parent is replaced in Initialize, so the parent is never null after
			// construction.
			Initialize(parent, parentWork, SubProgressMonitorStyles.None);
		}

		/// <summary>
		/// Constructs a new sub progress monitor instance that covers one unit of work of the parent.
		/// </summary>
		/// <param name="parent">A long-running operation progress monitor.</param>
		public SubProgressMonitor(IProgressMonitor parent) : this(parent, 1.0)
		{
		}

		/// <summary>
		/// Constructs a new sub progress monitor instance for the given parent progress monitor with progress-monitoring
		/// <paramref name="style">style</paramref>.
		/// </summary>
		/// <param name="parent">A long-running operation progress monitor.</param>
		/// <param name="parentWork">Fraction/amount of work of <paramref name="parent"/> that progress-monitoring of this 
		/// instance covers.</param>
		/// <param name="style">Progress monitoring styles.</param>
		public SubProgressMonitor(IProgressMonitor parent, double parentWork, SubProgressMonitorStyles style) : base((style & SubProgressMonitorStyles.DisableCancel) == 0 ? parent?.Token ?? CancellationToken.None : CancellationToken.None)
		{
			Initialize(parent, parentWork, style);
		}

		/// <summary>
		/// Cancellation follows the parent's state rather than this monitor's own token.
		/// </summary>
		public override bool IsCanceled => (m_style & SubProgressMonitorStyles.DisableCancel) == 0 && m_parent.IsCanceled;

		/// <summary>
		/// Gets the parent progress monitor.
		/// </summary>
		public IProgressMonitor Parent => m_parent;

		/// <summary>
		/// Sets the name of the current task being monitored.
		/// </summary>
		/// <returns><c>true</c> if something changed, <c>false</c> otherwise.</returns>
		protected override bool InternalSetTask(string task)
		{
			// The parent is updated only when the name actually changed, which stops repeated
			// updates for the same name.
			if (!base.InternalSetTask(task))
			{
				return false;
			}

			// Both styles may be set together; OverwriteParentTasks then writes the task name into
			// the parent's Task as well.
			if ((m_style & (SubProgressMonitorStyles.SetParentSubTask | SubProgressMonitorStyles.SetPercent)) != 0)
			{
				m_parent.SubTask = task;
			}

			if ((m_style & SubProgressMonitorStyles.OverwriteParentTasks) == SubProgressMonitorStyles.OverwriteParentTasks)
			{
				m_parent.Task = task;
			}

			return true;
		}

		/// <summary>
		/// Sets the name of the current subtask being monitored.
		/// </summary>
		/// <returns><c>true</c> if something changed, <c>false</c> otherwise.</returns>
		protected override bool InternalSetSubTask(string subtask)
		{
			if (!base.InternalSetSubTask(subtask))
			{
				return false;
			}

			if ((m_style & (SubProgressMonitorStyles.OverwriteParentTasks | SubProgressMonitorStyles.SuppressSubTaskLabel)) == SubProgressMonitorStyles.OverwriteParentTasks)
			{
				m_parent.SubTask = subtask;
			}

			return true;
		}

		/// <summary>
		/// Sets the work done so far (must be between 0.0 and <see cref="ProgressMonitor.TotalWork"/>).
		/// </summary>
		/// <returns><c>true</c> if something changed, <c>false</c> otherwise.</returns>
		protected override bool InternalSetWorkDone(double value)
		{
			var result = base.InternalSetWorkDone(value);

			if (result)
			{
				// Forwards only the change in this monitor's share, e.g. with a parentWork of 50
				// and progress rising from 0.2 to 0.5, it reports 15 to the parent.
				var newParentWork = Progress * m_parentWork;
				var increment = newParentWork - m_parentWorkReported;
				// The increment is negative when work done goes down, and the parent clamps the
				// result at 0.
				m_parent.Worked(increment);
				m_parentWorkReported = newParentWork;
				if ((m_style & SubProgressMonitorStyles.AutoDone) != 0 && State == ProgressMonitorStates.BeginTaskCalled && WorkDone >= TotalWork)
					Done();
			}

			return result;
		}

		private void Initialize(IProgressMonitor parent, double parentWork, SubProgressMonitorStyles style)
		{
			// Stands in for a missing parent, so forwarding calls need no null checks.
			m_parent = parent ?? new NullProgressMonitor();
			m_parentWork = parentWork;
			m_style = style;
		}

		private IProgressMonitor m_parent;
		private double m_parentWork;
		private double m_parentWorkReported;

		private SubProgressMonitorStyles m_style;
	}
}
