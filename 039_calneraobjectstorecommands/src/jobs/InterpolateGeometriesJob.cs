using System.Collections.Generic;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.commands.convert;

namespace calnera.objectstore.commands.jobs;

/// <summary>
/// Class to call the GeometriesInterpolator as a job. See summary of the GeometriesInterpolator for details
/// </summary>
public class InterpolateGeometriesJob : Job
{
	#region members

	private GeometriesInterpolator m_interpolator;

	#endregion

	#region constructors
	/// <summary>
	/// Interpolation Job
	/// </summary>
	/// <param name="interpolator"></param>
	public InterpolateGeometriesJob(GeometriesInterpolator interpolator) : base()
	{
		m_interpolator = interpolator;
		Name = "Interpolating geometry";
	}

	#endregion

	#region methods

	/// <summary>
	/// Allows to run an Job interactively
	/// </summary>
	/// <param name="geometries"></param>
	/// <param name="fillInclusions"></param>
	/// <returns></returns>
	public static ISet<RegionMask3D> RunModal(IDictionary<int, ICollection<Geometry>> geometries, bool fillInclusions)
	{
		var job = new InterpolateGeometriesJob(new GeometriesInterpolator(geometries, fillInclusions));
		Browser.JobManager.schedule(job, JobSchedulingFlags.Modal);
		return job.MergedGeometries;
	}

	#endregion

	#region properties

	/// <summary>
	/// Interpolation Result accessor
	/// </summary>
	public ISet<RegionMask3D> MergedGeometries
	{
		get
		{
			return m_interpolator.MergedGeometries;
		}
	}

	#endregion


	#region overrides

	/// <summary>
	/// Runs the entire job.
	/// </summary>
	/// <param name="monitor"></param>
	/// <returns></returns>
	public override JobResult run(IProgressMonitor monitor)
	{
		m_interpolator.RunInterpolation(monitor);
		return JobResult.Success;
	}

	#endregion
}
