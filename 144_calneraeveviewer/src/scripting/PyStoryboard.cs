using TeltaTec.Scripting;
using System;
using System.Linq;
using System.IO;

namespace calnera.eveviewer.scripting
{
	/// <summary>
	/// Python counterpart to the Storyboard, used by calnera_4d.Viewer.
	/// </summary>
	[ScriptingType("calnera_4d.Storyboard")]
	public class PyStoryboard
    {
		/// <summary>
		/// Every method forwards to this adapter; range and position checks happen there, not here.
		/// </summary>
		private readonly ScriptingStoryboardAdapter storyboard;


		/// <summary>
		/// Python constructor.
		/// </summary>
		/// <param name="storyboard">The storyboard object to access.</param>
		[ScriptingIgnore]
		public PyStoryboard(ScriptingStoryboardAdapter storyboard)
        {
			// Hidden from scripts, so Python cannot create a storyboard wrapper itself; it
			// receives one from the viewer.
			this.storyboard = storyboard;
		}


		/// <summary>
		/// Loads a storyboard from file.
		/// </summary>
		/// <param name="filename">The fully qualified path name of the file</param>
		[ScriptingDoc("Loads a storyboard from file.\r\n\r\n:param filename: The fully qualified path name of the file")]
		public void load_from_file(String filename)
        {
			// A missing file raises FileNotFoundException before the import starts, so the
			// storyboard is left untouched.
			if (!File.Exists(filename))
				throw new FileNotFoundException(filename + " does not exist.");

			// Other read or format errors come from ImportStoryboard.
			storyboard.ImportStoryboard(filename);
		}


		/// <summary>
		/// Saves a storyboard to a file.
		/// </summary>
		/// <param name="filename">The fully qualified path name of the file</param>
		[ScriptingDoc("Saves a storyboard to a file.\r\n\r\n:param filename: The fully qualified path name of the file")]
		public void save_to_file(String filename)
        {
			// No existence or path check is done here; overwriting and I/O errors are up to
			// ExportStoryboard.
			storyboard.ExportStoryboard(filename);
		}


		/// <summary>
		/// Applies the keyframe at the given position to the current view.
		/// </summary>
		/// <param name="position">The position of the keyframe</param>
		[ScriptingDoc("Applies the keyframe at the given position to the current view.\r\n\r\n:param position: The position of the keyframe")]
		public void apply_keyframe(int position)
		{
			// The position is passed through unchecked; out-of-range handling is left to the
			// adapter.
			storyboard.ApplyKeyframe(position);
		}


		/// <summary>
		/// Adds a new keyframe based on the current view to the end of the storyboard.
		/// </summary>
		/// <param name="duration">The new keyframe's duration</param>
		/// <param name="timepoint">The new keyframe's timepoint. If left empty, timepoint 0 is assumed.</param>
		[ScriptingDoc("Adds a new keyframe to the end of the storyboard.\r\n\r\n:param duration: The new keyframe's duration\r\n:param timepoint: The new keyframe's timepoint. If left empty, timepoint 0 is assumed.")]
		public void append_keyframe(float duration, int timepoint = 0)
        {
			// The timepoint defaults to 0 when the script leaves it out.
			storyboard.AddKeyframe(duration, timepoint);
		}


		/// <summary>
		/// Removes a keyframe from the storyboard.
		/// </summary>
		/// <param name="position">The position of the keyframe</param>
		[ScriptingDoc("Removes a keyframe from the storyboard.\r\n\r\n:param position: The position of the keyframe")]
		public void remove_keyframe(int position)
        {
			// The position is passed through unchanged to the adapter.
			storyboard.RemoveKeyframe(position);
		}


