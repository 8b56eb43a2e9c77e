using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.commands;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using imagecore.metadata;
using System.Text;
using calnera.browser.jobs;
using calnera.browser.labelprovider;

namespace projection
{
	//----------------------------------------------------------------------------------------------------
	/// <summary>
	/// Job that performs the Copy-to to the projection as new storage.
	/// </summary>
	internal class ProjectionSaveAsJob : ProjectionCalculatorJob
	{
		private string m_targetFileName;
		private string m_targetScopeId;
		private string m_targetScopeName;

		/// <summary>
		/// Save the projection as a new image set of the source document.
		/// </summary>
		/// <param name="info">Projection info describing this projection.</param>
		/// <param name="scopeName">Name of the new image set.</param>
		public static ProjectionSaveAsJob NewScope(ProjectionInfo info, string scopeName)
		{
			return new ProjectionSaveAsJob(info, null, null, scopeName);
		}

		/// <summary>
		/// Save the projection into an existing image set of the source document.
		/// </summary>
		/// <param name="info">Projection info describing this projection.</param>
		/// <param name="scopeId">Id of the target image set.</param>
		public static ProjectionSaveAsJob ExistingScope(ProjectionInfo info, string scopeId)
		{
			return new ProjectionSaveAsJob(info, null, scopeId, null);
		}

		/// <summary>
		/// Save the projection into a new document file.
		/// </summary>
		/// <param name="info">Projection info describing this projection.</param>
		/// <param name="fileName">File name of the new document.</param>
		public static ProjectionSaveAsJob NewFile(ProjectionInfo info, string fileName)
		{
			return new ProjectionSaveAsJob(info, fileName, null, null);
		}

		public override calnera.browser.jobs.JobResult run(IProgressMonitor progressMonitor)
		{
			Document document;

			// Without a file name the result goes into the source document, as a new image set or
			// an existing one.
			if (m_targetFileName == null)
			{
				// Store the projection in the source document
				document = m_info.Document;
			}
			else
			{
				// A new file gets a single image set with id "projection", sized to the chosen
				// channels and the source pixel type. That id is then used as the target image
				// set.
				ScopeDescription s = new ScopeDescription();
				s.Id = "projection";
				s.Channels = m_info.SourceChannels.Length;
				s.PixelType = m_info.SourceScope.PixelType;

				StackDescription stackDescription = new StackDescription();
				stackDescription.Scopes.Add(s);

				document = calnera.Browser.DocumentHandler.createDocument(m_targetFileName, stackDescription);
				m_targetScopeId = "projection";
			}

			if (document == null)
				return calnera.browser.jobs.JobResult.FAILED;

			// lock the document because we have to import
			// the projection data and add metadata.
			AcquireDocumentLock(document, true);

			// Storage is created only now because it depends on which document was chosen;
			// base.run then writes into it.
			m_info.TargetStorage = ProjectionStorage.CreateStorage(document, m_targetScopeId, m_targetScopeName);

			// Metadata and saving follow whatever base.run returned, so they also run when it
			// fails or is cancelled.
			calnera.browser.jobs.JobResult ret = base.run(progressMonitor);
			System.Text.StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("Projection: " + m_info.ProjectionName);
			stringBuilder.AppendLine("Document: " + m_info.Document.getFileName());
			stringBuilder.AppendLine("Image Set: " + ScopeLabelProvider.GetLabel(m_info.SourceScope));
			stringBuilder.Append("Channels: ");

			// Channels are listed comma-separated; an empty list leaves the line blank after
			// "Channels: ".
			if (m_info.SourceChannels.Length > 0)
			{
				stringBuilder.Append(m_info.SourceChannels[0]);
				int i = 1;
				if (1 < m_info.SourceChannels.Length)
				{
					do
					{
						uint channelIndex = m_info.SourceChannels[i];
						stringBuilder.Append(", " + channelIndex);
						i = i + 1;
					}
					while (i < m_info.SourceChannels.Length);
				}
			}

			stringBuilder.AppendLine();
			// Widths and heights are inclusive counts, e.g. X from 10 to 19 is recorded as width
			// 10.
			stringBuilder.AppendLine("X: " + m_info.RangeX.Start + ", Width: " + (uint)(1 - m_info.RangeX.Start + m_info.RangeX.End));
			stringBuilder.AppendLine("Y: " + m_info.RangeY.Start + ", Height: " + (uint)(1 - m_info.RangeY.Start + m_info.RangeY.End));
			stringBuilder.AppendLine("Plane: " + m_info.RangeZ.Start + " - " + m_info.RangeZ.End);
			stringBuilder.AppendLine("Time Point: " + m_info.RangeT.Start + " - " + m_info.RangeT.End);

			MetadataEntry metaEntry = new MetadataEntry();
			metaEntry.Name = "projection";
			metaEntry.StringValue = stringBuilder.ToString();
			metaEntry.Region = new MetadataRegion();
			metaEntry.Region.ScopeId = m_info.TargetStorage.Scope.Id;

			AddMetadataCommand cmd = new AddMetadataCommand(document, metaEntry);
			document.executeCommand(cmd);

			// Only a newly created file is saved here; changes to the source document are left for
			// it to save.
			if (document != m_info.Document)
			{
				// save document changes permanently
				Command saveCommand = calnera.Browser.CommandFactory.getSaveFileCommand(document);
				calnera.Browser.ExecuteCommand(saveCommand);
			}

			return ret;
		}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public override bool belongsTo(object family)
		{
			// Returning false keeps this job out of the storage family, so cancelling or clearing
			// that storage does not abort a save in progress.
			return false;
		}

		private ProjectionSaveAsJob(ProjectionInfo info, string targetFileName, string targetScopeId, string targetScopeName)
			: base(info)
		{
			m_targetFileName = targetFileName;
			m_targetScopeId = targetScopeId;
			m_targetScopeName = targetScopeName;
		}
	}
}
