/*
 * Converts an analysis pipeline to and from an XML document whose root is a pipeline element. That
 * element holds operations, layout entries, exported custom features, an HCA setup and
 * compatibility settings. Loading goes through PrepareLoad, which reads the version attributes and
 * runs migration steps from the overrides helper on the document in place until it reaches the
 * latest version. Load then imports features, rebuilds the operations and reads the compatibility
 * settings. Problems are collected per component in a SerializationContext and reported once at
 * the end as a single grouped message, and further helpers read only the HCA setup, object tags or
 * features from a document.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.analysis.xml;
using calnera.objectstore.features.aggregation;
using calnera.objectstore.features.aggregation.json;

namespace calnera.analysis.core
{
	/// <summary>
	/// Helper class for storing and restoring a pipeline in XML format.
	/// </summary>
	public class PipelineXml
	{
		#region Static Members

		/// <summary>
		/// Version written into saved documents; a document whose read version is above it is
		/// rejected, and migration runs until a document reaches it.
		/// </summary>
		public static readonly Version CurrentVersion = SerializationContext.Latest;

		#endregion

		#region Constants

		public const string ATTR_CREATED = "created";
		public const string ATTR_DESCR = "description";
		public const string ATTR_ID = "id";
		public const string ATTR_MODIFIED = "modified";
		public const string ATTR_NAME = "name";
		public const string ATTR_TYPE_ID = "type-id";
		public const string ATTR_URL = "url";

		/// <summary>
		/// Component keys under which the SerializationContext groups messages;
		/// PublishErrorsAndWarnings lists these two separately from operation-named components.
		/// </summary>
		public const string COMPONENT_PIPELINE = "Pipeline";
		public const string COMPONENT_FEATURES = "Features";

		public const string TAG_FEATURE = "features";
		public const string TAG_LAYOUT = "layout";
		public const string TAG_LAYOUT_ITEM = "entry";
		public const string TAG_OP = "operation";
		public const string TAG_OP_LIST = "operations";
		public const string TAG_PIPELINE = "pipeline";
		public const string TAG_HCA_SETUP = "hca_setup";
		public const string TAG_COMPATIBILITY = "compatibility";
		#endregion

		#region Fields

		/// <summary>
		/// Supplies the migration steps, the operation descriptors by type id, and the test for
		/// fixed operations, whose names are neither saved nor loaded.
		/// </summary>
		private readonly IPipelineOverrides m_helper;

		#endregion


		#region ctor/dtor

		/// <summary>
		/// Initializes a new instance of the <see cref="PipelineXml" /> class.
		/// </summary>
		public PipelineXml() : this(new DefaultPipelineOverrides()) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="PipelineXml" /> class.
		/// </summary>
		/// <param name="helper">The helper.</param>
		public PipelineXml(IPipelineOverrides helper)
        {
			m_helper = helper;
        }

		#endregion


		#region Public members

		/// <summary>
		/// Loads the pipeline from the specified file.
		/// </summary>
		/// <param name="pipeline">The pipeline.</param>
		/// <param name="file">The file path.</param>
		/// <param name="errorHandler">The error handler.</param>
		/// <returns>The XML version that has been used to load the pipeline.</returns>
		public Version LoadFile(Pipeline pipeline, string file, IErrorHandler errorHandler)
        {
			// Any exception, including a file or XML parse failure or one escaping Load, becomes
			// one Abort error, and the undefined version is returned instead of throwing.
			try
            {
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load(file);
				return Load(pipeline, xmlDocument, errorHandler);
			}
			catch (Exception ex)
            {
				ErrorDescription error = new ErrorDescription(ex.Message, ex.StackTrace, ErrorSolution.Abort);
				errorHandler.HandleError(error);
				return SerializationContext.Version_Undefined;
			}
		}

		/// <summary>
		/// Loads the pipeline from an XML string.
		/// </summary>
		/// <param name="pipeline">The pipeline.</param>
		/// <param name="xml">The XML string.</param>
		/// <param name="errorHandler">The error handler.</param>
		public void LoadXml(Pipeline pipeline, string xml, IErrorHandler errorHandler)
        {
			// Same handling as LoadFile, except the version returned by Load is discarded.
			try
            {
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(xml);
				Load(pipeline, xmlDocument, errorHandler);
			}
			catch (Exception ex)
			{
				ErrorDescription error = new ErrorDescription(ex.Message, ex.StackTrace, ErrorSolution.Abort);
				errorHandler.HandleError(error);
			}
		}

		/// <summary>
		/// Loads the pipeline from an XML document.
		/// </summary>
		/// <param name="pipeline">The pipeline.</param>
		/// <param name="xmlDocument">The XML document.</param>
		/// <param name="errorHandler">The error handler.</param>
		/// <returns>The XML version that has been used to load the pipeline.</returns>
		public Version Load(Pipeline pipeline, XmlDocument xmlDocument, IErrorHandler errorHandler)
        {
			// The version starts undefined; PrepareLoad sets it only when the document is
			// accepted, so a rejected document returns the undefined version.
			SerializationContext context = new SerializationContext(SerializationContext.Version_Undefined, errorHandler);
			XmlElement pipelineElement;

			var ok = PrepareLoad(xmlDocument, context, out pipelineElement);
			// The pipeline is cleared even when PrepareLoad rejects the document, so a failed load
			// leaves it empty rather than holding its previous operations.
			pipeline.Clear();

			if (ok)
			{
				try
				{
					// Features are imported before any operation loads its settings, and
					// compatibility settings are read last.
					LoadFeatures(pipelineElement, context);
					LoadPipeline(pipeline, pipelineElement, context);
					LoadCompatibility(pipeline, pipelineElement);
				}
				finally
				{
					// activate first operation
					pipeline.ActivateFirstOperation();
				}
			}

			// The instruction is only shown if PublishErrorsAndWarnings finds messages; with no
			// errors it is shown only when warnings were recorded, which is what the upgrade
			// wording covers.
			string instruction;

			if (context.Errors.Count > 0)
            {
                instruction = "The analysis pipeline could not be loaded correctly.";
            }
            else
            {
                instruction = "The analysis pipeline has been upgraded. Results might differ.";
            }

            PublishErrorsAndWarnings(instruction, context);

            // This is the version the file was written with, not the latest version it was
            // migrated to.
            return context.Version;
        }

		/// <summary>
		/// Saves the pipeline to an XML document.
		/// </summary>
		/// <param name="pipeline">The pipeline.</param>
		/// <param name="xmlDocument">The XML document.</param>
		/// <param name="errorHandler">The error handler.</param>
		public void Save(Pipeline pipeline, XmlDocument xmlDocument, IErrorHandler errorHandler)
        {
			if (pipeline == null)
            {
				// The argument name passed here is the "pipeline" tag constant, which happens to
				// match the parameter name.
				throw new ArgumentNullException(TAG_PIPELINE);
			}

			if (xmlDocument == null)
			{
				throw new ArgumentNullException("xmlDocument");
			}

			var productName = GetProductName();
			// The product comment is appended as a document-level node; on an empty document it
			// ends up before the root element created below.
			xmlDocument.AppendChild(xmlDocument.CreateComment(productName));

			SerializationContext context = new SerializationContext(CurrentVersion, errorHandler);
			// Collects the feature ids referenced by feature operations, so only those custom
			// features are exported into the features element.
			HashSet<string> ids = new HashSet<string>();

			// An existing root element is reused, so callers may pass a document that already has
			// a pipeline element.
			XmlElement pipelineElement = xmlDocument.DocumentElement;

            if (pipelineElement == null)
			{
                pipelineElement = xmlDocument.CreateElement(TAG_PIPELINE);
                xmlDocument.AppendChild(pipelineElement);
            }

            //	store pipeline properties
            if (!String.IsNullOrEmpty(pipeline.Description))
            {
				pipelineElement.SetAttribute(ATTR_DESCR, pipeline.Description);
			}

			if (!String.IsNullOrEmpty(pipeline.Url))
			{
				pipelineElement.SetAttribute(ATTR_URL, pipeline.Url);
			}

			// Dates use the round-trip XML format, so StringToDateTime restores the same
			// DateTimeKind on load.
			pipelineElement.SetAttribute(ATTR_CREATED, DateTimeToString(pipeline.Created));
			pipelineElement.SetAttribute(ATTR_MODIFIED, DateTimeToString(pipeline.Modified));

			//	store operations
			var operationListElem = xmlDocument.CreateElement(TAG_OP_LIST);
			pipelineElement.AppendChild(operationListElem);

			for (int i = 0; i < pipeline.Count; i++)
			{
				OperationAdapter operation = pipeline[i];

				// Null slots are skipped, so a saved document can hold fewer operations than
				// pipeline.Count.
				if (operation == null)
                {
					continue;
                }

				OperationDescriptor descriptor = operation.OperationDescriptor;

				//	create element
				XmlElement operationElem = xmlDocument.CreateElement(TAG_OP);
				operationElem.SetAttribute(ATTR_TYPE_ID, descriptor.Identifier);
				operationElem.SetAttribute(ATTR_ID, operation.Identifier);

				// Fixed operations get no name attribute; LoadPipeline also skips naming them.
				if (!m_helper.IsFixedOperation(descriptor.Identifier))
				{
					operationElem.SetAttribute(ATTR_NAME, operation.Name);
				}

				// save operation settings - each operation decides here what should be saved
				operation.SaveSettings(operationElem, context);
			
				operationListElem.AppendChild(operationElem);

				// Only operations implementing IFeatureOperation add their feature ids.
				IFeatureOperation fo = operation.Operation as IFeatureOperation;
				if (fo != null)
				{
					ids.UnionWith(fo.GetFeatureIds());
				}
			}

			//	store layout
			var layoutElem = xmlDocument.CreateElement(TAG_LAYOUT);
			pipelineElement.AppendChild(layoutElem);

			// Each layout key becomes one entry element, with its value as the element's text and
			// the key in the name attribute.
			foreach (var key in pipeline.LayoutData.Keys)
			{
				var entryElem = xmlDocument.CreateElement(TAG_LAYOUT_ITEM);
				entryElem.SetAttribute(ATTR_NAME, key);
				entryElem.InnerText = pipeline.LayoutData[key];
				layoutElem.AppendChild(entryElem);
			}

			// The exported JSON is stored as CDATA; if the export yields an empty string no
			// features element is written, and LoadFeatures then imports nothing.
			var s = FeatureImportExport.ExportJson(ids);
			if (!String.IsNullOrEmpty(s))
			{
				var featuresElem = xmlDocument.CreateElement(TAG_FEATURE);
				pipelineElement.AppendChild(featuresElem);

				featuresElem.AppendChild(xmlDocument.CreateCDataSection(s));
			}

			//	store HCA setup
			if (!String.IsNullOrEmpty(pipeline.HcaSetup))
			{
				var hcaSetupElem = xmlDocument.CreateElement(TAG_HCA_SETUP);
				pipelineElement.AppendChild(hcaSetupElem);
				hcaSetupElem.InnerText = pipeline.HcaSetup;
			}

			// Compatibility settings are written only when present and non-empty; on load a
			// missing element yields a null text passed to FromJson.
			if (pipeline.CompatibilitySettings != null && pipeline.CompatibilitySettings.Count > 0)
			{
				var compatibilityElem = xmlDocument.CreateElement(TAG_COMPATIBILITY);
				pipelineElement.AppendChild(compatibilityElem);

				compatibilityElem.InnerText = BehaviorJsonConverter.ToJson(pipeline.CompatibilitySettings);
			}

			// add pipeline version to document
			pipelineElement.SetAttribute("version", context.Version.ToString());

			// add version with minimum documented pipeline interface to document
			var readVersion = PipelineReadVersion.GetMinimumReadVersion(pipeline, pipelineElement);
			pipelineElement.SetAttribute("read_version", readVersion.ToString());

			PublishErrorsAndWarnings("The analysis pipeline could not be saved correctly.", context);
		}

		/// <summary>
		/// Creates an empty pipeline.
		/// </summary>
		public string CreateEmptyPipeline()
        {
            // Saving a fresh pipeline yields a document with the product comment, created and
            // modified dates, empty operations and layout elements, and the version attributes;
            // any messages go to the null handler.
            var eh = new NullErrorHandler();
            Pipeline pipeline = new Pipeline(eh);
			XmlDocument xmlDocument = new XmlDocument();
			Save(pipeline, xmlDocument, eh);
            return xmlDocument.OuterXml;
        }

		internal static string GetProductName()
		{
			return $"Created by {AnalysisCore.Site.GetProductName()} 4.6.0 tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
		}

		public bool PrepareLoad(XmlDocument xmlDocument, SerializationContext serializationContext, out XmlElement pipelineElement)
        { 
			// Every message recorded here is grouped under the Pipeline component until another
			// component is set.
			serializationContext.CurrentComponent = COMPONENT_PIPELINE;

			// document element must be 'pipeline'
			if (xmlDocument == null)
			{
				serializationContext.Error("Invalid XML document.");
				pipelineElement = null;
				return false;
			}

			pipelineElement = xmlDocument.DocumentElement;

			// The root must be named exactly "pipeline"; anything else stops loading before any
			// migration.
			if (pipelineElement == null || pipelineElement.Name != TAG_PIPELINE)
			{
				serializationContext.Error("XML document has no 'pipeline' element.");
				return false;
			}

			//	get version
			Version pipelineVersion = null;

			if (!pipelineElement.HasAttribute("version"))
			{
				pipelineVersion = SerializationContext.Version2_10; // no version -> we assume the document is 2.10
			}
			else
			{
				try
				{
					pipelineVersion = new Version(pipelineElement.GetAttribute("version"));
				}
				catch (Exception)
				{
					serializationContext.Error("The pipeline has an invalid version and cannot be loaded.");
					return false;
				}
			}

			// Without a read_version attribute the document version is used; an unparsable
			// read_version records an error but does not stop loading.
			Version readVersion = pipelineVersion;
			if (pipelineElement.HasAttribute("read_version"))
			{
				try
				{
					readVersion = new Version(pipelineElement.GetAttribute("read_version"));
				}
				catch (Exception)
				{
					serializationContext.Error("The pipeline has an invalid read version.");
				}
			}

			Version currentPipelineVersion = pipelineVersion;

			// Example: a document with version 2.10 but a read_version above CurrentVersion is
			// rejected here, before any migration runs.
			if (readVersion > CurrentVersion)
			{
				serializationContext.Error("The pipeline has been created with a newer version of calnera Pro ({0}) and can not be loaded.", pipelineVersion);
				return false;
			}

			ICollection<IPipelineMigration> migrations = m_helper.GetMigrations();

			//	migrate pipelines documents to latest version - one migration step at a time
			while (pipelineVersion < PipelineXml.CurrentVersion)
            {
				// The first migration whose Matches accepts the current version runs; it reports
				// the version it produced, which drives the next round.
				IPipelineMigration migration = migrations.FirstOrDefault(m => m.Matches(pipelineVersion));
				if (migration == null)
				{
					// Migration not found
					break;
				}


				// Migrations rewrite the caller's XmlDocument in place, so after PrepareLoad the
				// document is in the latest format.
				migration.Run(xmlDocument, serializationContext, out Version newVersion);

				// The root is fetched again because a migration may replace the document element;
				// the out parameter then points at the migrated root.
				pipelineElement = xmlDocument.DocumentElement;
				if (pipelineElement == null || pipelineElement.Name != TAG_PIPELINE)
				{
					serializationContext.Error($"Failed to convert the analysis pipeline from version {pipelineVersion}.");
					return false;
				}

				pipelineVersion = newVersion;
			}

			// Reached when no migration matched a version below the latest, leaving the document
			// unconvertible.
			if (pipelineVersion < PipelineXml.CurrentVersion)
            {
				serializationContext.Error("The pipeline has an invalid version and cannot be loaded.");
				
				return false;
			}

			// The context records the original document version, which Load returns, while the
			// document itself is already migrated.
			serializationContext.Version = currentPipelineVersion;
			return true;
		}

		/// <summary>
		/// Converts a string into a DateTime value.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>The DateTime value.</returns>
		public static DateTime StringToDateTime(string value, DateTime defaultValue)
		{
			if (String.IsNullOrEmpty(value))
			{
				return defaultValue;
			}

			try
			{
				// RoundtripKind keeps the UTC, local or unspecified kind encoded in the string;
				// any parse failure falls back to the default.
				return System.Xml.XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Converts a DateTime value into a string.
		/// </summary>
		/// <param name="dateTime">DateTime value.</param>
		/// <returns>The string.</returns>
		public static string DateTimeToString(DateTime dateTime)
		{
			return System.Xml.XmlConvert.ToString(dateTime, XmlDateTimeSerializationMode.RoundtripKind);
		}
		 #endregion
		
		#region Private members
		private void LoadPipeline(Pipeline pipeline, XmlElement pipelineElement, SerializationContext context)
		{
			context.CurrentComponent = COMPONENT_PIPELINE;

			//	load pipeline properties
			pipeline.Description = pipelineElement.GetAttribute(ATTR_DESCR);
			pipeline.Url = pipelineElement.GetAttribute(ATTR_URL);
			// A missing or invalid created date becomes DateTime.MinValue, and a missing modified
			// date falls back to the created value.
			pipeline.Created = StringToDateTime(pipelineElement.GetAttribute(ATTR_CREATED), DateTime.MinValue);
			pipeline.Modified = StringToDateTime(pipelineElement.GetAttribute(ATTR_MODIFIED), pipeline.Created);

			// Properties above are still applied before an element without children is reported as
			// empty.
			if (pipelineElement.ChildNodes.Count == 0)
            {
				context.Error("The XML document is empty.");
				return;
			}

			//	load operations
			XmlElement operationListElem = (XmlElement)pipelineElement.SelectSingleNode(TAG_OP_LIST);
			if (operationListElem == null)
			{
				context.Error("Invalid XML document.");
				return;
			}

			// Operations that lack a type id or have an unknown type are reported and skipped, so
			// the remaining operations still load.
			foreach (XmlElement operationElem in operationListElem.GetElementsByTagName(TAG_OP))
            {
				string typeId = operationElem.GetAttribute(ATTR_TYPE_ID);

				if (string.IsNullOrEmpty(typeId))
                {
					context.Error("Operation without type identifier found.");
					continue;
				}

				OperationDescriptor descriptor = m_helper.GetOperationDescriptor(typeId);

				if (descriptor == null)
                {
					context.Error("Unsupported operation: " + typeId);
					continue;
				}
				
				string id = operationElem.GetAttribute(ATTR_ID);
                string name = operationElem.GetAttribute(ATTR_NAME);

                var operation = new OperationAdapter(descriptor);

				// Empty ids and names are generated by the pipeline, so documents without them
				// still give each operation an identifier.
				operation.Identifier = String.IsNullOrEmpty(id) ? pipeline.GenerateOperationIdentifier(operation) : id;
				if (!m_helper.IsFixedOperation(typeId))
				{
                    operation.Name = string.IsNullOrEmpty(name) ? pipeline.GenerateOperationName(operation) : name;
                }

				// The operation is added before its settings load, so it stays in the pipeline
				// even if LoadSettings throws.
				pipeline.InternalAdd(operation);

				// Errors raised while loading settings are grouped under the operation's name; the
				// component is reset afterwards so later messages go to Pipeline again.
				context.CurrentComponent = operation.Name;
				try
				{
					operation.LoadSettings(operationElem, context);
				}
				catch (Exception ex)
				{
					context.Error("Failed to load operation settings: " + ex.Message);
				}
				context.CurrentComponent = COMPONENT_PIPELINE; // back to pipeline component
			}

			//	load layout
			XmlElement layoutElem = (XmlElement)pipelineElement.SelectSingleNode(TAG_LAYOUT);
			if (layoutElem != null)
			{
				foreach (XmlElement entryElem in layoutElem.GetElementsByTagName(TAG_LAYOUT_ITEM))
				{
					string key = entryElem.GetAttribute(ATTR_NAME);
					string value = entryElem.InnerText;
					// Keys come from the name attribute; an entry without one adds an empty key.
					pipeline.LayoutData.Add(key, value);
				}
			}

			//	load hca setup
			XmlElement hcaSetupElement = (XmlElement)pipelineElement.SelectSingleNode(TAG_HCA_SETUP);
			if (hcaSetupElement != null)
			{
				pipeline.HcaSetup = hcaSetupElement.InnerText;
			}
		}
		
		private void LoadFeatures(XmlElement pipelineElement, SerializationContext context)
		{
			context.CurrentComponent = COMPONENT_FEATURES;

			XmlNode featureNode = pipelineElement.SelectSingleNode(TAG_FEATURE);
			if (featureNode != null)
			{
				try
				{
					// Import failures are recorded under the Features component instead of
					// aborting the load.
					FeatureImportExport.ImportJson(featureNode.InnerText, null);
				}
				catch (Exception ex)
				{
					context.Error("Could not import custom features: " + ex.Message);
				}
			}
		}

		private void LoadCompatibility(Pipeline pipeline, XmlElement pipelineElement)
		{
			// Reads only the first text node of the compatibility element; if the element or its
			// text is missing, null is passed to the converter.
			var value = pipelineElement.SelectSingleNode("compatibility/text()")?.Value;
			pipeline.CompatibilitySettings = BehaviorJsonConverter.FromJson(value);
		}

		private void PublishErrorsAndWarnings(string instruction, SerializationContext context)
        { 
			// publish errors and warnings through error handler
			if (context.Errors.Count > 0 || context.Warnings.Count > 0)
            {
                ErrorSolution okSolution = new ErrorSolution("OK");
                ErrorDescription desc = new ErrorDescription("", okSolution);
				// With errors present the report is an error; with warnings alone it is a
				// warning.
				desc.ErrorType = context.Errors.Count > 0 ? ErrorDescriptionType.Error : ErrorDescriptionType.Warning;

                desc.MainInstruction = instruction;
				if (context.Errors.Count > 0)
                {
					string oridDetail = string.Empty;
					string oridDetailOtherComp = string.Empty;
					string detailsFeatures = string.Empty;

					// Messages are grouped by component and listed in a fixed order: Pipeline
					// first, then operation components, then Features. For example, errors
					// {Pipeline: ["Unsupported operation: X"]} yield "Pipeline:", " - Unsupported
					// operation: X" and a blank line.
					foreach (var error in context.Errors)
					{
						if (error.Key == COMPONENT_PIPELINE)
						{
							oridDetail += COMPONENT_PIPELINE + ":\r\n";
							foreach (string s in error.Value)
							{
								oridDetail += " - " + s + "\r\n";
							}
							oridDetail += "\r\n";
						}
						else if(error.Key == COMPONENT_FEATURES)
						{
							detailsFeatures += COMPONENT_FEATURES + ":\r\n";
							foreach (string s in error.Value)
							{
								detailsFeatures += " - " + s + "\r\n";
							}
							detailsFeatures += "\r\n";
						}
						else
						{
							oridDetailOtherComp += error.Key + ":\r\n";
							foreach (string s in error.Value)
							{
								oridDetailOtherComp += " - " + s + "\r\n";
							}
							oridDetailOtherComp += "\r\n";
						}
					}

					// The "Errors:" and "Warnings:" headers appear only when both kinds of message
					// exist; otherwise the details start directly with the component groups.
					if (context.Warnings.Count > 0)
					{
						desc.Details += "Errors:\r\n";
					}

					desc.Details = desc.Details + oridDetail + oridDetailOtherComp + detailsFeatures + "\r\n";
                }
				
				if (context.Warnings.Count > 0)
				{
					string oridDetail = string.Empty;
					string oridDetailOtherComp = string.Empty;
					string detailsFeatures = string.Empty;

					foreach (var warning in context.Warnings)
					{
						if (warning.Key == COMPONENT_PIPELINE)
						{
							oridDetail += COMPONENT_PIPELINE + ":\r\n";
							foreach (string s in warning.Value)
							{
								oridDetail += " - " + s + "\r\n";
							}
							oridDetail += "\r\n";
						}
						else if (warning.Key == COMPONENT_FEATURES)
						{
							detailsFeatures += COMPONENT_FEATURES + ":\r\n";
							foreach (string s in warning.Value)
							{
								detailsFeatures += " - " + s + "\r\n";
							}
							detailsFeatures += "\r\n";
						}
						else
						{
							oridDetailOtherComp += warning.Key + ":\r\n";
							foreach (string s in warning.Value)
							{
								oridDetailOtherComp += " - " + s + "\r\n";
							}
							oridDetailOtherComp += "\r\n";
						}
					}

					if (context.Errors.Count > 0)
					{
						desc.Details += "Warnings:\r\n";
					}

					desc.Details += oridDetail + oridDetailOtherComp + detailsFeatures;
				}

				// All collected messages reach the handler as one description with a single OK
				// solution.
				context.ErrorHandler.HandleError(desc);
			}
		}

		public string GetHCASetup(string pipelineXml)
		{
			if (string.IsNullOrEmpty(pipelineXml))
			{
				return null;
			}

			XmlDocument xmlDocument;
			try
			{
				xmlDocument = new XmlDocument();
				// With no resolver, DTDs and external entities referenced by the string are not
				// fetched while parsing.
				xmlDocument.XmlResolver = null;
				xmlDocument.LoadXml(pipelineXml);
			}
			catch
			{
				// Unparsable XML yields null, the same as a missing HCA setup.
				return null;
			}

			return GetHCASetup(xmlDocument);
		}

		public string GetHCASetup(XmlDocument xmlDocument)
		{
			try
			{
				SerializationContext serializationContext = new SerializationContext(SerializationContext.Version_Undefined, new NullErrorHandler());
				// PrepareLoad migrates the caller's document in place, so this read-only helper
				// also changes the passed XmlDocument to the latest format.
				var ok = PrepareLoad(xmlDocument, serializationContext, out XmlElement pipelineElement);

				if (ok)
				{
					// The absolute path reads the setup from the migrated root; a rejected
					// document or any exception yields null.
					return xmlDocument.SelectSingleNode("/" + TAG_PIPELINE + "/" + TAG_HCA_SETUP)?.InnerText;
				}
			}
			catch { }

			return null;
		}

		public HcaSettings GetHcaSettings(string pipelineXml)
		{
			var hcaSetup = GetHCASetup(pipelineXml);
			// The TryParse result is ignored; callers get whatever the out parameter holds,
			// including when the setup is null or unparsable.
			HcaSettingsConverter.TryParse(hcaSetup, out HcaSettings hcaSettings);
			return hcaSettings;
		}

		public HcaSettings GetHcaSettings(XmlDocument xmlDocument)
		{
			var hcaSetup = GetHCASetup(xmlDocument);
			HcaSettingsConverter.TryParse(hcaSetup, out HcaSettings hcaSettings);
			return hcaSettings;
		}

		public ISet<ObjectTagInfo> ExtractObjectTags(XmlDocument xmlDocument)
		{
			ISet<ObjectTagInfo> set = new HashSet<ObjectTagInfo>();
			try
			{
				// Reads the raw document without migration; each outputs element must hold a JSON
				// array whose items may carry an ObjectTags array.
				var nodeList = xmlDocument.SelectNodes("pipeline/operations/operation/outputs");

				if (nodeList == null || nodeList.Count == 0)
				{
					return set;
				}

				foreach (XmlElement child in nodeList)
				{
					var json = JArray.Parse(child.InnerText);
					foreach (var op in json)
					{
						if(op["ObjectTags"] is JArray arr)
						{
							var tags = arr.ToObject<ObjectTagOutputIdentifier[]>();

							if (tags == null || tags.Length == 0)
							{
								continue;
							}

							foreach (var tag in tags)
							{
								// Tags without a name or marked inactive are left out.
								if (string.IsNullOrEmpty(tag.Name) || !tag.IsActive)
								{
									continue;
								}

								set.Add(new ObjectTagInfo() { Id = tag.Id, Name = tag.Name });
							}
						}
					}
				}
			}
			catch { }

			return set;
		}

		public void LoadOnlyFeatures(XmlDocument xmlDocument)
		{
            try
            {
				// Migrates the document in place and imports its custom features; the null handler
				// and the empty catch discard every error.
				SerializationContext serializationContext = new SerializationContext(SerializationContext.Version_Undefined, new NullErrorHandler());
				var ok = PrepareLoad(xmlDocument, serializationContext, out XmlElement pipelineElement);

				if (ok)
				{
					LoadFeatures(pipelineElement, serializationContext);
				}
			}
			catch { }
		}
		#endregion
	}

	/// <summary>
	/// Entry for pipeline properties in the ZIP container.
	/// </summary>
	class PipelineZipSpecEntry
	{
		/// <summary>
		/// Lowercase property names give the JSON keys directly under Json.NET's default naming.
		/// </summary>
		public string id { get; set; }
		public string path { get; set; }
		public string property { get; set; }
	}

	/// <summary>
	/// JSON structure for pipeline properties in the ZIP container.
	/// </summary>
	class PipelineZipSpec
	{
		public string application { get; set; }
		public string version { get; set; }
		public string created { get; set; }
		public string modified { get; set; }
		public string name { get; set; }
		public string description { get; set; }
		/// <summary>
		/// One entry per operation, each with an id, a path and a property value.
		/// </summary>
		public PipelineZipSpecEntry[] operations { get; set; }
	}
}
