using System;
using System.Threading;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// A progress monitor for monitoring long-running operations.
	/// </summary>
	public class ProgressMonitor : IProgressMonitor
	{
		/// <summary>
		/// The state of this progress monitor.
		/// </summary>
		protected enum ProgressMonitorStates
		{
			/// <summary>
			/// Nothing has been finished yet.
			/// </summary>
			None,

			/// <summary>
			/// <see cref="BeginTask"/> has been called, but not <see cref="Done"/> yet.
			/// </summary>
			BeginTaskCalled,

			/// <summary>
			/// <see cref="Done"/> has been called.
			/// </summary>
			DoneCalled,
		}

		/// <summary>
		/// Constructs a new progress-monitor instance with empty <see cref="Task">task</see> and <see cref="SubTask">subtask</see> names and a default <see cref="TotalWork">total work</see>.
		/// </summary>
		/// <param name="token">The cancellation token that controls whether this progress monitor was cancelled.</param>
		public ProgressMonitor(CancellationToken token)
		{
			// New monitors start idle; Worked and SetWorkDone are ignored until BeginTask, so
			// events only fire once a task has started.
			m_state = ProgressMonitorStates.None;
			m_subTask = string.Empty;
			m_task = string.Empty;
			// Placeholder total until BeginTask replaces it; it keeps Progress finite if Done is
			// called without BeginTask.
			m_totalWork = 1000.0;
			m_worked = 0.0;
			m_progress = 0.0;
			m_token = token;
		}


		/// <summary>
		/// Sets the name of the operation being monitored. This should be a general description of the long-running
		/// operation.
		/// </summary>
		/// <value>The new name of the operation being monitored.</value>
		public virtual string Task
		{
			get => m_task;
			set
			{
				if (InternalSetTask(value))
				{
					OnProgressChanged(ProgressMonitorChanges.Task);
				}
			}
		}

		/// <summary>
		/// Sets the name of the sub-operation being monitored.
		/// </summary>
		/// <value>
		/// The new name of the sub-task. This should be a more detailed description
		/// of what is currently happening.
		/// </value>
		public virtual string SubTask
		{
			get => m_subTask;
			set
			{
				if (InternalSetSubTask(value))
				{
					OnProgressChanged(ProgressMonitorChanges.Subtask);
				}
			}
		}

		public virtual double TotalWork => m_totalWork;

		/// <summary>
		/// The total amount of work done so far (up to <see cref="TotalWork"/>).
		/// </summary>
		public virtual double WorkDone => m_worked;

		public virtual void Worked()
		{
			// Work reported before BeginTask or after Done is dropped silently, with no event.
			if (State != ProgressMonitorStates.BeginTaskCalled)
			{
				return;
			}

			if (InternalIncrement(1.0))
			{
				OnProgressChanged(ProgressMonitorChanges.Progress);
			}
		}

		/// <summary>
		/// Notifies IProgressMonitor that a certain amount of work (number of work-units) has been completed.
		/// </summary>
		/// <param name="increment">The number of work-units to 'complete'.</param>
		public virtual void Worked(double increment)
		{
			if (State != ProgressMonitorStates.BeginTaskCalled)
			{
				return;
			}

			if (InternalIncrement(increment))
			{
				OnProgressChanged(ProgressMonitorChanges.Progress);
			}
		}

		/// <summary>
		/// Sets the work done so far (must be between 0.0 and <see cref="TotalWork"/>).
		/// </summary>
		public virtual void SetWorkDone(double workDone)
		{
			if (State != ProgressMonitorStates.BeginTaskCalled)
			{
				return;
			}

			if (InternalSetWorkDone(workDone))
			{
				OnProgressChanged(ProgressMonitorChanges.Progress);
			}
		}

		/// <summary>
		/// Computes the progress percentage.
		/// </summary>
		/// <value>
		/// The progress percentage in the range from [0..100]. If <see cref="TotalWork"/> is <c>0.0</c>, the result is <c>0</c>.
		/// </value>
		public virtual int Percentage => (int) (m_progress * 100.0 + 0.5);

		/// <summary>
		/// Computes the progress ration.
		/// </summary>
		/// <value>
		/// The progress ratio in the range from [<c>1.0f</c>..<c>0.0f</c>].
		/// If <see cref="TotalWork"/> is equal or less than <c>0.0</c> the result is <c>0.0</c>.
		/// </value>
		public virtual double Progress => m_progress;

		/// <summary>
		/// Starts monitoring a long-running operation with a default <see cref="Task"/> name. Does nothing if
		/// an operation was already started.
		/// </summary>
		/// <param name="totalWork"> The total amount of work (must be greater than zero). </param>
		public virtual void BeginTask(double totalWork)
		{
			var overwriteTask = false;
			BeginTask(string.Empty, totalWork, overwriteTask);
		}

		/// <summary>
		/// Starts monitoring a long-running operation. Does nothing if an operation was already started.
		/// </summary>
		/// <param name="task"> The name of the task being monitored. Sets <see cref="Task"/> as well. </param>
		/// <param name="totalWork"> The total amount of work (must be greater than zero). </param>
		public virtual void BeginTask(string task, double totalWork)
		{
			var overwriteTask = true;
			BeginTask(task, totalWork, overwriteTask);
		}

		/// <summary>
		/// Notifies that a monitoring task has finished. Can be called multiple times however, if a monitoring task is
		/// already finished, nothing will happen.
		/// </summary>
		public virtual void Done()
		{
			if (State == ProgressMonitorStates.DoneCalled)
			{
				return;
			}

			var changes = ProgressMonitorChanges.None;

			// Done jumps progress to 100 percent, even when the task never reported all of its
			// work.
			if (InternalSetWorkDone(m_totalWork))
			{
				changes |= ProgressMonitorChanges.Progress;
			}

			// Done is final; BeginTask checks for None, so a monitor cannot be restarted after
			// Done.
			State = ProgressMonitorStates.DoneCalled;
			changes |= ProgressMonitorChanges.Done;

			// A single event carries Done together with any Progress change, so handlers see both
			// at once.
			OnProgressChanged(changes);
		}

		public virtual bool IsCanceled => m_token.IsCancellationRequested;

		public CancellationToken Token => m_token;

		/// <summary>
		/// An event called after progress changes (workDone, task, state ...).
		/// </summary>
		public virtual event ProgressChangedEventHandler? ProgressChanged;

		/// <summary>
		/// Sets the name of the operation being monitored.
		/// </summary>
		/// <returns><c>true</c>, if something changed, <c>false</c> otherwise.</returns>
		protected virtual bool InternalSetTask(string task)
		{
			if (task != m_task)
			{
				m_task = task;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the subtask name.
		/// </summary>
		/// <returns><c>true</c>, if something changed, <c>false</c> otherwise.</returns>
		protected virtual bool InternalSetSubTask(string subtask)
		{
			if (subtask != m_subTask)
			{
				m_subTask = subtask;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the work done so far (must be between 0.0 and <see cref="TotalWork"/>).
		/// </summary>
		/// <returns><c>true</c> if something changed, <c>false</c> otherwise.</returns>
		protected virtual bool InternalSetWorkDone(double workDone)
		{
			// Clamps the input to [0, TotalWork], e.g. 1200 with a total of 1000 is stored as
			// 1000, and -5 is stored as 0.
			var value = Math.Max(0, Math.Min(m_totalWork, workDone));
			if (m_worked != value)
			{
				m_worked = value;
				// With a TotalWork of 0 this divides by zero and the ratio becomes NaN; with a
				// negative total the clamp bounds cross.
				m_progress = m_worked / m_totalWork;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Increments work done.
		/// </summary>
		/// <returns><c>true</c> if something changed, <c>false</c> otherwise.</returns>
		protected virtual bool InternalIncrement(double increment)
		{
			return InternalSetWorkDone(m_worked + increment);
		}

		protected void OnProgressChanged(ProgressMonitorChanges change)
		{
			// A change of None raises no event, so callers may pass an empty set of accumulated
			// changes.
			if (change != ProgressMonitorChanges.None)
			{
				ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(change));
			}
		}

		protected ProgressMonitorStates State
		{
			get => m_state;
			set => m_state = value;
		}

		private void BeginTask(string task, double totalWork, bool overwriteTask)
		{
			if (State != ProgressMonitorStates.None)
			{
				return;
			}

			var changes = ProgressMonitorChanges.None;

			if (overwriteTask && InternalSetTask(task))
			{
				changes |= ProgressMonitorChanges.Task;
			}

			// This runs while the old total is still in effect, so the Progress flag reflects work
			// cleared under the previous total.
			if (InternalSetWorkDone(0.0))
			{
				changes |= ProgressMonitorChanges.Progress;
			}

			// No check is made here; the total must be greater than zero, as the BeginTask
			// documentation requires.
			m_totalWork = totalWork;
			// Assigned directly after the reset above, so no further change event is raised for
			// it.
			m_worked = 0.0;
			State = ProgressMonitorStates.BeginTaskCalled;
			OnProgressChanged(changes);
		}

		private string m_task;
		private string m_subTask;
		private double m_totalWork;
		private double m_worked;
		private double m_progress;
		private CancellationToken m_token;

		private ProgressMonitorStates m_state;
	}
}
