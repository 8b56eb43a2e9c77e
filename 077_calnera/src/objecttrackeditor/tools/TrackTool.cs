/*
 * Per-viewer instance of the track tool. Its TrackToolModel holds the current ToolMode, and each
 * mode change replaces the active sub-tool (CreateSpotTool, SelectSpotTool or none). The cursor
 * follows the sub-tool's type unless the sub-tool reports its own cursor. ActivateInstance binds
 * the instance to a viewer and adds an options bar whose start over, discard, next and previous
 * actions are handled here, while DeactivateInstance cancels and unbinds it. Discard and the
 * model's Canceled event delete the spots and selected track collected in the model.
 */
using System;
using System.Linq;
using calnera.browser;
using Vision.ProductUsage;

using calnera.visionui.tools;

using System.Windows.Forms;
using System.ComponentModel;
using calnera.trackeditor;
using calnera.objecttrackeditor.commands;
using calnera.objectstore.commands;
// using calnera.objectstoreui.commands; (a namespace nowhere in this code base; nothing of it is used)

namespace calnera.objecttrackeditor.tools
{
    class TrackTool : IMultiplexerToolInstance
    {
        /// <summary>
        /// Static and loaded once; TrackToolInfo also uses CrossCursor as the tool's default
        /// cursor.
        /// </summary>
        internal static Cursor CrossCursor = calnera.browser.util.CursorFactory.LoadCursor(calnera.objecttrackeditor.Properties.Resources.cross_cursor);
        internal static Cursor SelectCursor = calnera.browser.util.CursorFactory.LoadCursor(calnera.objecttrackeditor.Properties.Resources.select_tool_cursor);

        private ViewerContext m_viewerContext;
        private TrackToolModel m_model;
        private TrackToolOptionsBar m_optionsbar;

        private AbstractTrackEditTool m_activeTool;

        public TrackTool()
        {
            m_model = new TrackToolModel();
            m_model.PropertyChanged += OnModelPropertyChanged;
            m_model.Canceled += OnCanceled;
            // This runs before any viewer is bound, so the first sub-tool is activated with a null
            // viewer context and UpdateCursor returns early; ActivateInstance activates it again
            // with the real context.
            SetToolMode(m_model.ToolMode);
        }

        public void ActivateInstance(Tool tool)
        {
            ProductUsage.LogUseModule("tracking", "tool");

            m_model.ToolInstance = tool;
            m_viewerContext = tool.getViewerContext();
            // m_activeTool is null in modes that have no sub-tool, such as Edit and Delete.
            if (m_activeTool != null)
            {
                m_activeTool.Activate(m_viewerContext);
            }

            // A new options bar is built on each activation; DeactivateInstance detaches its model
            // and drops the reference.
            m_optionsbar = new TrackToolOptionsBar();
            m_optionsbar.Dock = DockStyle.Bottom;
            m_optionsbar.Model = m_model;
            m_optionsbar.ActionTriggered += OnActionTriggered;
            tool.OptionsBar.Container.Controls.Add(m_optionsbar);

            UpdateCursor();
        }

