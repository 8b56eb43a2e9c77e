using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using calnera.browser;
using calnera.eveviewer.bookmarks;
using calnera.ImageAbstraction;
using calnera.eveviewer.viewer;
using EvePreferences = calnera.eveviewer.preferences.EvePreferences;
using calnera.eve;
using BrowserControls;
using System.Windows.Forms;
using System;
using System.Drawing;
using calnera.Units;

namespace calnera.eveviewer.storyboard;

/// <summary>
/// The user control that supports the storyboard mechanism, including
/// capturing, saving/restoring, and playing back key frames
/// </summary>
internal partial class Storyboard : UserControl
{
    #region Fields

    /// <summary>
	/// The standardized size used for keyframe thumbnails
	/// </summary>
	public static Size ThumbSize = new Size(148, 83);

    /// <summary>
    /// The eve viewer that owns this storyboard
    /// </summary>
    private EveViewer m_eveViewer;

    /// <summary>
    /// The currently selected key frame view
    /// </summary>
    private KeyFrameView m_selectedKeyFrameView;

    /// <summary>
    /// The key frames
    /// </summary>
    private KeyFrameList m_keyframes;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ToolStripLabel m_timeLabel;
    private System.Windows.Forms.Panel m_keyframePanel;
    private System.Windows.Forms.TableLayoutPanel tableLayout;
    private SliderControl m_slider;
    private KeyFrameEditor m_keyframeEditor;
    private StoryboardPlayer m_player;
    private BrowserToolStrip m_toolstrip;
    private AddKeyFrame m_addItems;
    private StoryboardToolStripButton m_refreshButton;
    private StoryboardToolStripButton m_addButton;
    private StoryboardToolStripButton m_addSequenceButton;
    private StoryboardToolStripButton m_insertButton;
    private StoryboardToolStripButton m_clearButton;
    private StoryboardToolStripButton m_exportButton;
    private StoryboardToolStripButton m_openButton;
    private StoryboardToolStripButton m_saveAsButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripButton tsbSplineInterpolation;
    private System.Windows.Forms.ToolStripButton m_firstButton;
    private System.Windows.Forms.ToolStripButton m_playButton;
    private System.Windows.Forms.ToolStripButton m_pauseButton;
    private System.Windows.Forms.ToolStripButton m_stopButton;
    private System.Windows.Forms.ToolStripButton m_lastButton;
    private System.Windows.Forms.ToolStripButton tsbAdjustTargetTime;
    private StoryboardToolStripButton m_quickExportButton;
    private System.Windows.Forms.ToolStripSplitButton m_exportMovieSplitButton;
    private System.Windows.Forms.ToolStripMenuItem m_advancedMovieExport;
    private BrowserToolStrip toolstripClose;

    #endregion

    #region Lifecycle

    /// <summary>
    /// Initializes a new instance of the <see cref="Storyboard"/> class.
    /// </summary>
    /// <param name="parent">
    /// The parent.
    /// </param>
    public Storyboard(viewer.EveViewer parent)
    {
        var eveViewModel = (EveViewerModel)parent.ViewModel;

        m_eveViewer = parent;
        m_keyframes = new KeyFrameList();
        // Subscribes before InitializeComponent, so any collection change fires into the handler.
        // The handler uses designer-created controls, so the list must not change before they
        // exist.
        m_keyframes.CollectionChanged += handleKeyframesCollectionChanged;

        InitializeComponent();

        // initialize the helper objects that reference instances declared in the Designer
        m_player.InitializeComponent(eveViewModel, m_keyframes, m_slider, m_timeLabel);

        SelectedItem = null;

        // Runs the document-changed logic once for the current document, so initial enablement and
        // any stored storyboard are loaded at construction.
        handleDocumentChanged(eveViewModel, new DocumentChangedEventArgs(null, eveViewModel.getDocument()));

        var viewerContext = parent.ViewModel.ViewModelEventHandler as ViewerContext;
        viewerContext.DocumentChanged += handleDocumentChanged;
        viewerContext.ScopeChanged += handleScopeChanged;

        m_addItems.Storyboard = this;

        // configure the toolstrip buttons
        m_refreshButton.SetAction(this, StoryboardActionList.RefreshThumbnails);
        m_addButton.SetAction(this, StoryboardActionList.AddKeyFrame);
        m_addSequenceButton.SetAction(this, StoryboardActionList.AddSequence);
        m_insertButton.SetAction(this, StoryboardActionList.InsertKeyFrame);
        m_clearButton.SetAction(this, StoryboardActionList.ClearKeyFrames);
        m_openButton.SetAction(this, StoryboardActionList.LoadStoryboard);
        m_saveAsButton.SetAction(this, StoryboardActionList.SaveStoryboard);

        tsbSplineInterpolation.Checked = EvePreferences.UseSplineInterpolation;
    }

    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
        // Unsubscribes from the viewer context on every Dispose call, including finalizer-driven
        // ones with disposing false. The context is assumed to still be reachable.
        var viewerContext = (m_eveViewer.ViewModel.ViewModelEventHandler as ViewerContext);
        viewerContext.DocumentChanged -= handleDocumentChanged;
        viewerContext.ScopeChanged -= handleScopeChanged;

        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the selected keyframe
    /// </summary>
    public KeyFrameView SelectedItem
    {
        get { return m_selectedKeyFrameView; }
        set
        {
            // un-select the current key frame
            if (m_selectedKeyFrameView != null)
            {
                m_selectedKeyFrameView.Selected = false;
            }

            m_selectedKeyFrameView = value;

            // enable/disable the buttons which depend on the selection	state
            m_insertButton.Enabled = m_selectedKeyFrameView != null;

            // update the editor and selection of the current key frame
            if (m_selectedKeyFrameView != null)
            {
                m_keyframeEditor.Model = m_selectedKeyFrameView.Model;
                m_selectedKeyFrameView.Selected = true;
            }
            else
            {
                m_keyframeEditor.Model = null;
            }
        }
    }

    /// <summary>
    /// Gets the key frames
    /// </summary>
    public KeyFrameList KeyFrames
    {
        get { return m_keyframes; }
    }


