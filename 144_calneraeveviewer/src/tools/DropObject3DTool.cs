/*
 * Registers a toolbar tool that places markers or spheres in the 3D viewer. A single
 * DropObject3DModel is built with the tool and shared across activations. Each activation attaches
 * the reused options bar, derives default, minimum and maximum diameters from the scope's pixel
 * size, creates a fresh interactor on the shared model, subscribes to document object changes and
 * loads the scope's tag names. Deactivation reverses the subscription, cursor and options bar and
 * drops the per-activation references. Mode changes on the model switch the cursor.
 */
using calnera.browser;
using calnera.browser.util;
using BrowserControls;
using System.Linq;
using calnera.visionui;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.units;
using calnera.eve;
using calnera.objectstore.styles;
using calnera.objectstore;
using System.ComponentModel;
using calnera.eve.model;
using calnera.eveviewer.Properties;

namespace calnera.eveviewer.tools
{
    // Plugin/command that allows the user to drop a 3d object into the viewer.
    internal class DropObject3DTool : ToolInfo
    {
        #region constructors

        /// <summary>
        /// Constructor creates the tool Ui (tool icon, tool id and tool command).
        /// </summary>
        public DropObject3DTool( bool legacyMode )
        {
            // Fill in UIContributionInfo's properties
            id = "eveviewer.interactor.annotationdrop";
            label = "4D Place Objects Tool";
            tooltip = "Place Objects Tool\nLeft click or left click and drag to place objects.";
            toolbarPath = "Tools:Objects";
            image = new MultiresolutionImage( Resources.sphere_drop_tool_icon_svg, Resources.sphere_drop_tool_icon_16, Resources.sphere_drop_tool_icon_24, Resources.sphere_drop_tool_icon_32, Resources.sphere_drop_tool_icon_48 );

            // Set Tool's default cursor
            toolDefaultCursor = CursorFactory.LoadCursor( Resources.drop_tool_cursor );

            // Because the model outlives activations, the mode and tags chosen in one activation
            // carry over to the next; the options bar and every interactor share this instance.
            m_model = new DropObject3DModel();
            m_model.PropertyChanged += OnModelPropertyChanged;

            // Start off in dynamic mode...otherwise the user might drop a surface
            // and then tag up a new object since m_tagsToAdd would still be in effect
            m_model.Mode = DropMode.Dynamic;

            // Decides which interactor class each activation creates.
            m_legacyMode = legacyMode;
        }

        #endregion

        #region public methods

        public override bool onActivateTool(calnera.browser.Tool tool,
                              bool resume,
                              object userState)
        {
            // Stored before UpdateCursor runs below, because UpdateCursor does nothing while the
            // tool instance is null.
            m_toolInstance = tool;
            m_viewerContext = tool.getViewerContext();
            m_viewerModel = m_viewerContext?.getViewModel() as EveViewerModel;
            // Returns false when the view model is not an EveViewerModel; by this point no control
            // or event handler has been attached.
            if( m_viewerModel == null)
                return false;
            var rs = m_viewerModel.InternalModel.RenderSettings;

            // The options bar is created once and reused on every activation. Deactivation removes
            // it from the container.
            if( m_optionsbar == null )
                m_optionsbar = new DropObject3DOptionsBar
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Model = m_model
            };
            // Added on every activation and removed in onDeactivateTool; the bar keeps its model
            // subscription in between.
            tool.OptionsBar.Container.Controls.Add( m_optionsbar );

