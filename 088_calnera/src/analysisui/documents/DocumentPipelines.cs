using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using imagecore.metadata;
using calnera.analysis.core;
using calnera.analysisui.commands;
using calnera.analysisui.preferences;
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
// using Ookii.Dialogs.Wpf; (not in this code base; nothing of it is used here)
using Microsoft.Extensions.Logging;

namespace calnera.analysisui.documents
{
	/// <summary>
	/// A container for inline pipelines
	/// </summary>
	public class DocumentPipelines
	{
		/// <summary>
		/// The instance reloads from metadata whenever a restore point snapshot is restored or an
		/// open-type command runs, so in-memory edits never outlive those events.
		/// </summary>
		private DocumentPipelines(Document document)
		{
			m_document = document;
			document.RestorePointManager.SnapshotRestored += delegate
			                                                 {
				                                                 Reset();
			                                                 };
			document.CommandStackChanged += OnDocument_CommandStackChanged;

			Reset();
		}

		/// <summary>
		/// Gets the pipeline container for the specified document.
		/// </summary>
		/// <param name="document">The document to retrieve the container for.</param>
		/// <returns>The pipeline container.</returns>
		[return: NotNullIfNotNull(nameof(document))]
		public static DocumentPipelines GetInstance(Document document)
		{
			if (document == null)
				return null;

			// One container per document is cached in the document's user data under a fixed key,
			// so every caller sees the same list and active pipeline.
			document.UserData.GetData("DocumentPipelines", out var data);
			if (data is not DocumentPipelines result)
			{
				result = new DocumentPipelines(document);
				document.UserData.SetData("DocumentPipelines", result);
			}
			return result;
		}

		public static IReadOnlyList<PipelineDescriptor> GetDocumentPipelines(Document document)
		{
			DocumentPipelines inst = GetInstance(document);
			if (inst != null)
				return inst.Pipelines;
			return Array.Empty<PipelineDescriptor>();
		}

		public PipelineDescriptor ActivePipeline
		{
			get
			{
				return m_activePipeline;
			}
			set
			{
				lock (m_syncRoot)
				{
					if (m_activePipeline != value)
					{
						m_activePipeline = value;
						m_isDirty = true;
					}
				}
			}
		}

		public bool ActivePipelineModified
		{
			get { return m_isDirty; }
		}

		public IReadOnlyList<PipelineDescriptor> Pipelines
		{
			get { return m_pipelines; }
		}

		public event ListChangedEventHandler ListChanged;

		private void OnListChanged(ListChangedEventArgs e)
		{
			ListChanged?.Invoke(this, e);
		}

		public bool HasModifiedPipelines()
		{
			lock (m_syncRoot)
				return m_pipelines.Any(x => x.IsDirty);
		}

		public PipelineDescriptor AddNewPipeline(string name = null)
		{
			return AddNewPipeline(name, null, true);
		}

		public PipelineDescriptor AddNewPipeline(string name, string serializedPipeline, bool activate)
		{
			PipelineDescriptor instance;
			int index;

			lock (m_syncRoot)
			{
				// A taken name gets a numeric suffix, e.g. "Pipeline" becomes "Pipeline 2" when
				// "Pipeline" exists.
				name = PipelineNaming.CreateUniqueName(name, x => m_pipelines.Any(y => y.Name == x));

				if (serializedPipeline == null)
				{
					PipelineXml helper = new PipelineXml();
					serializedPipeline = helper.CreateEmptyPipeline();
				}

				// Remark: Do not write anything to the document metadata. So changes can be undone.
				instance = new PipelineDescriptor(name, serializedPipeline);

				index = m_pipelines.Count;

				m_pipelines.Add(instance);
			}
			// The event is raised outside the lock so handlers can call back into this container
			// without blocking.
			OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));

			if (activate)
				ActivePipeline = instance;

			// Saving right after adding turns the addition into a command, so it can be undone.
			SavePipelines();

