/*
 * Plugs the machine learning trainer into the browser. One object answers every extension point
 * and registers a menu action, a drawing tool, a view panel and a preference page. The action
 * needs the 2D stack viewer: it offers to switch to it, shows the trainer panel, and starts a new
 * training when its user data is a true bool. The tool is enabled by a validator that requires
 * machine learning data on the viewer context and a listed viewer factory id.
 */
using calnera.browser.commands;
using calnera.browser.conversion;
using calnera.browser.runtime;
using System.Windows.Forms;
using calnera.ImageAbstraction;
using calnera.browser.jobs;
using calnera.browser.urns;
using static calnera.BrowserUI;
using calnera.browser.model;
using System.Windows.Forms.Integration;
using calnera.browser.MachineLearningPalette.palettes;
using calnera.browser.MachineLearningPalette.model;
using calnera.browser.MachineLearningPalette.Resources;
using calnera.analysis.classifier.classifier.model;
using calnera.browser.MachineLearningPalette.tool;
using calnera.browser.shell;
using analysisoperations.classifier;

namespace calnera.browser.MachineLearningPalette
{
	[PluginFeature(36)]
	public class MachineLearningPlugin : IPlugin, IActionProvider, IToolProvider, IViewPanelProvider, IPreferencePageProvider
	{
		/// <summary>
		/// Returns itself whatever the id, since this class implements each provider interface the
		/// host asks for.
		/// </summary>
		public object getExtensionObject(string extensionPointId)
		{
			return this;
		}

		public void registerPreferencePages(PreferencePageRegistry registry)
		{
			registry.registerPreferencePage(new MLPreferencePage());
			// Besides registering the page, this loads the two stored preferences into static
			// fields, with false as the default when a key is absent. Code reading those fields
			// before registration sees their initial values.
			MachineLearningPreferencens.PreferenceShowGiniImportance = MachineLearningPreferencens.PreferencesNode.getBoolean("show_gini_importance", false);
			MachineLearningPreferencens.PreferenceUseGPUForInference = MachineLearningPreferencens.PreferencesNode.getBoolean("try_use_GPU_for_Inference", false);
		}

		#region IActionProvider Members

		void IActionProvider.registerActions(ActionManager actionManager)
		{
			var action = new MachineLearningAction();
			actionManager.addAction(action, new WritableObjectsActionEnabler());
		}

		#endregion

		#region IToolProvider Members

		void IToolProvider.registerTools(ToolManager toolManager)
		{
			// Restricts the drawing tool to the 2D stack viewer; the validator also requires
			// machine learning data on the context.
			PCPanelDrawToolUIContributionValidator validator = new PCPanelDrawToolUIContributionValidator(new[] { "stackviewmodule.viewer.2D" });
			ObjectEditToolEnabler enabler = new();
			
			toolManager.addTool(new DrawToolInfoML(), validator, enabler);
		}

		#endregion

		#region IViewPanelProvider Members

		void IViewPanelProvider.registerViewPanels(ViewPanelRegistry registry)
		{
			registry.registerPanel(new MLViewPanelDescriptor());
		}

		#endregion
	}

	class MachineLearningAction : UIContributionInfo
	{
		public MachineLearningAction()
		{
			id = "machinelearning.actions.ShowTrainigPanel";
			label = ResourceStrings.ImageML_Header_Title;
			sortLabel = "4";
			menubarPath = "Analysis/MachineLearning";
		}

		public override void Run(ViewerContext viewerContext, object userData)
		{
			if (viewerContext.getViewerFactoryId() != "stackviewmodule.viewer.2D")
			{
				// OK switches the current viewer to 2D and carries on; Cancel returns without
				// showing the panel.
				var messageResult = MessageBox.Show("The Machine Learning Training can only be used in the 2D Viewer. Do you want to switch to the 2D Viewer and open the Machine Learning Trainer?",
					 "Image ML Trainer", MessageBoxButtons.OKCancel);

				if (messageResult == DialogResult.Cancel)
				{
					return;
				}

				Browser.ExecuteCommand(CommandFactory.getChangeViewerTypeCommand("stackviewmodule.viewer.2D", viewerContext));
			}

			// Runs after any viewer switch, so the panel opens on the same context, which is now
			// in 2D.
			IViewPanel viewPanel = calnera.BrowserUI.ViewerManager.ShowViewPanel(viewerContext, MLViewPanelDescriptor.MACHINELEARNINGVIEWPANEL_ID);

			// Only a boxed true bool starts a new training; null, false or any other type just
			// shows the panel, as does a panel that is not an MLViewPanel.
			bool? isNewSegmentation = userData as bool?;

			if (isNewSegmentation != null && isNewSegmentation.HasValue && isNewSegmentation.Value)
			{
				MLViewPanel mlViewPanel = viewPanel as MLViewPanel;
				if (mlViewPanel != null)
				{
					mlViewPanel.CreateNewTraining();
				}
			}
		}
	}

	class MLViewPanelDescriptor : ViewPanelDescriptor
	{
		public static readonly string MACHINELEARNINGVIEWPANEL_ID = "machinelearning.viewpanel";

		public MLViewPanelDescriptor()
		{
			this.Id = MACHINELEARNINGVIEWPANEL_ID;
			this.Name = "Machine Learning Trainer";
		}

		public override IViewPanel CreateViewPanel(ViewerContext viewerContext)
		{
			MLViewPanel mlViewPanel = new MLViewPanel();

			// Binds the new panel to the viewer context before the registry gets it.
			mlViewPanel.SubViewChanged(viewerContext);

			return mlViewPanel;
		}
	}

	public class PCPanelDrawToolUIContributionValidator : UIContributionValidator
	{
		protected string[] m_supportedViewerIds = null;

		public PCPanelDrawToolUIContributionValidator(params string[] viewerFactoryIds)
		{
			m_supportedViewerIds = viewerFactoryIds;
		}

		/// <summary>
		/// True only when the context exists, has machine learning data attached, and its viewer
		/// factory id exactly equals one of the ids given to the constructor.
		/// </summary>
		public override bool isValid(ViewerContext viewerContext)
		{
			if (viewerContext == null)
				return false;

			if (MachineLearningData.Get(viewerContext) == null)
				return false;

			string viewerFactoryId = viewerContext.getViewerFactoryId();

			for (int i = 0; i < m_supportedViewerIds.Length; i++)
			{
				if (m_supportedViewerIds[i] == viewerFactoryId)
				{
					return true;
				}
			}

			return false;
		}
	}
}