        public void DeactivateInstance(Tool tool)
        {
            // Cancel runs first, while the sub-tool and viewer context are still set.
            Cancel();
            tool.setToolCursor(tool.getDefaultToolCursor());
            m_model.ToolInstance = null;
            m_optionsbar.Model = null;
            m_optionsbar = null;
            if (m_activeTool != null)
            {
                m_activeTool.Active = false;
            }
            m_viewerContext = null;
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ToolMode":
                    {
						SetToolMode(m_model.ToolMode);
						break;
					}
                case "SelectedTrack":
                    {
                        // Losing the track selection cancels the sub-tool's current work.
                        if (m_model.SelectedTrack == null)
                        {
                            Cancel();
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private void SetToolMode(ToolMode mode)
        {
            AbstractTrackEditTool newTool = null;

            switch (mode)
            {
                case ToolMode.Create:
                    {
                        newTool = new CreateSpotTool(m_model);
                        break;
                    }
                // Edit and Delete have no sub-tool, so m_activeTool becomes null and the default
                // cursor is used.
                case ToolMode.Edit:
                case ToolMode.Delete:
                    {
                        break;
                    }
                // Select and any unlisted mode fall back to SelectSpotTool.
                case ToolMode.Select:
                default:
                    {
                        newTool = new SelectSpotTool(m_model);
                        break;
                    }
            }

            // Handover between active tools:
            if (m_activeTool != null)
            {
                m_activeTool.Active = false;
                // Unsubscribing keeps a deactivated sub-tool from changing the cursor afterwards.
                m_activeTool.CursorChanged -= OnActiveToolCursorChanged;
            }

			UpdateCursor();

            m_activeTool = newTool;

            if (m_activeTool != null)
            {
                m_activeTool.CursorChanged += OnActiveToolCursorChanged;
                m_activeTool.Activate(m_viewerContext);
            }

			// Sets the cursor matching the new sub-tool's type after it has been activated.
			UpdateCursor();
		}

        private void OnActiveToolCursorChanged(ContextAwareMouseTool sender, calnera.objectstoreui.tools.CursorChangedEventArgs e)
        {
            UpdateCursor(e.NewCursor);
        }
        
        private Cursor DefaultCursor
        {
            get
            {
                return m_model.ToolInstance?.getDefaultToolCursor();
            }
        }

        /// <summary>
        /// A non-null newCursor, as sent by a sub-tool's CursorChanged event, is used as is;
        /// otherwise the choice goes by sub-tool type: cross cursor for creating, select cursor for
        /// selecting, the tool's default for none. Without a bound ToolInstance nothing happens.
        /// </summary>
        private void UpdateCursor(Cursor newCursor = null)
        {
            if(m_model.ToolInstance == null) {
                return;
            }
            if (newCursor == null)
            {
                if (m_activeTool is CreateSpotTool)
                {
                    newCursor = CrossCursor;
                }
                else if (m_activeTool is SelectSpotTool)
                {
                    newCursor = SelectCursor;
                }
                else
                {
                    newCursor = DefaultCursor;
                }
            }            
            m_model.ToolInstance.setToolCursor(newCursor);
        }

        internal void Cancel()
        {
            if (m_activeTool != null)
            {
                m_activeTool.Cancel();
            }
        }

        internal void GotoPreviousSpot()
        {
            if (m_activeTool != null)
            {
                m_activeTool.SelectSpot(m_model.PreviousSpot);
            }
        }

        internal void GotoNextSpot()
        {
            if (m_activeTool != null)
            {
                m_activeTool.SelectSpot(m_model.NextSpot);
            }
        }

        /// <summary>
        /// The model's Canceled event is handled exactly like the Discard action.
        /// </summary>
        private void OnCanceled(object sender, EventArgs args)
        {
            OnActionTriggered(sender, TrackToolOptionsBar.Action.Discard, null);
        }

        private void OnActionTriggered(object sender, TrackToolOptionsBar.Action action, object argument)
        {
            switch (action)
            {
                // StartOver only cancels the sub-tool and keeps any objects already created.
                case TrackToolOptionsBar.Action.StartOver:
                    {
                        Cancel();
                        break;
                    }
                case TrackToolOptionsBar.Action.Discard:
                    {
                        // Ids are collected before Cancel is called; for example, selected track 7
                        // with spots 11 and 12 yields the delete list 7, 11, 12. Nothing is
                        // deleted when the model has no spots, even if a track is selected.
                        if (m_model.Spots.Count() > 0)
                        {
                            var selectedObjects = new System.Collections.Generic.List<long>();
                            if (m_model.SelectedTrack != null)
                            {
                                selectedObjects.Add(m_model.SelectedTrack.Id);
                            }
                            selectedObjects.AddRange(m_model.Spots.Select(s => s.Id));
                            Cancel();
                            if (selectedObjects.Count > 0)
                            {
                                var delCmd = new DeleteObjectsCommand(m_viewerContext?.getDocument());
                                delCmd.SetObjectIds(selectedObjects.ToArray());
                                // Whether the delete targets the analysis store follows the
                                // viewer's current object settings.
                                delCmd.UseAnalysisStore = m_viewerContext.getStackViewModel().ObjectSettings.UseAnalysis;
                                Browser.ExecuteCommand(delCmd);
                            }
                        }
                        break;
                    }
                case TrackToolOptionsBar.Action.Next:
                    {
                        GotoNextSpot();
                        break;
                    }
                case TrackToolOptionsBar.Action.Previous:
                    {
                        GotoPreviousSpot();
                        break;
                    }
            }
        }
    }
}