            UpdateCursor();
            // PixelSize.X is taken as micrometers. For example, with 0.5 µm pixels and
            // Bounds.SizeX of 1024, the default is 10 µm (20 pixels), the minimum 0.5 µm (one
            // pixel) and the maximum 512 µm (the scope width). When the model raises a
            // DefaultDiameter change, the options bar copies the value into FixedSphereSize.
            var numPixelsForDefaultDiameter = 20;
            m_model.DefaultDiameter = Length.Micrometers( m_viewerModel.getScope().PixelSize.X * numPixelsForDefaultDiameter );
            m_model.MinDiameter = Length.Micrometers(m_viewerModel.getScope().PixelSize.X);
            m_model.MaxDiameter = Length.Micrometers(m_viewerModel.getScope().PixelSize.X * m_viewerModel.getScope().Bounds.SizeX);
            if (m_legacyMode)
            {
                // A new interactor is built on every activation; the constructor's legacy flag
                // selects the class, and both receive the shared model.
                m_dropInteractor = new DropObject3dInteractorLegacy(m_viewerModel, m_model, tool);
            }
            else
            {
                m_dropInteractor = new DropObject3DInteractor(m_viewerModel, m_model, tool);
            }
            m_viewerModel.SetActiveInteractor(m_dropInteractor);
            var document = m_viewerContext?.getDocument();
            // Paired with the unsubscribe in onDeactivateTool, so tag reloads happen only while
            // the tool is active.
            if( document != null )
                document.ObjectChanged += OnObjectChanged;

            UpdateTags();
            return true;
        }

        public override bool onDeactivateTool(calnera.browser.Tool tool,
                                bool suspend)
        {
            // A failed activation leaves m_viewerModel null with nothing attached, so the method
            // returns early.
            if (m_viewerModel == null)
                return true;
            var document = m_viewerContext?.getDocument();
            if( document != null )
                document.ObjectChanged -= OnObjectChanged;
            tool.setToolCursor( tool.getDefaultToolCursor() );
            // The bar is removed but not disposed, so it can be reused on the next activation.
            tool.OptionsBar.Container.Controls.Remove( m_optionsbar );
            m_toolInstance = null;

            m_dropInteractor = null;
            m_viewerModel = null;

            return true;
        }

        #endregion

        #region private methods

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch( e.PropertyName )
            {
                // Only Mode affects the tool itself; the options bar handles the other properties.
                case "Mode": UpdateCursor(); break;               
            }
        }

        private void UpdateCursor()
        {
            // The constructor sets Mode before any activation, so this guard skips that first
            // call; activation calls UpdateCursor itself.
            if( m_toolInstance == null )
                return;
            var cursor = m_toolInstance.getDefaultToolCursor();
            if( m_model.Mode == DropMode.Marker )
                cursor = calnera.browser.util.CursorFactory.LoadCursor( Resources.marker_tool_cursor );
            m_toolInstance.setToolCursor( cursor );
        }

        private void UpdateTags()
        {
            if( m_viewerContext == null )
                return;
            var stackViewModel = m_viewerContext.getStackViewModel();
            if( stackViewModel == null )
                return;
            var scope = stackViewModel.getScope();
            if( scope == null )
                return;
            // Any missing piece (stack view, scope or store) returns early and leaves
            // TagsAvailable at its previous value.
            var objectStore = DocumentObjectStore.GetStore( m_viewerContext.getDocument(), stackViewModel.ObjectSettings.UseAnalysis );
            if( objectStore == null )
                return;
            using( var storeCommands = objectStore.CreateCommands() )
            {
                var scopeId = storeCommands.GetScopeID( scope );
                // Tag names for the current scope go into the model, from which the options bar
                // feeds its autocompleter.
                var tags = storeCommands.GetTagsForScope( scopeId ).Select( tag => tag.Name ).ToArray();
                m_model.TagsAvailable = tags;
            }
        }

        private void OnObjectChanged(object sender, ObjectEventArgs e)
        {
            // Only instance-tag modifications reload tags; other object changes are ignored.
            if( e.Modification == ObjectModification.InstanceTags )
            {
                UpdateTags();
            }
        }
        #endregion

        #region private fields

        private EveViewerModel m_viewerModel;
        private ViewerContext m_viewerContext;
        private Interactor m_dropInteractor;
        private DropObject3DOptionsBar m_optionsbar;
        private DropObject3DModel m_model;
        private Tool m_toolInstance;
        private bool m_legacyMode;
        #endregion
    }
}