		/// <summary>
		/// Replaces an existing keyframe with a new one based on the current view.
		/// </summary>
		/// <param name="position">The position of the keyframe to be replaced</param>
		/// <param name="duration">The new keyframe's duration</param>
		/// <param name="timepoint">The new keyframe's timepoint. If left empty, timepoint 0 is assumed.</param>
		[ScriptingDoc("Replaces an existing keyframe with a new one based on the current view.\r\n\r\n:param position: The position of the keyframe to be replaced\r\n:param duration: The new keyframe's duration\r\n:param timepoint: The new keyframe's timepoint. If left empty, timepoint 0 is assumed.")]
		public void replace_keyframe(int position, float duration, int timepoint = 0)
        {
			// The position, duration and timepoint are all passed through unchanged.
			storyboard.ReplaceKeyframe(position, duration, timepoint);
		}


		/// <summary>
		/// Insert a new keyframe into the storyboard.
		/// </summary>
		/// <param name="position">The position of the new keyframe</param>
		/// <param name="duration">The new keyframe's duration</param>
		/// <param name="timepoint">The new keyframe's timepoint. If left empty, timepoint 0 is assumed.</param>
		[ScriptingDoc("Insert a new keyframe into the storyboard.\r\n\r\n:param position: The position of the new keyframe\r\n:param duration: The new keyframe's duration\r\n:param timepoint: The new keyframe's timepoint. If left empty, timepoint 0 is assumed.")]
		public void insert_keyframe(int position, float duration, int timepoint = 0)
        {
			// The position is passed through unchanged, and the timepoint defaults to 0.
			storyboard.InsertKeyframe(position, duration, timepoint);
		}


		/// <summary>
		/// Modify an existing keyframe in the storyboard.
		/// </summary>
		/// <param name="position">The position of the keyframe</param>
		/// <param name="duration">The keyframe's new duration</param>
		/// <param name="timepoint">The keyframe's new timepoint</param>
		[ScriptingDoc("Modify an existing keyframe in the storyboard.\r\n\r\n:param position: The position of the keyframe\r\n:param duration: The keyframe's new duration\r\n:param timepoint: The keyframe's new timepoint")]
		public void modify_keyframe(int position, float duration = -1f, int timepoint = -1)
        {
			// The defaults -1f and -1 are passed through, so a script can change only the duration
			// or only the timepoint; the adapter decides what -1 means.
			storyboard.ModifyKeyframe(position, duration, timepoint);
		}


		/// <summary>
		/// The rotation int is forwarded unchecked; the meaning of the rotation, degrees and
		/// timepoint range is left to AddSequence.
		/// </summary>
		[ScriptingDoc("Adds a keyframe sequence to the end of the storyboard.\r\n\r\n:param duration: The duration of the sequence\r\n:param rotation: The axis around which the sequence rotates. See calnera.Viewer4D.ROTATION_ constants for further information\r\n:param degrees: The rotation in degrees\r\n:param first_timepoint: The starting timepoint of the sequence\r\n:param last_timepoint: The end timepoint of the sequence\r\n")]
		public void add_sequence(float duration, int rotation, int degrees, int first_timepoint, int last_timepoint)
		{
			storyboard.AddSequence(duration, rotation, degrees, first_timepoint, last_timepoint);
		}


		/// <summary>
		/// Removes all keyframes from the storyboard.
		/// </summary>
		[ScriptingDoc("Removes all keyframes from the storyboard.")]
		public void clear()
        {
			// This removes every keyframe in one call, with no confirmation step.
			storyboard.RemoveAllKeyframes();
		}


		/// <summary>
		/// Changes the storyboard duration
		/// </summary>
		/// <param name="minutes">Minutes</param>
		/// <param name="seconds">Seconds</param>
		[ScriptingDoc("Changes the storyboard duration.\r\n\r\n:param minutes: Minutes\r\n:param seconds: Seconds")]
		public void set_storyboard_duration(int minutes, int seconds)
		{
			// Minutes and seconds are passed separately, so any normalisation, such as 90 seconds,
			// is done by the adapter.
			storyboard.SetStoryboardDuration(minutes, seconds);
		}
	}
}
