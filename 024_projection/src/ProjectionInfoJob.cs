namespace projection
{
	public abstract partial class ProjectionInfoJob
	{
		/// <summary>
		/// A job on the projection the info describes; it writes to, and is grouped by, the
		/// info's target storage.
		/// </summary>
		protected ProjectionInfoJob(ProjectionInfo info)
			: base(info.TargetStorage)
		{
			m_info = info;
		}
	}
}
