using System;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Monitors the progress of a long-running operation.
	/// </summary>
	public interface IProgressMonitor : ICancelMonitor
	{
		string Task { get; set; }
		string SubTask { get; set; }

		void BeginTask(double totalWork);
		void BeginTask(string task, double totalWork);

		double TotalWork { get; }
		double WorkDone { get; }

		void Worked();
		void Worked(double increment);
		void SetWorkDone(double workDone);

		int Percentage { get; }

		double Progress { get; }

		void Done();

		event ProgressChangedEventHandler? ProgressChanged;
	}

	/// <summary>
	/// Flags, so one event can report several changes at once, such as Progress together with Done.
	/// </summary>
	[Flags]
	public enum ProgressMonitorChanges
	{
		None = 0,
		Task = 1,
		Subtask = 2,
		Progress = 4,
		Done = 8,
		Canceled = 16,
		Property = 32,
		/// <summary>The task text changed (as the splash screen names it).</summary>
		Text = Task
	}

	public delegate void ProgressChangedEventHandler(IProgressMonitor sender, ProgressChangedEventArgs e);
}
