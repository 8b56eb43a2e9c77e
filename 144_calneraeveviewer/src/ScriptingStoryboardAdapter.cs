/*
 * Exposes storyboard operations to scripting by turning each call into a named storyboard action.
 * Keyframe, sequence, storyboard file, duration and movie methods all fetch a preset action object
 * from StoryboardActionList, copy their arguments onto it, and run it by id through RunAction. The
 * arguments must be set before RunAction, because only the id string is passed to the action
 * manager. Showing and hiding the storyboard panel is the exception: it sets visibility directly
 * on the viewer control. Failures recorded while an action runs come back to the caller as
 * exceptions.
 */
using calnera.browser;
using calnera.eveviewer.storyboard;
using calnera.eveviewer.viewer;

namespace calnera.eveviewer;

public class ScriptingStoryboardAdapter
{
	private ViewerContext context;

	public ScriptingStoryboardAdapter(ViewerContext context)
	{
		this.context = context;
	}

	public void ApplyKeyframe(int position)
	{
		// The position is written to the action's Index before the run, because the action reads
		// its parameters from this object rather than from the id.
		var action = StoryboardActionList.LoadKeyFrame;
		action.Index = position;
		RunAction("eveviewer.storyboard." + action.Id);
	}

	/// <summary>
	/// No position is given here, unlike InsertKeyframe, which places the new keyframe at a given
	/// Index.
	/// </summary>
	public void AddKeyframe(float duration, int timepoint)
	{
		var action = StoryboardActionList.AddKeyFrame;
		action.Duration = duration;
		action.Timepoint = timepoint;
		RunAction("eveviewer.storyboard." + action.Id);
	}

	public void RemoveKeyframe(int position)
	{
		var action = StoryboardActionList.RemoveKeyFrame;
		action.Index = position;
		RunAction("eveviewer.storyboard." + action.Id);
	}

	public void ReplaceKeyframe(int position, float duration, int timepoint)
	{
		var action = StoryboardActionList.SetKeyFrame;
		action.Index = position;
		action.Duration = duration;
		action.Timepoint = timepoint;
		RunAction("eveviewer.storyboard." + action.Id);
	}

	public void InsertKeyframe(int position, float duration, int timepoint)
	{
		var action = StoryboardActionList.InsertKeyFrame;
		action.Index = position;
		action.Duration = duration;
		action.Timepoint = timepoint;
		RunAction("eveviewer.storyboard." + action.Id);
	}

	public void ModifyKeyframe(int position, float duration, int timepoint)
	{
		// Index, Duration and Timepoint are all set here, so nothing left on this shared action
		// object by an earlier call applies.
		var action = StoryboardActionList.ModifyKeyFrame;
		action.Index = position;
		action.Duration = duration;
		action.Timepoint = timepoint;
		RunAction("eveviewer.storyboard." + action.Id);
	}

	public void AddSequence(float duration, int rotation, int degrees, int first_timepoint, int last_timepoint)
	{
		var action = StoryboardActionList.AddSequence;
		var settings = new KeyFrameSequence();
		settings.Duration = duration;
		// The int is cast without a range check, so a value with no matching
		// KeyFrameSequenceRotation member is passed on unchanged.
		settings.Rotation = (KeyFrameSequenceRotation)rotation;
		settings.Angle = degrees;
		settings.StartTimepoint = first_timepoint;
		settings.EndTimepoint = last_timepoint;
		action.Settings = settings;
		RunAction("eveviewer.storyboard." + action.Id);
	}

	public void RemoveAllKeyframes()
	{
		var action = StoryboardActionList.ClearKeyFrames;
		RunAction("eveviewer.storyboard." + action.Id);
	}

	public void ImportStoryboard(string filename)
	{
		var action = StoryboardActionList.LoadStoryboard;
		action.Filename = filename;
		RunAction("eveviewer.storyboard." + action.Id);
	}

	public void ExportStoryboard(string filename)
	{
		var action = StoryboardActionList.SaveStoryboard;
		action.Filename = filename;
		RunAction("eveviewer.storyboard." + action.Id);
	}

	/// <summary>
	/// Visibility is set on the viewer control found for this context, with no action run.
	/// </summary>
	public void OpenStoryboardUI()
	{
		var viewer = BrowserUI.ViewerManager.getViewer(context).getViewerControl() as EveViewer;
		viewer.StoryboardVisible = true;
	}

	public void CloseStoryboardUI()
	{
		var viewer = BrowserUI.ViewerManager.getViewer(context).getViewerControl() as EveViewer;
		viewer.StoryboardVisible = false;
	}

	/// <summary>
	/// Minutes and seconds are passed separately and not normalized here, so 0 minutes and 90
	/// seconds reach the action as given.
	/// </summary>
	public void SetStoryboardDuration(int minutes, int seconds)
	{
		var action = StoryboardActionList.SetStoryboardDuration;
		action.Minutes = minutes;
		action.Seconds = seconds;
		RunAction("eveviewer.storyboard." + action.Id);
	}

	public void ExportMovie(string filename, MovieExportSettings exportSettings)
	{
		var action = StoryboardActionList.ExportMovie;
		action.Settings = exportSettings;
		// The filename is written after the settings are attached, so it replaces any Filename
		// already set in exportSettings.
		action.Settings.Filename = filename;
		RunAction("eveviewer.storyboard." + action.Id);
	}

	/// <summary>
	/// Virtual so a subclass can change how actions are run. Any exception recorded on the result
	/// is rethrown, so a failing action surfaces to the script as an exception.
	/// </summary>
	protected virtual void RunAction(string actionId)
	{
		var result = new ScriptingActionResult();
		BrowserUI.ActionManager.runActionWithLogging(actionId, context, result, "scripting");
		if (result.Exception != null)
		{
			throw result.Exception;
		}
	}
}
