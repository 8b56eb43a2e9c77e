/*
 * Sets a new center type and channel on a list of tracks and recomputes their centers inside a
 * synchronous document job. Edits are recorded in the given TrackEditChanges and, when any exist,
 * executed as one document command named for unifying or changing. Empty track layouts are
 * skipped; failures are logged and reported as false.
 */
namespace calnera.objecttrackeditor.util
{
	using calnera.browser;
	using calnera.browser.commands;
	using calnera.browser.jobs;
	using calnera.objectstore;
	using calnera.objectstore.featureprovider.graph;
	using calnera.objectstore.features;
	using calnera.objectstore.geometry;
	using calnera.objecttrackeditor.commands;
	using calnera.objecttrackeditor.Properties;
	using Microsoft.Extensions.Logging;
	using System;

	class TracksCenterCalculationJob : DocumentJob
	{
		public enum UpdateType
		{
			Unify, Change
		}

		private TrackEditChanges m_commandList;
		private long[] m_tracks;
		private TrackCenterType m_centerType;
		private int m_centerChannel;
		private UpdateType m_update;

		public static bool UpdateCenters(TrackEditChanges commandList, long[] tracks, TrackCenterType centerType, int centerChannel, UpdateType update)
		{
			// No document or no tracks means nothing to do, which is reported as success.
			if (commandList.Context.Document == null || tracks.Length == 0)
			{
				return true;
			}
			TracksCenterCalculationJob job = new TracksCenterCalculationJob(commandList, tracks, centerType, centerChannel, update);
			Browser.JobManager.schedule(job, JobSchedulingFlags.Sync);
			return job.Result == JobResult.Success;
		}

		private TracksCenterCalculationJob(TrackEditChanges commandList, long[] tracks, TrackCenterType centerType, int centerChannel, UpdateType update)
			: base(commandList.Context.Document)
		{
			m_commandList = commandList;
			m_tracks = tracks;
			m_centerType = centerType;
			m_centerChannel = centerChannel;
			m_update = update;
			Name = update == UpdateType.Unify ? Resources.JobName_UnifyCenterType : Resources.JobName_ChangeCenterType;
		}

		public override JobResult run(ImageAbstraction.IProgressMonitor monitor)
		{
			// One progress unit per track; each recalculation gets a one-unit sub-monitor of it.
			monitor.BeginTask(m_tracks.Length);

			IObjectStoreFactory factory = m_commandList.Context.GetFactory();
			// Checked before the try block, so a missing factory fails without anything being
			// logged.
			if (factory == null)
			{
				return JobResult.Failure;
			}
			try
			{
				using (IObjectStoreCommands commands = factory.CreateCommands())
				{
					foreach (long i in m_tracks)
					{
						TrackLayout trackLayout = commands.GetTrackLayout(i);
						if (trackLayout.Sections.Count == 0)
						{
							monitor.Worked();
							continue;
						}
						// Marks the track as modified before its layout is altered.
						m_commandList.BeginModifyTrack(i);
						trackLayout.CenterType = m_centerType;
						trackLayout.CenterChannel = m_centerChannel;
						TrackGraphLoader.UpdateCenterInformation(m_commandList.Context.Document, m_commandList.Context.GetImage(), m_commandList.Context.UseAnalysis, trackLayout, new ImageAbstraction.SubProgressMonitor(monitor, 1));
						// On cancel the current track's layout is not written back and no command
						// is executed, though earlier tracks have already gone through
						// UpdateTrackLayout.
						if (monitor.IsCanceled)
						{
							return JobResult.Cancel;
						}
						CommandHelper.UpdateTrackLayout(commands, trackLayout);
					}
				}
				// Runs after the commands object is disposed; the document command is built only
				// when changes were recorded.
				if (m_commandList.HasChanges)
				{
                    Browser.ExecuteCommand(new DocumentCommand(m_commandList, m_update == UpdateType.Unify ? "Unify track center types" : "Change track center types"));
				}
				return JobResult.Success;
			}
			catch (Exception e)
			{
				Log4NetCompatibility.Error(CommandHelper.Logger, "command failed.", e);
				return JobResult.Failure;
			}

		}
	}
}
