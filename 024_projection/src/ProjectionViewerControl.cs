/*
 * Hosts the projection viewer: a canvas fills the panel, and one of two settings panels is docked
 * above it, chosen from a three-entry mode list. The constructor builds the mode list, the child
 * panels and the canvas. It then restores the saved mode from preferences and replays a scope
 * change. Selecting a mode decides which settings panel is attached to the shared model and
 * canvas. Model changes and mode switches both run ClearProjectionStorageJob on the model's info
 * before reaching the panels. Free writes the mode back and detaches both panels and the canvas
 * storage.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using calnera.ImageAbstraction;

using calnera.browser;
// using calnera.browser.plugins; (not in this code base; nothing of it is used here)
using calnera.browser.preferences;
using calnera.shareui.controls;

using projection.viewer;

using Document = calnera.browser.Document;
using Bitmap = System.Drawing.Bitmap;
using ViewerSettingsBuilder = calnera.shareui.controls.ViewerSettingsBuilder;

namespace projection 
{
	class ProjectionViewerControl : Panel, ViewerControl, ScreenshotProvider
	{
		#region Fields

		/// <summary>
		/// Viewer model taken from the context and shared with whichever settings panel is active;
		/// its Info also supplies the canvas storage.
		/// </summary>
		ProjectionViewerModel m_model;

		Canvas m_canvas;

		ProjectionSettingsControl m_projectionSettingsControl;

		SectionalPlaneControl m_sectionalSettingsControl;

		/// <summary>
		/// Returned unchanged from GetViewerSettings, so its type is whatever the settings builder
		/// produces.
		/// </summary>
		object m_viewerSettingsControl;

		/// <summary>
		/// Mode list whose entries are later matched by Text, so the strings here, in ViewerMode
		/// and in OnSelectionChanged must stay identical.
		/// </summary>
		ProjectionViewerSettingsViewModel m_viewerSettingsModel;
		#endregion

		#region Constructor

		public ProjectionViewerControl( ViewerContext viewerContext )
        {
            // On any failure the partly built control is disposed before the exception is
            // rethrown, so child controls are not left behind.
            try
            {
    			m_model = (ProjectionViewerModel)viewerContext.getViewModel();
    			m_model.ProjectionModelChanged += new EventHandler<ProjectionModelChangedEventArgs>(OnProjectionModelChanged);
    
    			m_viewerSettingsModel = new ProjectionViewerSettingsViewModel();
    			var projectionViewerModel = new ProjectionViewerOptionViewModel() { Tooltip = "Projection", Text = "Projection" };
    			var orthoSliceViewerModel = new ProjectionViewerOptionViewModel() { Tooltip = "Orthoslicer", Text = "Orthoslicer" };
    			var sectionalPlaneViewerModel = new ProjectionViewerOptionViewModel() { Tooltip = "Sectional plane", Text = "Sectional plane" };
    			// Order matters: the ViewerMode setter selects by index, with 0 Projection, 1
    			// Orthoslicer and 2 Sectional plane.
    			m_viewerSettingsModel.Settings.Add(projectionViewerModel);
    			m_viewerSettingsModel.Settings.Add(orthoSliceViewerModel);
    			m_viewerSettingsModel.Settings.Add(sectionalPlaneViewerModel);
    			m_viewerSettingsControl = ViewerSettingsBuilder.GetProjectionViewerSettings( m_viewerSettingsModel );
    			// Subscribed before ViewerMode is assigned below. OnSelectionChanged uses both
    			// settings panels and the canvas, which are therefore created before that
    			// assignment.
    			m_viewerSettingsModel.SelectionChanged += OnSelectionChanged;
    
    			m_projectionSettingsControl = new ProjectionSettingsControl();
    			m_sectionalSettingsControl = new SectionalPlaneControl();
    			m_canvas = new Canvas();
    			m_projectionSettingsControl.Dock = DockStyle.Top;
    			m_sectionalSettingsControl.Dock = DockStyle.Top;
    			m_canvas.Dock = DockStyle.Fill;
    			// Only the canvas is added here; a settings panel is added when a mode is
    			// selected.
    			Controls.Add(m_canvas);
    
    			ProjectionInfo info = m_model.Info;
    			m_canvas.Storage = info.TargetStorage;
    			
    			int viewerMode = PreferencesNode.getInt32("ViewerMode", (int)ProjectionViewerMode.Projection);
    			// Any stored value outside the Projection to Sectional range falls back to
    			// Projection instead of being cast as is.
    			ViewerMode = viewerMode < (int)ProjectionViewerMode.Projection || viewerMode >(int)ProjectionViewerMode.Sectional ? ProjectionViewerMode.Projection : (ProjectionViewerMode)viewerMode;
    			
    			// Replays a scope change so both panels see the model's current document; an
    			// active sectional panel with auto update on starts a computation from here.
    			OnProjectionModelChanged(m_model, new ProjectionModelChangedEventArgs( ProjectionModelChanges.Scope ) );
            }
            catch
            {
                Dispose(true);
                throw;
            }
		}

		/// <summary>
		/// Counterpart to the constructor: it persists the current mode, then detaches both panels
		/// from model and canvas. Setting the sectional panel's Model to null also unsubscribes it
		/// from its document's plane data.
		/// </summary>
		public void Free()
		{
		    PreferencesNode.setInt32("ViewerMode", (int)ViewerMode);

			m_sectionalSettingsControl.Model = null;
			m_sectionalSettingsControl.Canvas = null;
			m_projectionSettingsControl.Model = null;
			m_projectionSettingsControl.Canvas = null;
			m_canvas.Storage = null;
			
	        // Keeps this control reachable until the cleanup calls above have finished.
	        GC.KeepAlive( this );
		}

		// implements ScreenshotProvider
		public virtual Bitmap getScreenshot()
		{
		    Bitmap result = m_canvas.CreateScreenshot();
		    GC.KeepAlive( this );
		    return result;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Derived from the selected list entry rather than stored; a Text matching none of the
		/// three names yields Projection. The setter maps Orthoslice to index 1, Sectional to 2 and
		/// any other value to 0.
		/// </summary>
		internal ProjectionViewerMode ViewerMode
		{
			get 
			{
				const string isoMode = "Projection";
				if( m_viewerSettingsModel.SelectedItem.Text == isoMode )
				{
				    GC.KeepAlive( this );
					return ProjectionViewerMode.Projection;
				}
				const string orthosliceMode = "Orthoslicer";
				if( m_viewerSettingsModel.SelectedItem.Text == orthosliceMode )
				{
				    GC.KeepAlive( this );
					return ProjectionViewerMode.Orthoslice;
				}
				const string sectionalMode = "Sectional plane";
				if( m_viewerSettingsModel.SelectedItem.Text == sectionalMode )
				{
				    GC.KeepAlive( this );
					return ProjectionViewerMode.Sectional;
				}

				return ProjectionViewerMode.Projection;
			}
			set
			{
				switch( value )
				{
					case ProjectionViewerMode.Orthoslice:
						m_viewerSettingsModel.SelectedItem = m_viewerSettingsModel.Settings[ 1 ];
						break;
					case ProjectionViewerMode.Sectional:
						m_viewerSettingsModel.SelectedItem = m_viewerSettingsModel.Settings[ 2 ];
						break;
					default:
						m_viewerSettingsModel.SelectedItem = m_viewerSettingsModel.Settings[ 0 ];
						break;
				}
			    GC.KeepAlive( this );
			}
		}

		internal SectionalPlaneControl SectionalControl
		{
			get{
				return m_sectionalSettingsControl;
				}
		}
		#endregion

		#region Private Methods

		#region Help

		protected override void OnHelpRequested( HelpEventArgs args )
		{
			// The help topic id is passed as is to the shared provider; marking the event handled
			// stops parent controls from also handling the help request.
			BrowserControls.ContextHelpProvider.ShowHelp( 9002 );
			args.Handled = true;
		    GC.KeepAlive( this );
		}

		/// <summary>
		/// Looked up again on every access; the constructor reads and Free writes the ViewerMode
		/// key through it.
		/// </summary>
		private IPreferencesNode PreferencesNode
		{
			get 
			{
				const string NODE = "com.calnera.browser.plugin.projection";
				IPreferencesNode result = calnera.Browser.PreferencesService.getPreferencesRootNode( NODE );
				GC.KeepAlive( this );
				return result;
			}
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Each model change first clears projection storage and then goes to both panels; a panel
		/// whose Model is null at that point has no model to take it from.
		/// </summary>
		private void OnProjectionModelChanged(Object sender, ProjectionModelChangedEventArgs e)
		{
            ClearProjectionStorageJob.Run(m_model.Info);

		    m_projectionSettingsControl.handleProjectionModelChanged(e.Changes);
            m_sectionalSettingsControl.handleProjectionModelChanged(e.Changes);
            GC.KeepAlive( this );
		}

		/// <summary>
		/// Projection and Orthoslicer share one panel that differs only in OrthoSliceMode, while
		/// Sectional plane uses the other. The inactive panel is detached from model and canvas
		/// before removal, so it no longer works on this model.
		/// </summary>
		private void OnSelectionChanged(object sender, ProjectionViewerOptionViewModel e)
		{
            ClearProjectionStorageJob.Run(m_model.Info);

			const string isoMode = "Projection";
			const string orthoSliceMode = "Orthoslicer";
			const string secPlaneMode = "Sectional plane";
			if( e.Text == isoMode )
			{
				m_sectionalSettingsControl.Model = null;
				m_sectionalSettingsControl.Canvas = null;
				m_projectionSettingsControl.Model = m_model;
				m_projectionSettingsControl.Canvas = m_canvas;
				m_projectionSettingsControl.OrthoSliceMode = false;
				Controls.Remove(m_sectionalSettingsControl);
				Controls.Add(m_projectionSettingsControl);

				m_projectionSettingsControl.Activated();
				m_projectionSettingsControl.Focus();
			}
			else if( e.Text == orthoSliceMode )
			{
				m_sectionalSettingsControl.Model = null;
				m_sectionalSettingsControl.Canvas = null;
				m_projectionSettingsControl.Model = m_model;
				m_projectionSettingsControl.Canvas = m_canvas;
				m_projectionSettingsControl.OrthoSliceMode = true;
				Controls.Remove(m_sectionalSettingsControl);
				Controls.Add(m_projectionSettingsControl);

				m_projectionSettingsControl.Activated();
				m_projectionSettingsControl.Focus();
			}
			else if( e.Text == secPlaneMode )
			{
				m_projectionSettingsControl.Model = null; 
				m_projectionSettingsControl.Canvas = null; 
				m_sectionalSettingsControl.Model = m_model;
				m_sectionalSettingsControl.Canvas = m_canvas;
				Controls.Remove(m_projectionSettingsControl);
				Controls.Add(m_sectionalSettingsControl);
				
				// Called after the panel is attached and added; on the sectional panel this reruns
				// the auto update for the current plane.
				m_sectionalSettingsControl.Activated();
				m_sectionalSettingsControl.Focus();

			}
		    GC.KeepAlive( this );
		}
		#endregion

		#endregion

		#region ViewerControl Members

        Control ViewerControl.getControl()
		{
			return this;
		}

        /// <summary>
        /// No separate key-handling control is offered; mouse input goes to the canvas, and no
        /// layered pane is provided.
        /// </summary>
        Control ViewerControl.getKeyControl()
		{
			return null;
		}

        Control ViewerControl.getMouseControl()
		{
			return m_canvas;
		}

        calnera.browser.drawing.LayeredPane ViewerControl.getLayeredPane()
		{
			return null;
		}

		object ViewerControl.GetViewerSettings()
		{
			return m_viewerSettingsControl;
		}

		#endregion
	}
}
