namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Flags; the two bits are tested independently of each other.
	/// </summary>
	[System.Flags]
	public enum SubProgressMonitorStyles
	{
		None = 0,

		/// <summary>
		/// Sets the parent's subtask to the this monitors task.
		/// </summary>
		SetParentSubTask = 1 << 0,

		/// <summary>
		/// Sets the parent's task to the this monitors task and parent's subtask the the sub monitor's subtask.
		/// Note: This style is <b>not</b> using SetParentSubTask!
		/// </summary>
		OverwriteParentTasks = 1 << 1,

		/// <summary>
		/// The sub operation runs to its end: the sub monitor never reports a cancel of the parent.
		/// </summary>
		DisableCancel = 1 << 2,

		/// <summary>
		/// Sets the parent's subtask to this monitor's task, which carries its progress in percent.
		/// </summary>
		SetPercent = 1 << 3,

		/// <summary>
		/// The sub monitor's subtask is never passed on to the parent.
		/// </summary>
		SuppressSubTaskLabel = 1 << 4,

		/// <summary>
		/// The sub monitor calls <see cref="ProgressMonitor.Done"/> itself once its work reaches its total.
		/// </summary>
		AutoDone = 1 << 5,
		SUPPRESS_BEGIN_DONE_CALLS = 1 << 6 // the parent's BeginTask/Done are not called (a sub monitor never calls them)
	}
}
