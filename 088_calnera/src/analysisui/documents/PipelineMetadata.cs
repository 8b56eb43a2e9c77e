/*
 * Maps pipeline descriptors to and from a document's metadata store. Each pipeline is an entry
 * tagged AnalysisPipeline whose name is the pipeline name and whose string value is its XML. A
 * separate entry, whose name and tag are both the active-pipeline tag, holds the active pipeline's
 * id as decimal text. Every method opens its own store with CreateMetadataStore and disposes it
 * before returning. The writing methods first check that the image container allows metadata
 * changes, returning false if not, and raise the document's metadata-changed event after writing.
 */
using System.Collections.Generic;
using calnera.analysis.core;
using calnera.browser.commands;
using calnera.browser;
using calnera.ImageAbstraction;
using imagecore.metadata;

namespace calnera.analysisui.documents
{
	internal class PipelineMetadata
	{
		private const string METADATA_PIPELINE_TAG = "AnalysisPipeline";
		private const string METADATA_ACTIVEPIPELINE_TAG = "ActiveAnalysisPipeline_New";
		/// <summary>
		/// Id carried by descriptors that have no metadata entry yet.
		/// </summary>
		public const long INVALID_ID = -1; // -1 invalid id

		public static List<PipelineDescriptor> Load(Document document)
		{
			List<PipelineDescriptor> result = new List<PipelineDescriptor>();
			if (document == null)
				return result;

			MetadataQuery query = new MetadataQuery();
			query.Tag = METADATA_PIPELINE_TAG;
			query.Parts = MetadataEntryParts.Value;

			using (IMetadataStore store = document.CreateMetadataStore())
			{
				foreach (MetadataEntry entry in store.Query(query))
				{
					// Each entry becomes a clean descriptor, since this constructor does not mark
					// it dirty.
					result.Add(new PipelineDescriptor(entry.Id, entry.Name, entry.StringValue));
				}
				return result;
			}
		}

		public static PipelineDescriptor Load(Document document, long id)
		{
			if (document == null)
				return null;
			using (IMetadataStore store = document.CreateMetadataStore())
			{
				MetadataEntry entry = store.GetMetadataById(id, MetadataEntryParts.Value);
				if (entry == null)
					return null;
				return new PipelineDescriptor(entry.Id, entry.Name, entry.StringValue);
			}
		}

		public static bool Create(Document document, PipelineDescriptor descriptor)
		{
			if (document == null)
				return false;
			if (descriptor == null)
				return false;

			if (!document.ImageContainer.IsModificationAllowed(Modifications.Metadata))
				return false;

			MetadataEntry entry = new MetadataEntry();
			// After AddMetadata, entry.Id is handed to Saved, so the descriptor takes whatever id
			// the entry then carries and becomes clean only if that id is not INVALID_ID.
			entry.Id = descriptor.PipelineId;
			entry.Name = descriptor.Name;
			entry.StringValue = descriptor.SerializedPipeline;
			entry.Tags = new[] { METADATA_PIPELINE_TAG };

			using (IMetadataStore store = document.CreateMetadataStore())
			{
				store.AddMetadata(entry);
				descriptor.Saved(entry.Id);
				document.fireMetadataChanged(entry.Id, MetadataEventArgs.ChangeType.Create);
				return true;
			}
		}

		public static bool Read(Document document, PipelineDescriptor descriptor)
		{
			if (document == null)
				return false;
			if (descriptor == null)
				return false;

			using (IMetadataStore store = document.CreateMetadataStore())
			{
				MetadataEntry entry = store.GetMetadataById(descriptor.PipelineId, MetadataEntryParts.Value);
				if (entry == null)
					return false;

				descriptor.Restore(entry.Name, entry.StringValue);
				return true;
			}
		}