			// The instance is looked up again by name, so the result is null if a handler has
			// removed it meanwhile.
			return m_pipelines.FirstOrDefault(x => x.Name == instance.Name);
		}

		/// <summary>
		/// Adds a new <see cref="PipelineXml"/> from a <see cref="SamplePipeline"/>
		/// </summary>
		/// <param name="samplePipeline"><see cref="SamplePipeline"/></param>
		/// <param name="activate">Indicates if the pipeline should be activated as soon as it is added.</param>
		/// <returns>The descriptor or <value>null</value>.</returns>
		internal PipelineDescriptor AddFromSample(SamplePipeline samplePipeline, bool activate)
		{
			string content = samplePipeline.TryGetPipelineConent();
			if (content == null)
				return null;

			return AddNewPipeline(samplePipeline.Name, content, activate);
		}

		/// <summary>
		/// Saves all modified pipelines in a new command, so these operations could also be restored.
		/// </summary>
		public void SavePipelines()
		{
			// Get a snapshot of all instances and the active one. Reset the dirty flag after that
			PipelineDescriptor[] instances;
			PipelineDescriptor active;

			lock (m_syncRoot)
			{
				instances = m_pipelines.Where(x => x.IsDirty).ToArray();
				active = m_activePipeline;

				m_activePipeline = null;
				m_isDirty = false;
			}

			// Create copies of these values, so we have a save undo/redo state
			PipelineDescriptor[] instances2 = new PipelineDescriptor[instances.Length];
			PipelineDescriptor active2 = null;
			for (int i = 0; i < instances.Length; i++)
			{
				instances2[i] = instances[i].CreateCopy();
				if (instances[i] == active)
					active2 = instances2[i];
			}

			// An unmodified active pipeline still needs a copy so the command can record which
			// pipeline is active.
			if (active != null && active2 == null)
				active2 = active.CreateCopy();

			Browser.ExecuteCommand(new SaveAllPipelinesCommand(m_document, instances2, active2));
		}

		public bool DeletePipeline(PipelineDescriptor descriptor)
		{
			int index = -1;
			// A pipeline stored in metadata is deleted through a command so it can be undone; one
			// never saved is only dropped from the list.
			if (descriptor.PipelineId != PipelineMetadata.INVALID_ID)
			{
				return Browser.ExecuteCommand(new DeletePipelineCommand(m_document, descriptor));
			}
			else
			{
				lock (m_syncRoot)
				{
					if (descriptor.PipelineId == PipelineMetadata.INVALID_ID)
					{
						index = m_pipelines.FindIndex(x => x == descriptor);
					}
					else
					{
						index = m_pipelines.IndexOf(descriptor);
					}

					if (index >= 0)
						m_pipelines.RemoveAt(index);
				}

				if (index >= 0)
				{
					OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Rebuilds the list from document metadata, keeping existing descriptor objects where the
		/// stored id still exists so bound views keep their references.
		/// </summary>
		public void Reset()
		{
			lock (m_syncRoot)
			{
				List<PipelineDescriptor> savedPipelines = PipelineMetadata.Load(m_document);
				bool isOpenForDocument = IsPipelineOpenForDocument();

				// Remove inline pipelines and restore other values
				for (int i = m_pipelines.Count - 1; i >= 0; i--)
				{
					PipelineDescriptor descriptor = m_pipelines[i];

					// The active pipeline is kept as is while an experiment is open for the
					// document, so its unsaved edits survive.
					if (descriptor == ActivePipeline && isOpenForDocument)
						continue;

					if (descriptor.PipelineId == PipelineMetadata.INVALID_ID)
					{
						m_pipelines.RemoveAt(i);
					}
					else
					{
						PipelineDescriptor saved = savedPipelines.FirstOrDefault(x => x.PipelineId == descriptor.PipelineId);
						if (saved == null)
						{
							m_pipelines.RemoveAt(i);
						}
						else
						{
							descriptor.Restore(saved.Name, saved.SerializedPipeline);
						}
					}
				}

				// Add new ones
				foreach (PipelineDescriptor saved in savedPipelines)
				{
					if (!m_pipelines.Any(x => x.PipelineId == saved.PipelineId))
						m_pipelines.Add(saved);
				}

				// The stored active id is used unless an experiment keeps the current active
				// pipeline; an id with no match leaves it null.
				if (m_activePipeline == null || !isOpenForDocument)
				{
					long activeId = PipelineMetadata.GetActivePipelineId(m_document);
					ActivePipeline = m_pipelines.FirstOrDefault(pd => pd.PipelineId == activeId);
				}
				// Setting ActivePipeline above marks the container dirty; a reload is not a user
				// change, so the flag is cleared.
				m_isDirty = false;
			}

			OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
		}

		private bool IsPipelineOpenForDocument()
		{
			return PipelineService.GetExperimentAdapter(m_document)?.Experiment != null;
		}

		private void OnDocument_CommandStackChanged(object sender, CommandStackEventArgs e)
		{
			if (e.Command != null && e.Command.ChangeType == ChangeType.Open)
				Reset();
		}

		private readonly Document m_document;
		private readonly List<PipelineDescriptor> m_pipelines = new List<PipelineDescriptor>();
		private PipelineDescriptor m_activePipeline;
		private bool m_isDirty; // Dirty if the ActivePipeline changed.
		private readonly object m_syncRoot = new object();
	}
}
