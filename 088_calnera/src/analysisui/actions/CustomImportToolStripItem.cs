/*
 * Adds a menu item that, when clicked, asks the user for a tag, applies it to the selected objects
 * through a browser command, then wraps Operation in an OperationAdapter and adds it to the
 * experiment's pipeline. Each lookup returns quietly if something it needs is missing, so nothing
 * happens without a stack view, pipeline, valid insert range, object store and scope.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
// using Analysis.Integration; (no such namespace; nothing of it is used here)
using calnera.analysis.core;
using calnera.analysis.operations;
using calnera.analysis.ui;
using calnera.analysisui.commands;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;

namespace calnera.analysisui.actions
{
	[DesignerCategory("Generic")]
	internal class CustomImportToolStripItem : ToolStripMenuItem
	{
		/// <summary>
		/// OnClick reads Operation, ViewerContext and Selection, so the creator must set all three
		/// before the item can be clicked.
		/// </summary>
		public OperationDescriptor Operation;
		public ViewerContext ViewerContext;
		public long[] Selection;

		public CustomImportToolStripItem()
			: base("Import to Pipeline")
		{
		}

		protected override void OnClick(EventArgs e)
		{
			var stackViewModel = ViewerContext?.getStackViewModel();
			if (stackViewModel == null) return;
			var experimentAdapter = PipelineService.GetExperimentAdapter(ViewerContext.getDocument());
			var experiment = experimentAdapter?.Experiment;
			var pipeline = experiment?.Pipeline;
			if (pipeline == null) return;
			// The insert range is checked before any dialog opens, so the user is never asked for
			// a tag when the operation cannot be inserted.
			PipelineInsertRange insertRange = pipeline.GetInsertRange(Operation);
			if (!insertRange.IsValid) return;
			var objectStoreFactory = DocumentObjectStore.GetStore(stackViewModel.getDocument(), (stackViewModel.ObjectSettings.UseAnalysis));
			if (objectStoreFactory == null) return;
			var scope = stackViewModel.getScope();
			if (scope == null) return;
			string[] tags;
			// The commands object is disposed as soon as the existing tag names are read, before
			// the modal dialog opens.
			using (IObjectStoreCommands commands = objectStoreFactory.CreateCommands()) {
				var scopeID = commands.GetScopeID(scope);
				var tagObjects = commands.GetTagsForScope(scopeID);
				tags = tagObjects.Select(dbTag => dbTag.Name).ToArray();
			}
			string tag;
			using (AddObjectTagDialog dialog = new AddObjectTagDialog()) {
				dialog.Tags = tags;
				// Cancelling returns before any tag is written or any operation is added.
				if (BrowserUI.WindowManager.showDialog(dialog) != DialogResult.OK) return;
				tag = dialog.GetTag();
			}
			var addCommand = new AddObjectTagCommand(ViewerContext.getDocument());
			addCommand.SetObjectIds(Selection);
			addCommand.SetTag(tag);
			// This uses the same analysis-store flag as the store used to list the scope's tags.
			addCommand.UseAnalysisStore = stackViewModel.ObjectSettings.UseAnalysis;

			Browser.ExecuteCommand(addCommand);

			var adapter = new OperationAdapter(Operation);

			// Only import-objects operations receive the chosen tag, as their single input tag;
			// other operations are added unchanged.
			if (adapter.Operation is IImportObjectsOperation) {
				var operation = (IImportObjectsOperation)adapter.Operation;
				operation.TagsForInput = new string[] { tag };
			}

			AnalysisCommands.AddOperation(experiment, adapter, insertRange.Last);
		}
	}
}
