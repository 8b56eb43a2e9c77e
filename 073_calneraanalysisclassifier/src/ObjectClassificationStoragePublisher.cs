// using AnalysisCore;
using calnera.analysis.core;
using calnera.machinelearning.core.oc;
using calnera.objectstore;
using calnera.objectstore.features;
using System;
using System.Collections.Generic;
using System.Threading;

namespace calnera.analysis.classifier
{
	/// <summary>
	/// Publishes classification results into an ObjectStorage. Initialize must run before Publish,
	/// because it opens the document's object update and creates the id list that Publish appends
	/// to. Finish closes that update.
	/// </summary>
	internal class ObjectClassificationStoragePublisher : AbstractObjectClassificationPublisher, IObjectClassificationPublisher
	{
		private readonly ObjectStorage m_outputStorage;
		/// <summary>
		/// Holds the ids of the published segments in publish order. It is a List, so a segment
		/// published twice appears twice.
		/// </summary>
		private ICollection<Int64> m_managedObjectIds;

		public ObjectClassificationStoragePublisher(ObjectStorage outputStorage, StoredFeatureDescriptor storedFeature = null)
			: base(Site.GetObjectStoreFactory(outputStorage.Document, true), storedFeature)
		{
			m_outputStorage = outputStorage;
		}
		#region IObjectClassificationPublisher implementation

		public void Initialize()
		{
			Site.BeginObjectUpdate(m_outputStorage.Document, true);
			m_managedObjectIds = new List<Int64>();
		}

		public void Publish(StorageObject segment, Double featureValue, CancellationToken cancellation)
		{
			m_objectStoreCommands.SetTags(segment.Id, segment.Tags);
			m_objectStoreCommands.SetColor(segment.Id, segment.Color);
			m_managedObjectIds.Add(segment.Id);
			if (m_helper != null)
			{
				// The feature value is written at index 0, and only when the base class supplied a
				// helper.
				m_helper.SetFeatureValueDouble(0, segment.Id, featureValue);
			}

		}

		public override void Finish()
		{
			base.Finish();
			// Base finishing runs first; the collected ids are then registered before the object
			// update is ended.
			m_outputStorage.AddManaged(m_managedObjectIds);
			Site.EndObjectUpdate(m_outputStorage.Document, true);
		}


		#endregion IObjectClassificationPublisher implementation

	}

}
