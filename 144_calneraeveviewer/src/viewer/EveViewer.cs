/*
 * Hosts the WPF EveCanvas inside a WinForms panel, next to a bookmark panel, a storyboard strip,
 * their splitters and a status label. The constructor builds the settings view model, the canvas,
 * the bookmark handler and the side controls, then restores their visibility from per-context user
 * data. While the viewer runs, the canvas reports status text through UpdateStatus, and WinForms
 * cursor changes are passed on to the canvas. Dispose writes visibility, the scalebar flag and the
 * storyboard back to that user data before stopping the renderer. Saving and restoring mementos is
 * handed to EveViewerMemento.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using calnera.browser;
using calnera.browser.preferences;
using calnera.eve;
using calnera.eveviewer.cli.scripting;
using calnera.eveviewer.geometry.objects;
using calnera.eveviewer.profiling;
using calnera.eveviewer.storyboard;
using calnera.eveviewer.viewer.settings;
using calnera.ImageAbstraction;
using Microsoft.Win32.SafeHandles;

namespace calnera.eveviewer.viewer
{
    /// <summary>
    /// WinForms wrapper around <see cref="EveCanvas" />.
    /// </summary>
    [DesignerCategory("Generic")]
    class EveViewer : Panel, ViewerControl, ScreenshotProvider, calnera.browser.preferences.IMementoAware
    {
        private Label m_statusLabel;

        /// <summary>
        /// Set to null in Dispose, which is why deferred callbacks check it before use.
        /// </summary>
        private EveCanvas m_canvas;
        private ElementHost m_rendererHost;

        /// <summary>
        /// Keyed by the native cursor handle, so each WinForms cursor is converted to a WPF cursor
        /// once and then reused.
        /// </summary>
        private readonly Dictionary<nint, System.Windows.Input.Cursor> cursorCache = new();

        private EveViewerSettings m_eveViewerSettings;

        private BookmarkPanel m_bookmarkPanel;
        private Splitter m_bookmarkSplitter;
        private EveViewerSettingsConnector m_eveViewerConnector;

        private bookmarks.BookmarkHandler m_bookmarkHandler;

        private Splitter m_storyboardSplitter;
        private Storyboard m_storyboard;

        /// <summary>
        /// Gets or sets a value indicating whether the bookmark panel of the viewer is visible.
        /// </summary>
        public bool BookmarksVisible
        {
            get => m_bookmarkPanel.Visible;
            set
            {
                // Suspending layout around both changes makes the panel lay out once, with
                // splitter and panel shown or hidden together.
                SuspendLayout();
                m_bookmarkSplitter.Visible = value;
                m_bookmarkPanel.Visible = value;
                ResumeLayout();
            }
        }

        public bool StoryboardVisible
        {
            get => m_storyboard.Visible;
            // Unlike BookmarksVisible, the change is passed through BrowserUI.RunUI rather than
            // applied directly.
            set => BrowserUI.RunUI(() =>
                                    {
                                        SuspendLayout();
                                        m_storyboardSplitter.Visible = value;
                                        m_storyboard.Visible = value;
                                        ResumeLayout();
                                    });
        }

        public BookmarkPanel BookmarkPanel => m_bookmarkPanel;

        public Storyboard Storyboard => m_storyboard;

        public EveViewerModel ViewModel => m_canvas.ViewModel;

        /// <summary>
        /// Constructor.
        /// </summary>
        public EveViewer(EveViewerModel viewModel)
        {
            m_eveViewerSettings = new EveViewerSettings();
            EveViewerSettingsViewModel eveViewerSettingsViewModel = new EveViewerSettingsViewModel();
            // The connector links the settings view model to the viewer model; Dispose calls its
            // Cleanup.
            m_eveViewerConnector = new EveViewerSettingsConnector(eveViewerSettingsViewModel, viewModel);
            m_eveViewerSettings.DataContext = eveViewerSettingsViewModel;

            m_statusLabel = new Label()
            {
                Text = "Starting up viewer...",
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                ForeColor = System.Drawing.Color.WhiteSmoke,
            };

            m_rendererHost = new ElementHost
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(0, 0, 0, 0),
                Margin = new Padding(0, 0, 0, 0),
            };

            // The canvas gets UpdateStatus as its status callback and the host's window handle;
            // reading Handle here creates the host's handle before the canvas exists.
            m_canvas = new EveCanvas(viewModel, UpdateStatus, m_rendererHost.Handle);

            m_canvas.AllowDrop = true;
            // The drop is handled later through BrowserUI.RunAsync, so the viewer may be disposed
            // by then; the null checks cover that.
            m_canvas.Drop += (sender, e) =>
            {
                BrowserUI.RunAsync(() =>
                {
                    if (m_canvas == null || ViewModel == null)
                        return;
                    FindForm().Activate();  // app is not focused and the modifier state is required later on
                    BrowserUI.ExtensionRegistry.FileDragDropRegistry.HandleFileDropRequest(ViewModel.ViewerContext, e);
                });
            };

            m_rendererHost.Child = m_canvas;

            m_bookmarkHandler = new bookmarks.BookmarkHandler(viewModel);

            viewModel.Bookmarks = m_bookmarkHandler;

            m_bookmarkPanel = new BookmarkPanel(this, m_bookmarkHandler)
            {
                Dock = DockStyle.Left,
                Visible = false,
            };

            // Splitters start hidden and disabled, and their minimum size is the size of the panel
            // they sit next to.
            m_bookmarkSplitter = new Splitter
            {
                Dock = DockStyle.Left,
                MinSize = m_bookmarkPanel.Width,
                Visible = false,
                Enabled = false,
            };

            m_storyboard = new(this)
            {
                Dock = DockStyle.Bottom,
                Visible = false,
            };

            m_storyboardSplitter = new Splitter
            {
                Dock = DockStyle.Bottom,
                MinSize = m_storyboard.Height,
                Visible = false,
                Enabled = false,
            };

            // WinForms docks controls in reverse of their order in Controls, so the Fill host
            // added first gets the space left after the panel, the storyboard and their splitters.
            SuspendLayout();

            BackColor = System.Drawing.SystemColors.Control;
            Controls.Add(m_rendererHost);
            Controls.Add(m_storyboardSplitter);
            Controls.Add(m_storyboard);
            Controls.Add(m_bookmarkSplitter);
            Controls.Add(m_bookmarkPanel);
            Controls.Add(m_statusLabel);

            foreach (Control innerControl in Controls)
            {
                innerControl.Cursor = Cursors.Default;
            }

            // Bringing the Fill label to the front makes it cover the renderer area while it is
            // visible; UpdateStatus hides it when the status is empty.
            m_statusLabel.BringToFront();

            // TryGetInstance may return null, and in that case the defaults set above (everything
            // hidden) stay in place.
            EveUserData userData = EveUserData.TryGetInstance(viewModel.ViewerContext);

            if (userData != null)
            {
                this.BookmarksVisible = userData.BookmarksVisible;
                this.StoryboardVisible = userData.StoryboardVisible;
                this.ViewModel.GetAdapter<RenderSettingsModel>().IsScalebarVisible = userData.IsScalebarVisible;
            }

            ResumeLayout(false);
        }

        public override Cursor Cursor
        {
            get => base.Cursor;
            set
            {
                base.Cursor = value;

                // The SafeFileHandle is created with ownsHandle false, so the WPF cursor wraps the
                // WinForms cursor's handle without taking ownership of it.
                if (!cursorCache.TryGetValue(value.Handle, out System.Windows.Input.Cursor cachedCursor))
                {
                    cachedCursor = CursorInteropHelper.Create(new SafeFileHandle(value.Handle, ownsHandle: false));
                    cursorCache.Add(value.Handle, cachedCursor);
                }

                m_canvas.Cursor = cachedCursor;
            }
        }

        internal void CaptureAndSave(string filepath, int width, int height)
        {
            // Whatever extension the path has, the file is written as PNG in the same folder. For
            // example, "out\shot.jpg" becomes "out\shot.png".
            var sceneBitmapResult = ViewModel.Controller.GetSceneBitmap(false, width, height);

            using (var result = Utilities.SceneBufferToBitmap(sceneBitmapResult.SceneBuffer))
            {
                string directoryPath = System.IO.Path.GetDirectoryName(filepath);
                string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(filepath);
                result.Save($"{directoryPath}\\{fileNameWithoutExtension}.png");
            }
        }

        public void SetStoryboardVisibility(bool visible)
        {
            BrowserUI.RunUI(() =>
            {
                this.StoryboardVisible = visible;
            });
        }

        private void UpdateStatus(string status)
        {
            // Runs later through BrowserUI.RunAsync, so it returns without doing anything if the
            // control has been disposed in the meantime. An empty or null status hides the label.
            void UpdateStatus()
            {
                if (this.IsDisposed || this.Disposing)
                    return;

                m_statusLabel.Text = status;
                m_statusLabel.Visible = !string.IsNullOrEmpty(status);
            }
            BrowserUI.RunAsync(UpdateStatus);
        }

        /// <summary>
        /// Sets the camera state.
        /// </summary>
        public void SetCameraState(calnera.eve.CameraProperties camState)
        {
            if (m_canvas == null)
                return;

            m_canvas.SetCameraState(camState);
        }

        internal void ReCenter()
        {
            if (m_canvas == null)
                return;

            m_canvas.ReCenter();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Mirrors the constructor: the state read from user data there is written back
                // here, so the next viewer on the same context starts the same way.
                var userData = EveUserData.GetInstance(ViewModel.ViewModelEventHandler as ViewerContext);

                var renderSettingsModel = ViewModel.GetAdapter<RenderSettingsModel>();

                userData.BookmarksVisible = this.BookmarksVisible;
                userData.StoryboardVisible = this.StoryboardVisible;
                userData.IsScalebarVisible = renderSettingsModel.IsScalebarVisible;

                var scope = ViewModel.getScope();

                // The storyboard is only kept when it is visible and a scope exists. The key joins
                // file path and scope id, for example "data.file:7". Stored storyboards are
                // cleared first.
                if (userData.StoryboardVisible && scope != null)
                {
                    var filePath = ViewModel.getDocument().getFilePath();
                    var scopeId = scope.Id;
                    var filePathScopeIdentifier = $"{filePath}:{scopeId}";

                    userData.ClearStoryboards();
                    userData.SetStoryboardJson(filePathScopeIdentifier, Storyboard.KeyFrames.SaveJson());
                }

                m_eveViewerConnector.Cleanup();
            }

            //Method on canvas (thread-safe invoke)
            m_canvas.StopRenderer();
            base.Dispose(disposing);

            m_canvas = null;
            m_storyboard = null;
            m_statusLabel = null;
            m_bookmarkPanel = null;
        }

        override protected void OnHelpRequested(HelpEventArgs hevent)
        {
            // One help topic is shown while the annotation split tool is active, and another for
            // every other tool. Setting Handled keeps the request from going further up.
            if (BrowserUI.ToolManager.getActiveTool() is Tool activeTool
                && activeTool.Info is tools.AnnotationSplitTool)
            {
                BrowserControls.ContextHelpProvider.ShowHelp(2018);
            }
            else
            {
                BrowserControls.ContextHelpProvider.ShowHelp(2000);
            }
            hevent.Handled = true;
        }

        /// <summary>
        /// The panel itself serves as the control, the key control and the mouse control. No
        /// layered pane is provided, so getLayeredPane returns null.
        /// </summary>
        Control ViewerControl.getControl()
        {
            return this;
        }

        Control ViewerControl.getKeyControl()
        {
            return this;
        }

        calnera.browser.drawing.LayeredPane ViewerControl.getLayeredPane()
        {
            return null;
        }

        Control ViewerControl.getMouseControl()
        {
            return this;
        }

        /// <summary>
        /// Returns the WPF settings control; its DataContext is the settings view model that the
        /// connector links to the viewer model.
        /// </summary>
        public object GetViewerSettings()
        {
            return m_eveViewerSettings;
        }

        System.Drawing.Bitmap ScreenshotProvider.getScreenshot()
        {
            // Returns a new bitmap built from the scene buffer, with -1 passed for both width and
            // height.
            var sceneBitmapResult = m_canvas.ViewModel.Controller.GetSceneBitmap(false, -1, -1);
            return Utilities.SceneBufferToBitmap(sceneBitmapResult.SceneBuffer);
        }

        void IMementoAware.RestoreState(IMemento memento)
        {
            EveViewerMemento.RestoreState(this, memento);
        }

        void IMementoAware.SaveState(IMemento memento)
        {
            EveViewerMemento.SaveState(this, memento);
        }
    }
}