    public EveViewerModel ViewModel
    {
        get { return m_eveViewer.ViewModel; }
    }

    #endregion

    #region KeyFrame modification actions

    /// <summary>
    /// Inserts a default new key frame before the specified key frame
    /// </summary>
    /// <param name="keyFrameView">
    /// The key frame before which to insert the new key frame.
    /// </param>
    public void InsertBefore(KeyFrameView keyFrameView)
    {
        if (keyFrameView == null)
        {
            return;
        }

        // A view whose model is no longer in the list is ignored instead of inserting at a
        // negative index.
        var index = m_keyframes.IndexOf(keyFrameView.Model);

        if (index < 0)
        {
            return;
        }

        m_keyframes.Insert(index, CreateKeyFrame());
    }

    /// <summary>
    /// Removes a key frame
    /// </summary>
    /// <param name="keyFrameView">
    /// The key frame view to remove.
    /// </param>
    public void RemoveKeyFrame(KeyFrameView keyFrameView)
    {
        // The selection is cleared before removal, so the editor is never left bound to a removed
        // model.
        if (keyFrameView == m_selectedKeyFrameView)
        {
            SelectedItem = null;
        }

        m_keyframes.Remove(keyFrameView.Model);
    }

    /// <summary>
    /// Replaces the thumbnail as well as the key frame state with the current state
    /// </summary>
    /// <param name="keyFrameView">
    /// The key frame that will be replaced.
    /// </param>
    public void ReplaceKeyFrame(KeyFrameView keyFrameView)
    {
        // replace the key bookmark and the key frame thumbnail image
        var bookmark = Bookmark.CreateBookmarkThumbnail(m_eveViewer.ViewModel, ThumbSize);
        // The tick is truncated to int to match the bookmark's Timepoint.
        bookmark.Timepoint = (int)m_eveViewer.ViewModel.getTick();

        keyFrameView.Model.Bookmark = bookmark;
    }

    /// <summary>
    /// Restores the application view to the state of the specified keyframe.
    /// </summary>
    /// <param name="keyFrameView">The keyframe that should be restored.</param>
    public void RestoreKeyFrame(KeyFrameView keyFrameView)
    {
        // Stop any running preview before jumping pretty much anywhere:
        m_player.Pause();

        // Disable the transition before changing the tick value:
        m_player.DisableKeyFrameTransition();

        // calculate the slider value that corresponds to the time value of the new key frame

        var time = keyFrameView.Model.StartTime.TotalMilliseconds;
        var movieLength = GetMovieLength().TotalMilliseconds;
        var scale = movieLength > 0 ? time / movieLength : 0;

        // The keyframe's start time is mapped onto the slider range proportionally and rounded up.
        // For example, 2500 ms of a 10000 ms movie on a 0..10000 slider gives 2500. If the movie
        // length is zero, the scale is zero.
        int sliderValue = (int)Math.Ceiling(m_slider.Minimum + ((m_slider.Maximum - m_slider.Minimum) * scale));

        // Setting the slider to its current value raises no change, so the player is forced to
        // update explicitly. That makes restoring the keyframe the slider already points at still
        // apply its view.
        if (m_slider.Value == sliderValue)
        {
            m_player.ForceSliderUpdate();
        }

        m_slider.Value = sliderValue;
    }

    #endregion

    #region CreateKeyFrame

    /// <summary>
    /// Create a key frame from the current state of the application
    /// </summary>
    /// <returns>The <see cref="Keyframe"/></returns>
    public Keyframe CreateKeyFrame(int? timepoint = null, double? duration = null)
    {
        // create a new keyframe with a thumbnail of the current state of the application
        var bookmark = Bookmark.CreateBookmark(m_eveViewer.ViewModel);
        
        // Set the keyframe tick to either the optional parameter or our current tick
        bookmark.Timepoint = (int)(timepoint ?? (int)m_eveViewer.ViewModel.getTick());
        
        var keyframe = new Keyframe();

        keyframe.Bookmark = bookmark;
            
        // Override Keyframe.DurationSeconds with optional param
        keyframe.DurationSeconds = duration ?? keyframe.DurationSeconds;

        // update the keyframe with the current viewer state
        keyframe.ApplyTo(m_eveViewer.ViewModel.InternalModel, m_eveViewer.ViewModel.DataReader.GetChannelMapping(), true);
        keyframe.RefreshThumbnail(m_eveViewer.ViewModel);

        return keyframe;
    }

    #endregion

    #region AddSequence

