using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.design;
using calnera.analysis.classifier.classifier.model;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using System;
using System.Xml.Serialization;

namespace calnera.browser.MachineLearningPalette.model.saveInMetaData
{
	/// <summary>
	/// Identity, hash and ordering use only the metadata id; unsaved descriptors all have -1 and so
	/// compare equal.
	/// </summary>
	public class RandomForestClassifierDescriptor : IComparable<RandomForestClassifierDescriptor>, IEquatable<RandomForestClassifierDescriptor>
	{
		private long m_metaDataId;
		private string m_name;
		private string m_serializedClassifier;

		/// <summary>
		/// Constructor for a training that does not yet consists of TrainingItems.
		/// </summary>
		/// <param name="name"></param>
		public RandomForestClassifierDescriptor(string name)
		{
			// -1 marks a training that has not been saved to metadata yet.
			m_metaDataId = -1;
			m_name = name;
			m_serializedClassifier = null;
		}

		/// <summary>
		/// Constructor for a training with TrainingItems.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="serializedClassifier"></param>
		public RandomForestClassifierDescriptor(string name, string serializedClassifier)
		{
			m_metaDataId = -1;
			m_name = name;
			m_serializedClassifier = serializedClassifier;
		}

		/// <summary>
		/// Constructor for a stored training identified by its metadata id.
		/// </summary>
		/// <param name="metadataId"></param>
		/// <param name="name"></param>
		public RandomForestClassifierDescriptor(long metadataId, string name)
		{
			m_metaDataId = metadataId;
			m_name = name;
			m_serializedClassifier = null;
		}

		public RandomForestClassifierDescriptor(ITrainingBasicInfo info)
		{
			m_metaDataId = info.MetadataId;
			m_name = info.TrainingName;
			m_serializedClassifier = null;
		}


		public string Name
		{
			get { return m_name; }
			// The event fires only on a real change; Restore sets the name without raising it.
			set
			{
				if (m_name != value)
				{
					m_name = value;
					NameChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler NameChanged;

		public long MetaDataId
		{
			get { return m_metaDataId; }
		}

		//Empty if no error happened during serialization
		public string Error { get; private set; }

		public string SerializedClassifier
		{
			get { return m_serializedClassifier; }
		}

		public System.Xml.XmlDocument GetTrainingAsXMLDoc()
		{
			System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
			// Disables resolution of external entities while loading the stored XML.
			xmlDocument.XmlResolver = null;
			try
			{
				xmlDocument.LoadXml(SerializedClassifier);
			}
			catch
			{
				// Any parse failure, including a null serialized string, gives null.
				return null;
			}
			return xmlDocument;
		}

		/// <summary>
		/// Loads the serialized classifier and deserializes it to a MLPixelTrainerConfig instance.
		/// </summary>
		/// <returns>The classifier or null if serialized version is 'null'</returns>
		public MLPixelTrainerConfig LoadConfiguration()
		{
			if (m_serializedClassifier == null)
				return null;

			DialogErrorHandler errorHandler = new DialogErrorHandler();
			try
			{
				// If the XML cannot be parsed, GetTrainingAsXMLDoc returns null and the
				// dereference throws, landing in the catch below and showing a dialog.
				return MachineLearningSerializer.LoadConfiguration(GetTrainingAsXMLDoc().DocumentElement, null);
			}
			catch (Exception ex)
			{				
				LogManager.GetLogger(typeof(RandomForestClassifierDescriptor)).Error("Can not load classifier from XML", ex);
				ErrorDescription errorDescription = new ErrorDescription(ex.Message, Array.Empty<ErrorSolution>());
				errorDescription.MainInstruction = "Error loading classifier document.";
				errorHandler.HandleError(errorDescription);
				return null;
			}
		}

		/// <summary>
		/// Updates the serialized classifier from the given configuration.
		/// </summary>
		/// <param name="conf"></param>
		/// <returns>True, if the serialization was successful</returns>
		public bool SaveClassifier(MLPixelTrainerConfig conf)
		{
			//Cancel event sends null, to avoid changing the state.
			if (conf == null)
			{
				// A null configuration clears the stored classifier as well as failing.
				m_serializedClassifier = null;
				return false;
			}

			// Error is cleared only once a configuration is given; the null path keeps the
			// previous value.
			Error = string.Empty;
			//Always serialize when the training is (supposed to be) changed.
			//Descriptor is also being used by the optimizer/batch skript generator.
			try
			{
				string newSerializedClassifier = MachineLearningSerializer.SaveConfiguration(conf).OuterXml;
				if (m_serializedClassifier != newSerializedClassifier)
				{
					m_serializedClassifier = newSerializedClassifier;
				}
			}
			catch (System.ArgumentOutOfRangeException)
			{
				// Each failure path drops the stored XML, so a stale training never stays next to
				// an error.
				m_serializedClassifier = null;
				//Thrown by MachineLearningSerializer.SaveConfiguration for example
				Error = "No usable training could be created. Try increasing the difference between the classes.";
				return false;
			}
			catch (System.OutOfMemoryException)
			{
				m_serializedClassifier = null;
				Error = "No usable training could be created. Try increasing the difference between the classes.";
				return false;
			}
			catch (Exception ex)
			{
				m_serializedClassifier = null;
				Error = "Can not serialize classifier to XML";
				LogManager.GetLogger(typeof(RandomForestClassifierDescriptor)).Error("Can not serialize classifier to XML", ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Update the database Id after successful save
		/// </summary>
		/// <param name="metadataId"></param>
		public void Saved(long metadataId)
		{
			// Equality and hash change here, so the descriptor must not sit in a hashed collection
			// while being saved.
			m_metaDataId = metadataId;
		}

		/// <summary>
		/// Restores the name and the serialized classifier together.
		/// Mainly for handling Undo/Redo.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="serializedClassifier"></param>
		public void Restore(string name, string serializedClassifier)
		{
			// Unlike the Name setter this raises no NameChanged event.
			m_name = name;
			m_serializedClassifier = serializedClassifier;
		}

		public override int GetHashCode()
		{
			return MetaDataId.GetHashCode();
		}

		public virtual bool Equals(RandomForestClassifierDescriptor otherTrainingDescriptor)
		{
			if (otherTrainingDescriptor == null)
			{
				return false;
			}
			return this.MetaDataId.Equals(otherTrainingDescriptor.MetaDataId);
		}

		public virtual int CompareTo(RandomForestClassifierDescriptor otherTrainingDescriptor)
		{
			if (otherTrainingDescriptor == null)
			{
				return 1;
			}
			return m_metaDataId.CompareTo(otherTrainingDescriptor.m_metaDataId);
		}

		public override string ToString()
		{
			return m_name;
		}
	}
}
