/*
 * Describes one analysis pipeline by its metadata id, its name and its serialized XML, and keeps
 * the details derived from that XML (description, created, modified, configuration hash) in step
 * with it. Every change to the XML goes through SetPipeline, which clears the cached hash,
 * re-reads the attributes of the root pipeline element and, unless told otherwise, sets the dirty
 * flag. Property setters raise PropertyChanged only when the value really changes. Descriptors
 * built from stored metadata start clean. Ones built from a bare name, or from non-null XML, start
 * dirty with INVALID_ID until Saved gives them an id. Equality, hashing and ordering use the
 * pipeline id alone.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Xml;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using calnera.analysis.core;
using calnera.analysisui.preferences;
using calnera.browser;
using calnera.ImageAbstraction;

namespace calnera.analysisui.documents
{
	/// <summary>
	///   PipelineDescriptor is a lightweight description of a <see cref="calnera.analysis.core.Pipeline" /> instance.
	/// </summary>
	/// <remarks>
	/// This class can be constructed with the PipelineId of the <see cref="Document"/> it belongs to.
	/// This can be used to identify the pipeline descriptor later on. When the SerializedPipeline is not yet loaded from the Metadata
	/// the description and other information from the pipeline can not be resolved.
	/// </remarks>

	public class PipelineDescriptor : IComparable<PipelineDescriptor>, IEquatable<PipelineDescriptor>
	{
		/// <summary>
		/// Copies every field, including the dirty flag and the cached hash, but no PropertyChanged
		/// subscribers, so CreateCopy yields a detached snapshot such as the ones
		/// DocumentPipelines.SavePipelines hands to its save command.
		/// </summary>
		private PipelineDescriptor(PipelineDescriptor other)
		{
			// Values
			m_id = other.m_id;
			m_name = other.m_name;
			m_serializedPipeline = other.m_serializedPipeline;
			m_configHash = other.m_configHash;
			m_isDirty = other.m_isDirty;

			// Details
			m_description = other.m_description;
			m_created = other.m_created;
			m_modified = other.m_modified;
		}

		internal PipelineDescriptor(string name)
		{
			// Starts dirty with no XML, so LoadPipeline does nothing for it and ConfigurationHash
			// is computed from an empty string.
			m_id = PipelineMetadata.INVALID_ID;

			m_name = name;
			m_isDirty = true;
		}

		internal PipelineDescriptor(string name, string serializedPipeline)
		{
			m_id = PipelineMetadata.INVALID_ID;

			m_name = name;
			// With non-null XML this parses the details and marks the descriptor dirty; with null
			// XML SetPipeline sees no change, and the descriptor stays clean.
			SetPipeline(serializedPipeline);
		}

		internal PipelineDescriptor(long id, string name, string serializedPipeline)
		{
			m_id = id;

			m_name = name;
			// markDirty is false because this constructor serves entries read back from metadata,
			// which already match what is stored.
			SetPipeline(serializedPipeline, false);
		}

		#region Public Properties

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name
		{
			get { return m_name; }
			set
			{
				if (m_name != value)
				{
					m_name = value;
					OnPropertyChanged(nameof(Name));
					// Renaming marks the descriptor dirty, so HasModifiedPipelines and
					// SavePipelines in DocumentPipelines pick it up.
					IsDirty = true;
				}
			}
		}

		public string Description
		{
			get { return m_description; }
			private set
			{
				if (m_description != value)
				{
					// Empty descriptions are stored as null, so reading back never yields an empty
					// string.
					m_description = string.IsNullOrEmpty(value) ? null : value;
					OnPropertyChanged(nameof(Description));
				}
			}
		}

		public DateTime Created
		{
			get { return m_created; }
			private set
			{
				if (m_created != value)
				{
					m_created = value;
					OnPropertyChanged(nameof(Created));
				}
			}
		}

		/// <summary>
		/// A hash value for the pipeline configuration. This changes with every modification.
		/// </summary>
		public string ConfigurationHash
		{
			get
			{
				if (m_configHash == null)
				{
					// Computed lazily and cached; SetPipeline resets the cache to null, so the
					// next read after any XML change recomputes it. Null XML is hashed as an empty
					// string.
					m_configHash = PipelineConfigurationHash.Create(SerializedPipeline ?? string.Empty);
				}

				return m_configHash;
			}
		}

		public DateTime Modified
		{
			get { return m_modified; }
			private set
			{
				if (m_modified != value)
				{
					m_modified = value;
					OnPropertyChanged(nameof(Modified));
				}
			}
		}

		public long PipelineId
		{
			get { return m_id; }
			private set
			{
				if (m_id != value)
				{
					m_id = value;
					OnPropertyChanged(nameof(PipelineId));
				}
			}
		}

		public string SerializedPipeline
		{
			get
			{
				return m_serializedPipeline;
			}
		}

		public bool IsDirty
		{
			get { return m_isDirty; }
			private set
			{
				if (m_isDirty != value)
				{
					m_isDirty = value;
					OnPropertyChanged(nameof(IsDirty));
				}
			}
		}
		#endregion

		public void LoadPipeline(Pipeline pipeline,bool? suppressWarnings)
		{
			// A persisted descriptor whose XML has not been read yet has nothing to load here
			// until CheckLoaded fills it.
			if(SerializedPipeline == null)
				return;
			if(!suppressWarnings.HasValue)
				suppressWarnings = AnalysisUIPreferences.SuppressPipelineWarningDialog; // default handling of pipeline warnings
			IErrorHandler errorHandler;
			if(suppressWarnings==true)
				errorHandler = new NullErrorHandler();
			else
				errorHandler = new calnera.browser.runtime.MessageBoxErrorHandler();	
			try
			{
				PipelineXml helper = new PipelineXml();
				helper.LoadXml(pipeline, SerializedPipeline, errorHandler);
			}
			catch (Exception ex)
			{
				// A parse failure is logged and then passed to the same handler, so with warnings
				// suppressed only the log records it.
				var log = LogManager.GetLogger(typeof(PipelineDescriptor));
				Log4NetCompatibility.Error(log, "Can not load pipeline from XML", ex);

				ErrorDescription error = new ErrorDescription(ex.Message);
				error.MainInstruction = "Error loading pipeline document.";

				errorHandler.HandleError(error);
			}
		}

		public bool HasContainerizedOperation()
		{
			if(this.SerializedPipeline==null)
				return false;
			string xml = this.SerializedPipeline;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);
				
				string id = "calnera.analysis.segmentation.DLSegmentationOperation";
				// Scans the settings of each operation with this type id; each settings text is
				// parsed as JSON and its ModelType checked. The first containerized model type
				// returns true, settings that fail to parse are skipped, and XML that cannot be
				// loaded returns false.
				foreach (var element in doc.SelectNodes("pipeline/operations/operation[@type-id=\"" + id + "\"]/settings").OfType<XmlElement>())
				{
					try
					{

						JObject jsettings = JObject.Parse(element.InnerText);
						var modetype =  (string)jsettings["ModelType"];
						if(modetype=="ContainerSemantic" || modetype == "ContainerInstance")
							return true;
					}
					catch
					{
						continue;
					}
				}

			}
			catch
			{
				return false;
			}
			return false;
		}

		internal void InternalSavePipeline(Pipeline pipeline,IErrorHandler errorHandler=null)
		{
			string xml = null;
			try
			{
				// A null pipeline leaves xml null, as does any serialization failure, and
				// SetPipeline then clears the stored XML.
				if (pipeline != null)
				{
					PipelineXml helper = new PipelineXml();
					XmlDocument doc = new XmlDocument();
					helper.Save(pipeline, doc, errorHandler??Browser.ErrorHandler);
					xml = doc.OuterXml;
					// The modified attribute is stamped only when the fresh XML differs from the
					// stored XML; the document is then serialized again so the stamp is part of
					// what is stored. An unchanged pipeline therefore leaves XML and dirty state
					// as they were.
					if (this.SerializedPipeline != xml)
					{
						pipeline.Modified = DateTime.Now;
						doc.DocumentElement.SetAttribute("modified", PipelineXml.DateTimeToString(pipeline.Modified));
						xml = doc.OuterXml;
					}
				}
			}
			catch(Exception ex)
			{
				xml = null;
				var log = LogManager.GetLogger(typeof(PipelineDescriptor));
				Log4NetCompatibility.Error(log, "Can not serialize pipeline to XML", ex);
			}

			SetPipeline(xml);
		}

		public void Saved(long metadataId)
		{
			PipelineId = metadataId;
			// The descriptor is clean only when a real id was assigned; Saved(INVALID_ID) leaves
			// it dirty.
			IsDirty = (m_id == PipelineMetadata.INVALID_ID);
		}

		public void CheckLoaded(Document document)
		{
			// Only persisted descriptors without XML are read back; PipelineMetadata.Read calls
			// Restore, so they stay clean.
			if (m_id != PipelineMetadata.INVALID_ID && SerializedPipeline == null)
			{
				PipelineMetadata.Read(document, this);
			}
		}

		/// <summary>
		/// Upgrade existing pipeline (XML) via command if necessary.
		/// </summary>
		/// <param name="newXml"></param>
		public void UpgradePipeline(string newXml)
		{
			SetPipeline(newXml);
		}

		/// <summary>
		/// Restores a pipeline and its settings, while clearing the modified state.
		/// </summary>
		/// <param name="name">The name of the pipeline.</param>
		/// <param name="serializedPipeline">The pipeline settings.</param>
		public void Restore(string name, string serializedPipeline)
		{
			// markDirty false keeps ModifyPipeline from setting the flag but cannot clear one
			// already set, hence the explicit reset after it.
			ModifyPipeline(name, serializedPipeline, false);
			IsDirty = false;
		}

		/// <summary>
		/// Modifies a pipeline and its settings, while marking the value as modified.
		/// </summary>
		/// <param name="name">The new name of the pipeline.</param>
		/// <param name="serializedPipeline">The new pipeline settings.</param>
		public void Modify(string name, string serializedPipeline)
		{
			const bool MARK_DIRTY = true;
			ModifyPipeline(name, serializedPipeline, MARK_DIRTY);
		}

		private void ModifyPipeline(string name, string serializedPipeline, bool markDirty)
		{
			SetPipeline(serializedPipeline, markDirty);

			// The name is set directly rather than through Name, so it is marked dirty only when
			// markDirty asks for it.
			if (m_name != name)
			{
				m_name = name;
				OnPropertyChanged(nameof(Name));

				if (markDirty)
					IsDirty = true;
			}
		}

		public void SetDescription(string description, bool updateTimestamps)
		{
			string xml = this.SerializedPipeline;
			// The XML is rewritten only when the description differs or timestamps are requested;
			// otherwise the same string reaches SetPipeline and nothing changes. Null or
			// unparseable XML throws inside the try, the catch swallows it and the old XML is
			// kept.
			if (description != m_description || updateTimestamps)
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(xml);
					XmlElement element = doc.DocumentElement;
					element.SetAttribute("description", description);
					if (updateTimestamps)
					{
						DateTime now = DateTime.Now;
						// created keeps its stored value, with now passed as the fallback when the
						// attribute is absent; modified is always set to now.
						DateTime created = PipelineXml.StringToDateTime(element.GetAttribute("created"), now);
						element.SetAttribute("created", PipelineXml.DateTimeToString(created));
						element.SetAttribute("modified", PipelineXml.DateTimeToString(now));
					}
					xml = doc.OuterXml;
				}
				catch
				{
				}
			}

			SetPipeline(xml);
		}

		internal PipelineDescriptor CreateCopy()
		{
			return new PipelineDescriptor(this);
		}

		#region IEquatable<PipelineDescriptor> Members

		public override int GetHashCode()
		{
			// Hashing matches Equals: both use only PipelineId, so all descriptors still holding
			// INVALID_ID compare equal to each other.
			return PipelineId.GetHashCode();
		}

		public override string ToString()
		{
			return m_name;
		}

		public virtual bool Equals(PipelineDescriptor otherPipelineDescriptor)
		{
			if (otherPipelineDescriptor == null)
				return false;

			return PipelineId.Equals(otherPipelineDescriptor.PipelineId);
		}

		#endregion

		#region IComparable<PipelineDescriptor> Members

		public virtual int CompareTo(PipelineDescriptor otherPipelineDescriptor)
		{
			if (otherPipelineDescriptor == null)
				return 1;
			// A null other sorts first; otherwise ordering is by id alone, so INVALID_ID (-1)
			// comes before any larger id.
			return m_id.CompareTo(otherPipelineDescriptor.m_id);
		}

		#endregion

		#region Implementation

		// Fields (their declarations were missing)
		private long m_id;
		private string m_name;
		private string m_serializedPipeline;
		private string m_configHash;
		private bool m_isDirty;
		private string m_description;
		private DateTime m_created;
		private DateTime m_modified;

		private void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void SetPipeline(string value, bool markDirty = true)
		{
			// Setting the same string again raises no events and leaves the dirty flag untouched.
			if(m_serializedPipeline != value)
			{
				m_serializedPipeline = value;
				m_configHash = null;
				//This updates some infos from XML data: description, created and modified.
				XmlInfo xmlInfo = LoadXmlInfo(SerializedPipeline);
				Description = xmlInfo.Description;
				Created = xmlInfo.Created;
				Modified = xmlInfo.Modified;

				if (markDirty)
					IsDirty = true;
			}
		}

		/// <summary>
		/// Loads additional information from the XML representation of the pipeline.
		/// </summary>
		/// <param name="serializedPipeline">A string containing the serialized pipeline metadata.</param>
		/// <returns>The complete metadata of the pipeline.</returns>
		private static XmlInfo LoadXmlInfo(string serializedPipeline)
		{
			XmlInfo result = new XmlInfo();

			if (serializedPipeline == null)
				return result;

			try
			{
				using (StringReader stringReader = new StringReader(serializedPipeline))
				using (XmlReader xmlReader = XmlReader.Create(stringReader))
				{
					// Only a root element named pipeline is read; otherwise the result keeps null
					// description and DateTime.MinValue dates. Modified falls back to Created,
					// which itself falls back to MinValue, and a parse error leaves whatever was
					// filled so far.
					if (xmlReader.IsStartElement("pipeline"))
					{
						result.Description = xmlReader.GetAttribute("description"); // Optional
						result.Created = PipelineXml.StringToDateTime(xmlReader.GetAttribute("created"), DateTime.MinValue);
						result.Modified = PipelineXml.StringToDateTime(xmlReader.GetAttribute("modified"), result.Created);
					}
				}
			}
			catch
			{
			}

			return result;
		}

		public static XmlInfo LoadSamplePipelineInfo(string filename)
		{
			// Returns null for a null name, an unreadable file or a root that is not pipeline;
			// created and modified are not read for samples.
			if (filename == null)
				return null;
			try
			{
				using (XmlReader xmlReader = XmlReader.Create(filename))
				{
					if (xmlReader.IsStartElement("pipeline"))
					{
						return new XmlInfo()
						{
							Description = xmlReader.GetAttribute("description"), // Optional
							URL = xmlReader.GetAttribute("url") // Optional
						};
					}
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Plain holder for the root-element attributes; URL is filled only by
		/// LoadSamplePipelineInfo.
		/// </summary>
		public class XmlInfo
		{
			public string Description { get; set; }
			public DateTime Created { get; set; }
			public DateTime Modified { get; set; }
			public string URL { get; set; }
		}
		#endregion
	}
}