    /// <summary>
    /// Using the given <see cref="Keyframe"/> sequence, create a main <see cref="Keyframe"/> 
    /// and add it to this <see cref="Storyboard"/>, along with any number of
    /// dependent <see cref="Keyframe"/>'s.
    /// </summary>
    /// <param name="sequence">The sequence of <see cref="Keyframe">Keyframes</see> to add
    /// to this <see cref="Storyboard"/></param>
    public void AddSequence(KeyFrameSequence sequence)
    {
        // Check for startframe and endframe
        if (!sequence.HasTimeProgression && !sequence.HasRotation)
        {
            return;
        }
        
        var kfList = KeyFrames;
        var viewModel = ViewModel;
        // Rendering is suspended while the camera is rotated and keyframes are captured, then
        // resumed once at the end. An exception in between would leave rendering suspended.
        viewModel.Controller.SuspendOnlineRendering();

        // Check if we only wanted time progression or
        // time progression AND rotation, and add only those respective frames
        if (!sequence.HasRotation)
        {
            // This is a simple one, so we can add the start directly:
            kfList.Add(CreateKeyFrame(sequence.StartTimepoint, sequence.Duration));
            
            // Add the endpoint after that with the default duration
            kfList.Add(CreateKeyFrame(sequence.EndTimepoint));
        }
        else if (sequence.HasRotation)
        {
            // Get the number of keyframes
            var framesCount = KeyFrameSequence.GetRotationKeyFrameCount(sequence.Angle);

            // Calculate the respective degrees per rotational frame:
            var degsPerRotationFrame = (double)sequence.Angle / (double)framesCount;
            
            // calculate the average frame duration:
            double frameDuration = Math.Round((double)sequence.Duration / framesCount, 2);
            
            // Calculate timespan between frames:
            var timeDiffPerFrame = sequence.HasTimeProgression
                ? ((double)(sequence.EndTimepoint - sequence.StartTimepoint) / framesCount)
                : 0;
            
            // calculate the final frame duration:
            double lastFrameDuration = Math.Round(sequence.Duration - (frameDuration * (framesCount - 1)), 2);

            // Get the first timepoint
            int startTick = (int)(sequence.HasTimeProgression ? sequence.StartTimepoint : (int)viewModel.getTick());

            // Add the start frame of the rotational movie:
            kfList.Add(CreateKeyFrame(startTick, lastFrameDuration));

            // Define camera reference to make access easier:
            var camera = viewModel.RenderCamera;
            
            // As soon as we have a reference, we can start creating the rotational keyframes
            for (int j = 1; j <= framesCount; j++)
            {
                // Perform the rotation on the render camera
                switch (sequence.Rotation)
                {
                    case KeyFrameSequenceRotation.Horizontal:
                        camera.RotateModelYaw((float)degsPerRotationFrame);
                        break;
                    case KeyFrameSequenceRotation.Vertical:
                        camera.RotateModelPitch((float)degsPerRotationFrame);
                        break;
                }

                // Define the timepoint for the next keyframe
                int tick = (int)Math.Round(j * timeDiffPerFrame);

                // Again, call the CreateKeyFrame method and also pass it the timepoint:
                var rotKf = CreateKeyFrame(startTick + tick, frameDuration);
                
                // Use linear interpolation for all rotational frames except the last one:
                rotKf.FrameMode = sequence.HasTimeProgression && j != framesCount 
                    ? InterpolationMode.Linear 
                    : InterpolationMode.Step;
                
                // Add the rotational frame:
                kfList.Add(rotKf);
            }
        }
        // Resumes the rendering suspended above, and the rotational frames are captured before
        // this point. The camera is left at the final rotation.
        viewModel.Controller.ResumeOnlineRendering(true);
    }

    #endregion
    
    /// <summary>
    /// Updates all key frame thumbnails to the current state
    /// </summary>
    public void RefreshThumbnails()
    {
        var eveImage = m_eveViewer.ViewModel.InternalModel;
        var channelMapping = m_eveViewer.ViewModel.DataReader.GetChannelMapping();

        m_eveViewer.ViewModel.Controller.SuspendOnlineRendering();

        // Each keyframe is applied to the viewer before its thumbnail is refreshed, so the
        // thumbnail reflects that keyframe's state. Rendering stays suspended throughout, and the
        // viewer is left in the state of the last keyframe.
        foreach (var keyFrame in m_keyframes)
        {
            keyFrame.ApplyTo(m_eveViewer.ViewModel, true);
            keyFrame.RefreshThumbnail(m_eveViewer.ViewModel);
            Bookmark.RefreshClippingPlanes(m_eveViewer.ViewModel, keyFrame.Bookmark.Slice1, keyFrame.Bookmark.Slice2, keyFrame.Bookmark.Slice3);
        }

        m_eveViewer.ViewModel.Controller.ResumeOnlineRendering(true);
    }

    #region Event handlers