		public static bool Update(Document document, PipelineDescriptor newValue, PipelineDescriptor oldValue)
		{
			if (document == null)
				return false;

			if (newValue == null)
				return false;

			if (!document.ImageContainer.IsModificationAllowed(Modifications.Metadata))
				return false;

			using (IMetadataStore store = document.CreateMetadataStore())
			{
				MetadataEntry entry = store.GetMetadataById(newValue.PipelineId, MetadataEntryParts.Value);
				if (entry == null)
				{
					// A missing entry means the pipeline was never stored, so the update becomes a
					// create.
					return Create(document, newValue);
				}

				// Save the current state, in case the command will be undone
				if (oldValue != null)
					oldValue.Restore(entry.Name, entry.StringValue);

				// Update the value
				if (newValue != null)
				{
					entry.Name = newValue.Name;
					entry.StringValue = newValue.SerializedPipeline;
				}

				// Tags are reset to the pipeline tag on every update.
				entry.Tags = new[] { METADATA_PIPELINE_TAG };
				store.UpdateMetadata(entry);
				document.fireMetadataChanged(entry.Id, MetadataEventArgs.ChangeType.Edit);
				return true;
			}
		}

		public static bool Delete(Document document, PipelineDescriptor descriptor)
		{
			if (document == null)
				return false;

			if (descriptor == null)
				return false;

			if (!document.ImageContainer.IsModificationAllowed(Modifications.Metadata))
				return false;

			using (IMetadataStore store = document.CreateMetadataStore())
			{
				// Returns true once the checks pass, whether or not an entry with that id existed.
				store.RemoveMetadata(descriptor.PipelineId);
				document.fireMetadataChanged(descriptor.PipelineId, MetadataEventArgs.ChangeType.Delete);
				return true;
			}
		}

		public static long GetActivePipelineId(Document document)
		{
			long identifier = PipelineMetadata.INVALID_ID;

			if (document == null)
				return identifier;


			MetadataQuery query = new MetadataQuery();
			query.Tag = METADATA_ACTIVEPIPELINE_TAG;
			query.Name = METADATA_ACTIVEPIPELINE_TAG;
			query.Parts = MetadataEntryParts.Value;

			using (IMetadataStore store = document.CreateMetadataStore())
			{
				// With no entry, INVALID_ID is returned.
				MetadataEntry entry = store.QueryFirst(query);
				if (entry == null)
					return identifier;

				// A value that does not parse makes TryParse set identifier to 0, not INVALID_ID;
				// for example "abc" yields 0.
				long.TryParse(entry.StringValue, out identifier);
				return identifier;
			}
		}

		public static bool SetActivePipelineId(Document document, long newValue, out long oldValue)
		{
			// oldValue stays INVALID_ID when no entry existed before.
			oldValue = PipelineMetadata.INVALID_ID;

			if (document == null)
				return false;

			if (!document.ImageContainer.IsModificationAllowed(Modifications.Metadata))
				return false;

			MetadataQuery query = new MetadataQuery();
			query.Tag = METADATA_ACTIVEPIPELINE_TAG;
			query.Name = METADATA_ACTIVEPIPELINE_TAG;
			query.Parts = MetadataEntryParts.Value;

			using (IMetadataStore store = document.CreateMetadataStore())
			{
				MetadataEntry entry = store.QueryFirst(query);
				if (entry == null)
				{
					entry = new MetadataEntry();
					entry.Name = METADATA_ACTIVEPIPELINE_TAG;
					entry.StringValue = newValue.ToString();
					entry.Tags = new[] { METADATA_ACTIVEPIPELINE_TAG };

					store.AddMetadata(entry);
					document.fireMetadataChanged(entry.Id, MetadataEventArgs.ChangeType.Create);
				}
				else
				{
					// oldValue is the previously stored id, or 0 if that text does not parse.
					long.TryParse(entry.StringValue, out oldValue);
					string newValueString = newValue.ToString();
					// Nothing is written and no event is raised when the text already matches:
					// stored "5" and newValue 5 just return true.
					if (entry.StringValue != newValueString)
					{
						entry.StringValue = newValue.ToString();

						store.UpdateMetadata(entry);
						document.fireMetadataChanged(entry.Id, MetadataEventArgs.ChangeType.Edit);
					}
				}
				return true;
			}
		}
	}
}
