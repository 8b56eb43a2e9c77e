/*
 * Callback contract for object loading jobs. It is told when a job starts, receives the objects,
 * tracks or measurements loaded for each time point, and learns when the current time point
 * finishes, with a count of objects not loaded. Each delivery returns an ObjectStorageState for
 * that time point.
 */
using System.Collections.Generic;
using calnera.eveviewer.geometry.Objects.Storage;

namespace calnera.eveviewer.geometry.Objects.Jobs
{
	internal interface IObjectsLoadedCallback
	{
		void JobStarted(ObjectLoadingJob job);
		ObjectStorageState ObjectsLoaded(ObjectLoadingJob job, int timePoint, List<ObjectRepresentation> objects);
		ObjectStorageState TracksLoaded(ObjectLoadingJob job, int timePoint, List<TrackRepresentation> tracks);
		ObjectStorageState MeasurementsLoaded(ObjectLoadingJob job, int timePoint, List<MeasurementRepresentation> measurements);
		ObjectStorageState GetStorageState(int timePoint);
		void CurrentTimePointFinished(int timePoint, int objectsNotLoaded);
	}
}