    /// <summary>
    /// The method called when a property of an keyframe has changed
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The <see cref="PropertyChangedEventArgs"/> instance containing the event data.
    /// </param>
    private void OnKeyFrame_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only duration changes affect start times, so other property changes skip the
        // recalculation.
        if (e.PropertyName == "DurationSeconds")
        {
            RefreshTimeSpans(0);
        }
    }

    /// <summary>
    /// Invalidates dependent properties on the specified key frame and
    /// all contained key frames.
    /// </summary>
    /// <param name="startIndex">
    /// The level of the first key frame to be invalidated
    /// </param>
    private void RefreshTimeSpans(int startIndex)
    {
        // set the StartTime on every keyframe in the list in a sequential
        // order and with an accumulative relation
        var startTime = new TimeSpan();
        // Start times are cumulative. Each keyframe starts where the previous one ends, and the
        // first starts at zero.
        foreach (var kf in m_keyframes)
        {
            kf.StartTime = startTime;
            startTime = kf.EndTime;
        }

        // update the text display
        var sliderTime = m_player.GetSliderTime();
        var movieLength = GetMovieLength();
        m_timeLabel.Text = string.Format("{0} / {1}", 
            sliderTime.ToFormattedString(true), 
            movieLength.ToFormattedString(true));

    }

    /// <summary>
    /// Gets the time position of the last keyframe
    /// </summary>
    /// <returns>the movie length</returns>
    private TimeSpan GetMovieLength()
    {
        if (m_keyframes.Count == 0)
        {
            return new TimeSpan();
        }

        // The movie length is the start time of the last keyframe, so the last keyframe's own
        // duration never counts. For example, durations of 2 s, 3 s and 4 s give start times 0, 2
        // and 5, and a length of 5 s.
        return m_keyframes[m_keyframes.Count - 1].StartTime;
    }

    #endregion

    #region Dialog Interaction

    /// <summary>
    /// Raised when help is requested. Shows the context help for the storyboard.
    /// </summary>
    /// <param name="hevent">
    /// The help event data
    /// </param>
    protected override void OnHelpRequested(HelpEventArgs hevent)
    {
        ContextHelpProvider.ShowHelp(2019);
        hevent.Handled = true;
    }

    /// <summary>
    /// Called when the close button is pressed
    /// </summary>
    /// <param name="sender">not used</param>
    /// <param name="e">not used</param>
    private void closeButton_Click(object sender, EventArgs e)
    {
        // stop the transition effect so the main window won't get messed up
        m_player.Stop();
        m_eveViewer.StoryboardVisible = false;
    }

    /// <summary>
    /// Called when the play button is pressed
    /// </summary>
    /// <param name="sender">not used</param>
    /// <param name="e">not used</param>
    private void playButton_Click(object sender, EventArgs e)
    {
        m_player.Start();
    }

    private void ValidateKeyframes()
    {
        var maxTimepoint = (int)m_eveViewer.ViewModel.getTickCount();
        foreach (var keyframe in KeyFrames)
        {
            // Clamps loaded timepoints to the last valid tick, so a storyboard saved for a longer
            // series cannot point past the current one. Timepoints below zero are not raised.
            keyframe.Bookmark.Timepoint = Math.Min(maxTimepoint - 1, keyframe.Bookmark.Timepoint);
        }
    }

    /// <summary>
    /// Called when the pause button is pressed
    /// </summary>
    /// <param name="sender">not used</param>
    /// <param name="e">not used</param>
    private void pauseButton_Click(object sender, EventArgs e)
    {
        m_player.Pause();
    }

    /// <summary>
    /// Called when the stop button is pressed
    /// </summary>
    /// <param name="sender">not used</param>
    /// <param name="e">not used</param>
    private void stopButton_Click(object sender, EventArgs e)
    {
        m_player.Stop();
    }

    /// <summary>
    /// Called when the first keyframe button is pressed
    /// </summary>
    /// <param name="sender">not used</param>
    /// <param name="e">not used</param>
    private void firstButton_Click(object sender, EventArgs e)
    {
        m_slider.Value = m_slider.Minimum;
    }

    /// <summary>
    /// Called when the last keyframe button is pressed
    /// </summary>
    /// <param name="sender">not used</param>
    /// <param name="e">not used</param>
    private void lastButton_Click(object sender, EventArgs e)
    {
        m_slider.Value = m_slider.Maximum;
    }

    /// <summary>
    /// Called when the scope changes
    /// </summary>
    /// <param name="sender">not used</param>
    /// <param name="e">not used</param>
    private void handleScopeChanged(object sender, ScopeEventArgs e)
    {
        // The work is posted asynchronously, since the scope event may arrive while the viewer is
        // still switching.
        BrowserUI.RunAsync(() =>
        {
            handleScopeOrDocumentChanged();
        });
    }

    private void handleDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
    {
        BrowserUI.RunAsync(() =>
        {
            handleScopeOrDocumentChanged();
        });
    }

    private void handleScopeOrDocumentChanged()
    {
        // Scope and document changes discard all keyframes. Stopping the player first keeps
        // playback from running against a cleared list.
        m_player.Stop();
        m_keyframes.Clear();
        m_toolstrip.Enabled = m_eveViewer.ViewModel.getScope() != null;
        m_slider.Enabled = m_toolstrip.Enabled;
        m_addItems.Enabled = m_toolstrip.Enabled;

        var eveImage = m_eveViewer.ViewModel.getScope();
        if (eveImage != null)
        {
            m_keyframeEditor.MaxFrameValue = (decimal)eveImage.Bounds.SizeT;
        }

        if (eveImage != null)
        {
            var uiContext = m_eveViewer.ViewModel.ViewModelEventHandler as calnera.browser.ViewerContext;
            var userData = EveUserData.TryGetInstance(uiContext);
            if (userData != null)
            {
                // load keyframes from shared user data
                var storyboardId = m_eveViewer.ViewModel.getDocument().getFilePath() + ":" + eveImage.Id;
                var storyboardJson = userData.GetStoryboardJson(storyboardId);
                if (storyboardJson != null)
                {
                    m_keyframes.LoadJson(storyboardJson);
                }
            }
        }
    }

    /// <summary>
    /// Gets the keyframe view which corresponds to the given keyframe
    /// </summary>
    /// <param name="keyframe">The keyframe</param>
    /// <returns>The keyframe view</returns>
    private KeyFrameView GetKeyframeView(Keyframe keyframe)
    {
        var index = m_keyframes.IndexOf(keyframe);
        // Keyframe views sit in m_keyframePanel.Controls in reverse list order, so keyframe index
        // i maps to control Count - (i + 1). With three views plus the add control (Count 4),
        // keyframe 0 is control 3 and keyframe 2 is control 1. An index of -1 gives Count, which
        // the range check below turns into null.
        var viewIndex = m_keyframePanel.Controls.Count - (index + 1);
        if (viewIndex < 0 || viewIndex >= m_keyframePanel.Controls.Count)
        {
            return null;
        }
        return m_keyframePanel.Controls[viewIndex] as KeyFrameView;
    }

    /// <summary>
    /// Called when the keyframe collection changes either by explicit addition,
    /// removal, replacement or a reset.
    /// Updates the visible KeyFrameView instances to match the current display collection
    /// </summary>
    /// <param name="sender">The storyboard key frame collection</param>
    /// <param name="e">A <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data</param>
    private void handleKeyframesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // BrowserUI.RunUI needed here to avoid "cross-thread operation not valid"
        BrowserUI.RunUI(() =>
        {

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        var keyframe = e.NewItems[i] as Keyframe;
                        keyframe.PropertyChanged += OnKeyFrame_PropertyChanged;

                        // Get the new model and replace it in the view
                        var keyframeViewToReplace = GetKeyframeView(keyframe);
                        if (keyframeViewToReplace != null)
                        {
                            keyframeViewToReplace.Model = keyframe;
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Add:
                    {
                        m_keyframePanel.SuspendLayout();
                        var controlCount = m_keyframePanel.Controls.Count;
                        KeyFrameView keyframeViewToSelect = null;
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            var keyframe = e.NewItems[i] as Keyframe;
                            keyframe.PropertyChanged += OnKeyFrame_PropertyChanged;

                            var keyframeView = new KeyFrameView(this);
                            keyframeView.Model = keyframe;
                            keyframeView.Dock = DockStyle.Left;
                            m_keyframePanel.Controls.Add(keyframeView);
                            // Left-docked controls are laid out from the highest child index down,
                            // so the first keyframe must get the highest index to appear leftmost.
                            // For example, with 3 controls before the add (Count 3) and
                            // NewStartingIndex 1, the new view moves to index 2. The add control
                            // stays at index 0, at the far right.
                            var controlIndex = controlCount - (e.NewStartingIndex + i);
                            m_keyframePanel.Controls.SetChildIndex(keyframeView, controlIndex);
                            keyframeViewToSelect = keyframeView;
                        }

                        m_keyframePanel.ResumeLayout(true);
                        // A new selection is only made when nothing is currently selected. Adding
                        // keyframes therefore never takes the selection away from an existing one.
                        if (m_selectedKeyFrameView == null)
                        {
                            // select the last added keyframe if none is currently selected
                            SelectedItem = keyframeViewToSelect;
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        m_keyframePanel.SuspendLayout();
                        var controlCount = m_keyframePanel.Controls.Count;
                        // The selected model is captured before the loop. If it is among the
                        // removed items, the selection is cleared before its view is removed.
                        var keyframeToRemove = m_selectedKeyFrameView?.Model;
                        for (int i = e.OldItems.Count - 1; i >= 0; i--)
                        {
                            var keyframe = e.OldItems[i] as Keyframe;
                            keyframe.PropertyChanged -= OnKeyFrame_PropertyChanged;
                            if (keyframe == keyframeToRemove)
                            {
                                SelectedItem = null;
                            }
                            // This is the inverse of the mapping used on Add. Keyframe k is at
                            // control Count - 1 - k. Old items are walked from last to first so
                            // that each RemoveAt leaves the positions of the remaining earlier
                            // items unchanged.
                            var controlIndex = controlCount - 1 - (e.OldStartingIndex + i);
                            m_keyframePanel.Controls.RemoveAt(controlIndex);
                        }

                        m_keyframePanel.ResumeLayout(true);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // remove the old keyframe views
                    m_keyframePanel.SuspendLayout();
                    m_keyframePanel.ResumeLayout();
                    // The loop stops before index 0, which holds the m_addItems control added in
                    // the designer. It must survive a Reset, so only the keyframe views above it
                    // are unhooked and removed.
                    for (int i = m_keyframePanel.Controls.Count - 1; i > 0; i--)
                    {
                        (m_keyframePanel.Controls[i] as KeyFrameView).Model.PropertyChanged -= OnKeyFrame_PropertyChanged;
                        m_keyframePanel.Controls.RemoveAt(i);
                    }
                    SelectedItem = null;
                    break;
                default:
                    break;
            }

            // update the available transitions
            for (int i = 0; i < m_keyframes.Count; i++)
            {
                // Only the first keyframe requires a transition. Every keyframe except the last
                // can have one, because the last has nothing to transition to.
                m_keyframes[i].TransitionRequired = (i == 0);
                m_keyframes[i].TransitionEnabled = (i < (m_keyframes.Count - 1));
            }

            // update the time spans of the key frames starting with the first key frame
            // since new key frames need initialization of time span
            RefreshTimeSpans(0);

            // update the button properties
            m_exportMovieSplitButton.Enabled = m_keyframes.Count > 1;
            // Playback and export need at least two keyframes, since a movie has zero length
            // otherwise. Clearing, refreshing and saving need only one.
            m_slider.Enabled = m_keyframes.Count > 1;
            m_playButton.Enabled = m_pauseButton.Enabled = m_firstButton.Enabled = m_lastButton.Enabled = m_stopButton.Enabled = m_keyframes.Count > 1;
            m_clearButton.Enabled = m_keyframes.Count > 0;
            m_refreshButton.Enabled = m_keyframes.Count > 0;
            m_saveAsButton.Enabled = m_keyframes.Count > 0;
            tsbAdjustTargetTime.Enabled = m_keyframes.Count > 1;
            m_openButton.Enabled = true;
        });
    }

    /// <summary>Called when the spline interpolation button is pressed.</summary>
    /// <param name="sender">not used</param>
    /// <param name="e">not used</param>
    private void tsbSplineInterpolation_Click(object sender, EventArgs e)
    {
        m_player.Stop();
        // The player is stopped first so the change in interpolation mode does not apply in the
        // middle of playback.
        tsbSplineInterpolation.Checked = !tsbSplineInterpolation.Checked;
        EvePreferences.UseSplineInterpolation = tsbSplineInterpolation.Checked;
    }

    private void tsbAdjustTargetTime_Click(object sender, EventArgs e)
    {
        AdjustMovieTimeDialog dialog = new AdjustMovieTimeDialog(m_keyframes);
        if (BrowserUI.WindowManager.showDialog(dialog) != DialogResult.OK)
        {
            return;
        }
        
        SetDuration(dialog.Minutes, dialog.Seconds);
    }

    public void SetDuration(int mins, int secs)
    {
        double currentMovieLength = GetMovieLength().TotalMilliseconds;
        // Converts minutes and seconds to milliseconds. For example, 1 min 30 s gives 90000.
        double newMovieLength = ((mins * 60) + secs) * 1000;
        double newTimeDiff = newMovieLength - currentMovieLength;
        
        // Iterate over all keyframes
        for (int i = 0; i < m_keyframes.Count - 1; i++)
        {
            // Each keyframe is added up and different from the previous one, because
            // previous times are starting times. 
            double timeDiff = KeyFrames[i].TimeSpanDuration.TotalMilliseconds;

            // Calculate the proportion of each keyframe vs the current movie length
            // and extend the respective duration proportionally by the added time.
            timeDiff += newTimeDiff * (timeDiff / currentMovieLength);
            
            // The extrapolated minutes:seconds is returned as a TimeSpan
            m_keyframes[i].DurationSeconds = TimeSpan.FromMilliseconds(timeDiff).TotalSeconds;
        }
    }

    #endregion
    #region Export Movie

    private void m_advancedMovieExport_Click(object sender, EventArgs e)
    {
        StoryboardActionList.ExportMovie.Run(this, false);
    }

    private void m_exportMovieSplitButton_ButtonClick(object sender, EventArgs e)
    {
        StoryboardActionList.QuickExportMovie.Run(this, false);
    }

    #endregion

    public void StopPreview()
    {
        m_player.Stop();
    }

    /// <summary>
    /// Called internally when a storyboard file has been selected via the user interface
    /// </summary>
    /// <param name="fileToOpen">The .xeve storyboard file that should be loaded into the current model.</param>
    internal void LoadKeyframesFromFile(string fileToOpen)
    {
        KeyFrames.LoadFrom(fileToOpen);
        // Clamping runs after loading, so it covers every keyframe read from the file.
        ValidateKeyframes();
    }

    #region designer methods

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.Windows.Forms.ToolStripSeparator separator1;
        System.Windows.Forms.ToolStripSeparator separator2;
        BrowserToolStrip toolstripClose = new BrowserControls.BrowserToolStrip();
        System.Windows.Forms.ToolStripButton closeButton;
        System.Windows.Forms.Panel hsplit;
        System.Windows.Forms.Panel vsplit;
        System.Windows.Forms.Panel content;
        m_keyframePanel = new System.Windows.Forms.Panel();
        m_addItems = new AddKeyFrame();
        m_keyframeEditor = new KeyFrameEditor();
        toolstripClose = new BrowserControls.BrowserToolStrip();
        m_firstButton = new System.Windows.Forms.ToolStripButton();
        m_playButton = new System.Windows.Forms.ToolStripButton();
        m_pauseButton = new System.Windows.Forms.ToolStripButton();
        m_stopButton = new System.Windows.Forms.ToolStripButton();
        m_lastButton = new System.Windows.Forms.ToolStripButton();
        m_openButton = new StoryboardToolStripButton();
        m_saveAsButton = new StoryboardToolStripButton();
        m_refreshButton = new StoryboardToolStripButton();
        m_clearButton = new StoryboardToolStripButton();
        m_addSequenceButton = new StoryboardToolStripButton();
        m_addButton = new StoryboardToolStripButton();
        m_toolstrip = new BrowserControls.BrowserToolStrip();
        m_insertButton = new StoryboardToolStripButton();
        m_exportMovieSplitButton = new System.Windows.Forms.ToolStripSplitButton();
        m_advancedMovieExport = new System.Windows.Forms.ToolStripMenuItem();
        tsbSplineInterpolation = new System.Windows.Forms.ToolStripButton();
        tsbAdjustTargetTime = new System.Windows.Forms.ToolStripButton();
        toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        m_timeLabel = new System.Windows.Forms.ToolStripLabel();
        this.tableLayout = new System.Windows.Forms.TableLayoutPanel();
        this.m_slider = new BrowserControls.SliderControl();
        this.m_player = new StoryboardPlayer(this.components);
        separator1 = new System.Windows.Forms.ToolStripSeparator();
        separator2 = new System.Windows.Forms.ToolStripSeparator();
        closeButton = new System.Windows.Forms.ToolStripButton();
        vsplit = new System.Windows.Forms.Panel();
        hsplit = new System.Windows.Forms.Panel();
        content = new System.Windows.Forms.Panel();
        content.SuspendLayout();
        m_keyframePanel.SuspendLayout();
        toolstripClose.SuspendLayout();
        m_toolstrip.SuspendLayout();
        this.tableLayout.SuspendLayout();
        this.SuspendLayout();
        // 
        // separator1
        // 
        separator1.Name = "separator1";
        separator1.Size = new System.Drawing.Size(6, 25);
        // 
        // separator2
        // 
        separator2.Name = "separator2";
        separator2.Size = new System.Drawing.Size(6, 25);
        // 
        // toolstripClose
        // 
        toolstripClose.Anchor = System.Windows.Forms.AnchorStyles.Right;
        toolstripClose.BackColor = System.Drawing.SystemColors.Control;
        toolstripClose.Dock = System.Windows.Forms.DockStyle.None;
        toolstripClose.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { closeButton });
        toolstripClose.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        toolstripClose.Location = new System.Drawing.Point(869, 0);
        toolstripClose.Name = "toolstripClose";
        toolstripClose.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
        toolstripClose.Size = new System.Drawing.Size(27, 25);
        toolstripClose.TabIndex = 2;
        // 
        // closeButton
        // 
        closeButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
        closeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        closeButton.Image = global::calnera.eveviewer.Properties.Resources.action_close;
        closeButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
        closeButton.Name = "closeButton";
        closeButton.Size = new System.Drawing.Size(23, 22);
        closeButton.Text = "Close Storyboard";
        closeButton.Click += closeButton_Click;
        // 
        // content
        // 
        content.AutoSize = true;
        this.tableLayout.SetColumnSpan(content, 3);
        content.Controls.Add(m_keyframePanel);
        content.Controls.Add(vsplit);
        content.Controls.Add(m_keyframeEditor);
        content.Controls.Add(hsplit);
        content.Dock = DockStyle.Fill;
        content.Location = new System.Drawing.Point(0, 25);
        content.Margin = new System.Windows.Forms.Padding(0);
        content.Name = "content";
        content.Size = new System.Drawing.Size(896, 199);
        content.TabIndex = 0;
        // 
        // m_keyframePanel
        // 
        m_keyframePanel.AutoScroll = true;
        m_keyframePanel.AutoScrollMargin = new System.Drawing.Size(1, 1);
        m_keyframePanel.BackColor = System.Drawing.SystemColors.Window;
        m_keyframePanel.Controls.Add(m_addItems);
        m_keyframePanel.Dock = DockStyle.Fill;
        m_keyframePanel.Location = new System.Drawing.Point(0, 1);
        m_keyframePanel.Margin = new System.Windows.Forms.Padding(0);
        m_keyframePanel.Name = "m_keyframePanel";
        m_keyframePanel.Padding = new System.Windows.Forms.Padding(1, 3, 1, 3);
        m_keyframePanel.Size = new System.Drawing.Size(591, 198);
        m_keyframePanel.TabIndex = 1;
        // 
        // m_addItems
        // 
        m_addItems.Dock = System.Windows.Forms.DockStyle.Left;
        m_addItems.Location = new System.Drawing.Point(1, 3);
        m_addItems.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
        m_addItems.Name = "m_addItems";
        m_addItems.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
        m_addItems.Size = new System.Drawing.Size(140, 192);
        m_addItems.TabIndex = 0;
        // 
        // vsplit
        // 
        vsplit.BackColor = System.Drawing.SystemColors.ControlDark;
        vsplit.Dock = System.Windows.Forms.DockStyle.Right;
        vsplit.Location = new System.Drawing.Point(591, 1);
        vsplit.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
        vsplit.Name = "vsplit";
        vsplit.Size = new System.Drawing.Size(1, 198);
        vsplit.TabIndex = 1;
        // 
        // m_keyframeEditor
        // 
        m_keyframeEditor.AutoSize = true;
        m_keyframeEditor.Dock = System.Windows.Forms.DockStyle.Right;
        m_keyframeEditor.Location = new System.Drawing.Point(592, 1);
        m_keyframeEditor.Margin = new System.Windows.Forms.Padding(0);
        m_keyframeEditor.MaxFrameValue = new decimal(new int[] {
                1,
                0,
                0,
                0});
        m_keyframeEditor.Model = null;
        m_keyframeEditor.Name = "m_keyframeEditor";
        m_keyframeEditor.Size = new System.Drawing.Size(304, 198);
        m_keyframeEditor.TabIndex = 2;
        // 
        // hsplit
        // 
        hsplit.BackColor = System.Drawing.SystemColors.ControlDark;
        hsplit.Dock = System.Windows.Forms.DockStyle.Top;
        hsplit.Location = new System.Drawing.Point(0, 0);
        hsplit.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
        hsplit.Name = "hsplit";
        hsplit.Size = new System.Drawing.Size(896, 1);
        hsplit.TabIndex = 0;
        // 
        // toolstripClose
        // 
        toolstripClose.Anchor = System.Windows.Forms.AnchorStyles.Right;
        toolstripClose.BackColor = System.Drawing.SystemColors.Control;
        toolstripClose.Dock = System.Windows.Forms.DockStyle.None;
        toolstripClose.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { closeButton });
        toolstripClose.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        toolstripClose.Location = new System.Drawing.Point(869, 0);
        toolstripClose.Name = "toolstripClose";
        toolstripClose.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
        toolstripClose.Size = new System.Drawing.Size(27, 25);
        toolstripClose.TabIndex = 2;
        // 
        // m_firstButton
        // 
        this.m_firstButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_firstButton.Image = global::calnera.eveviewer.Properties.Resources.storyboard_first;
        this.m_firstButton.Name = "m_firstButton";
        this.m_firstButton.Size = new System.Drawing.Size(23, 22);
        this.m_firstButton.Text = "First Keyframe";
        this.m_firstButton.Click += new System.EventHandler(this.firstButton_Click);
        // 
        // m_playButton
        // 
        this.m_playButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_playButton.Image = global::calnera.eveviewer.Properties.Resources.storyboard_play;
        this.m_playButton.Name = "m_playButton";
        this.m_playButton.Size = new System.Drawing.Size(23, 22);
        this.m_playButton.Text = "Play";
        this.m_playButton.Click += new System.EventHandler(this.playButton_Click);
        // 
        // m_pauseButton
        // 
        this.m_pauseButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_pauseButton.Image = global::calnera.eveviewer.Properties.Resources.storyboard_pause;
        this.m_pauseButton.Name = "m_pauseButton";
        this.m_pauseButton.Size = new System.Drawing.Size(23, 22);
        this.m_pauseButton.Text = "Pause";
        this.m_pauseButton.Click += new System.EventHandler(this.pauseButton_Click);
        // 
        // m_stopButton
        // 
        this.m_stopButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_stopButton.Image = global::calnera.eveviewer.Properties.Resources.storyboard_stop;
        this.m_stopButton.Name = "m_stopButton";
        this.m_stopButton.Size = new System.Drawing.Size(23, 22);
        this.m_stopButton.Text = "Stop";
        this.m_stopButton.Click += new System.EventHandler(this.stopButton_Click);
        // 
        // m_lastButton
        // 
        this.m_lastButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_lastButton.Image = global::calnera.eveviewer.Properties.Resources.storyboard_last;
        this.m_lastButton.Name = "m_lastButton";
        this.m_lastButton.Size = new System.Drawing.Size(23, 22);
        this.m_lastButton.Text = "Last Keyframe";
        this.m_lastButton.Click += new System.EventHandler(this.lastButton_Click);
        // 
        // m_openButton
        // 
        this.m_openButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_openButton.Image = global::calnera.eveviewer.Properties.Resources.storyboard_file_open;
        this.m_openButton.Name = "m_openButton";
        this.m_openButton.Size = new System.Drawing.Size(23, 22);
        this.m_openButton.Text = "Load Storyboard";
        // 
        // m_saveAsButton
        // 
        this.m_saveAsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_saveAsButton.Image = global::calnera.eveviewer.Properties.Resources.storyboard_file_save;
        this.m_saveAsButton.Name = "m_saveAsButton";
        this.m_saveAsButton.Size = new System.Drawing.Size(23, 22);
        this.m_saveAsButton.Text = "Save Storyboard";
        // 
        // m_refreshButton
        // 
        this.m_refreshButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_refreshButton.Image = global::calnera.eveviewer.Properties.Resources.storyboard_refresh;
        this.m_refreshButton.Name = "m_refreshButton";
        this.m_refreshButton.Size = new System.Drawing.Size(23, 22);
        this.m_refreshButton.Text = "Refresh all Keyframes";
        // 
        // m_clearButton
        // 
        this.m_clearButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_clearButton.Image = global::calnera.eveviewer.Properties.Resources.action_remove;
        this.m_clearButton.Name = "m_clearButton";
        this.m_clearButton.Size = new System.Drawing.Size(23, 22);
        this.m_clearButton.Text = "Remove all Keyframes";
        // 
        // m_addSequenceButton
        // 
        this.m_addSequenceButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_addSequenceButton.Image = global::calnera.eveviewer.Properties.Resources.storyboard_add_sequence;
        this.m_addSequenceButton.Name = "m_addSequenceButton";
        this.m_addSequenceButton.Size = new System.Drawing.Size(23, 22);
        this.m_addSequenceButton.Text = "Add Keyframe Sequence";
        // 
        // m_addButton
        // 
        this.m_addButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_addButton.Image = global::calnera.eveviewer.Properties.Resources.storyboard_add;
        this.m_addButton.Name = "m_addButton";
        this.m_addButton.Size = new System.Drawing.Size(23, 22);
        this.m_addButton.Text = "Add Keyframe";
        // 
        // m_toolstrip
        // 
        this.m_toolstrip.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.m_toolstrip.BackColor = System.Drawing.SystemColors.Control;
        this.m_toolstrip.Dock = System.Windows.Forms.DockStyle.None;
        this.m_toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_refreshButton,
            this.m_addButton,
            this.m_addSequenceButton,
            this.m_insertButton,
            this.m_clearButton,
            this.m_exportMovieSplitButton,
            separator1,
            this.m_openButton,
            this.m_saveAsButton,
            separator2,
            this.tsbSplineInterpolation,
            this.tsbAdjustTargetTime,
            this.toolStripSeparator1,
            this.m_firstButton,
            this.m_playButton,
            this.m_pauseButton,
            this.m_stopButton,
            this.m_lastButton,
            m_timeLabel});
        this.m_toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        this.m_toolstrip.Location = new System.Drawing.Point(0, 0);
        this.m_toolstrip.Name = "m_toolstrip";
        this.m_toolstrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
        this.m_toolstrip.Size = new System.Drawing.Size(467, 25);
        this.m_toolstrip.TabIndex = 0;
        // 
        // m_insertButton
        // 
        this.m_insertButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_insertButton.Image = global::calnera.eveviewer.Properties.Resources.storyboard_insert;
        this.m_insertButton.Name = "m_insertButton";
        this.m_insertButton.Size = new System.Drawing.Size(23, 22);
        this.m_insertButton.Text = "Insert Keyframe";
        // 
        // m_exportMovieSplitButton
        // 
        this.m_exportMovieSplitButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.m_exportMovieSplitButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_advancedMovieExport});
        this.m_exportMovieSplitButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.m_exportMovieSplitButton.Image = global::calnera.eveviewer.Properties.Resources.storyboard_export;
        this.m_exportMovieSplitButton.Name = "m_exportMovieSplitButton";
        this.m_exportMovieSplitButton.Size = new System.Drawing.Size(32, 22);
        this.m_exportMovieSplitButton.Text = "toolStripSplitButton1";
        this.m_exportMovieSplitButton.ToolTipText = "Quick Movie Export";
        this.m_exportMovieSplitButton.ButtonClick += new System.EventHandler(this.m_exportMovieSplitButton_ButtonClick);
        // 
        // m_advancedMovieExport
        // 
        this.m_advancedMovieExport.Name = "m_advancedMovieExport";
        this.m_advancedMovieExport.Size = new System.Drawing.Size(180, 22);
        this.m_advancedMovieExport.Text = "Advanced Movie Export";
        this.m_advancedMovieExport.Click += new System.EventHandler(this.m_advancedMovieExport_Click);
        // 
        // tsbSplineInterpolation
        // 
        this.tsbSplineInterpolation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.tsbSplineInterpolation.Image = global::calnera.eveviewer.Properties.Resources.icon_spline_16;
        this.tsbSplineInterpolation.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.tsbSplineInterpolation.Name = "tsbSplineInterpolation";
        this.tsbSplineInterpolation.Size = new System.Drawing.Size(23, 22);
        this.tsbSplineInterpolation.Text = "Enable spline interpolation for camera";
        this.tsbSplineInterpolation.ToolTipText = "Enable spline interpolation for camera";
        this.tsbSplineInterpolation.Visible = false;
        this.tsbSplineInterpolation.Click += new System.EventHandler(this.tsbSplineInterpolation_Click);
        // 
        // tsbAdjustTargetTime
        // 
        this.tsbAdjustTargetTime.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.tsbAdjustTargetTime.Image = global::calnera.eveviewer.Properties.Resources.edit_duration_icon_16;
        this.tsbAdjustTargetTime.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.tsbAdjustTargetTime.Name = "tsbAdjustTargetTime";
        this.tsbAdjustTargetTime.Size = new System.Drawing.Size(23, 22);
        this.tsbAdjustTargetTime.Text = "Adjust the target time of the entire movie";
        this.tsbAdjustTargetTime.Click += new System.EventHandler(this.tsbAdjustTargetTime_Click);
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
        // 
        // m_timeLabel
        // 
        this.m_timeLabel.Name = "m_timeLabel";
        this.m_timeLabel.Size = new System.Drawing.Size(60, 22);
        this.m_timeLabel.Text = "0:00 / 0:00";
        // 
        // tableLayout
        // 
        this.tableLayout.AutoSize = true;
        this.tableLayout.ColumnCount = 3;
        this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayout.Controls.Add(this.m_toolstrip, 0, 0);
        this.tableLayout.Controls.Add(this.m_slider, 1, 0);
        this.tableLayout.Controls.Add(toolstripClose, 2, 0);
        this.tableLayout.Controls.Add(content, 0, 1);
        this.tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayout.Location = new System.Drawing.Point(0, 0);
        this.tableLayout.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
        this.tableLayout.Name = "tableLayout";
        this.tableLayout.RowCount = 2;
        this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayout.Size = new System.Drawing.Size(896, 224);
        this.tableLayout.TabIndex = 0;
        // 
        // m_slider
        // 
        this.m_slider.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.m_slider.Font = new System.Drawing.Font("Segoe UI", 9F);
        this.m_slider.IsEditEnabled = true;
        this.m_slider.LeftValue = 0;
        this.m_slider.Location = new System.Drawing.Point(467, 0);
        this.m_slider.Margin = new System.Windows.Forms.Padding(0);
        this.m_slider.Maximum = 10000;
        this.m_slider.Name = "m_slider";
        this.m_slider.RightValue = 10000;
        this.m_slider.Size = new System.Drawing.Size(402, 25);
        this.m_slider.TabIndex = 3;
        this.m_slider.TickStyle = System.Windows.Forms.TickStyle.None;
        this.m_slider.ValueToLabelConversion = null;
        // 
        // Storyboard
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.SystemColors.Control;
        this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.Controls.Add(this.tableLayout);
        this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
        this.Name = "Storyboard";
        this.Size = new System.Drawing.Size(896, 224);
        content.ResumeLayout(false);
        content.PerformLayout();
        m_keyframePanel.ResumeLayout(false);
        toolstripClose.ResumeLayout(false);
        toolstripClose.PerformLayout();
        m_toolstrip.ResumeLayout(false);
        m_toolstrip.PerformLayout();
        this.tableLayout.ResumeLayout(false);
        this.tableLayout.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion
}
