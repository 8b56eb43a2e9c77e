/*
 * Runs bleach correction as an undoable document command. It writes either to a new file, a new
 * image set, an existing image set (deleted and re-created under the same id), new channels
 * appended to the source, or the source channels in place. execute prepares the target structure,
 * records image-stack revisions around it, and hands the input and the prepared output to the
 * settings' BleachCorrectionJob, which is scheduled asynchronously. undo and redo replay those
 * revisions and fire the matching document events. OnJobFinished saves the result afterwards when
 * the target is a new file.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.filter;
using calnera.browser.jobs;
using calnera.browser.labelprovider;
// using calnera.browser.viewer; (not in this code base; nothing of it is used here)
using calnera.ImageAbstraction;
using imagecore.interop;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.XPath;
using DeleteScopeCommand = calnera.browser.DeleteScopeCommand;

namespace calnera.datatransformation.bleachcorrection
{
  public class BleachCorrectionCommand : AsynchronousCommand
  {
    /// <summary>
    /// Holds the mode, input, output document and job; execute also writes the target scope name
    /// back into it for ExistingScope.
    /// </summary>
    private BleachCorrectionSettings m_settings;

    /// <summary>
    /// Image-stack revision to roll back to on undo; uint.MaxValue marks that execute has not
    /// recorded one, which is what canUndo tests.
    /// </summary>
    private uint m_revisionBefore;

    /// <summary>
    /// Revision that redo restores; execute reassigns it after the structural change so it includes
    /// the added scope or channels.
    /// </summary>
    private uint m_revisionAfter;

    /// <summary>
    /// Source channel indices, recorded only in NewChannel mode so redo can copy their settings
    /// onto the reinserted channels.
    /// </summary>
    private int[] m_inputChannels;

    /// <summary>
    /// Target channel indices for NewChannel mode; the first entry and the count describe the
    /// inserted block for the structure-change events.
    /// </summary>
    private int[] m_outputChannels;

    /// <summary>
    /// Id of the output scope, captured at the end of execute; undo, redo and the audit trail look
    /// the scope up again by this id.
    /// </summary>
    private string m_outputScopeId;

    public BleachCorrectionCommand(
      BleachCorrectionSettings settings)
      : base(settings.OutputDocument)
    {
      // Structural modes report a special change, in-place reports an image change; any other mode
      // is kept out of the history.
      switch (settings.Mode)
      {
        case BleachCorrectionOutputMode.NewFile:
        case BleachCorrectionOutputMode.NewScope:
        case BleachCorrectionOutputMode.ExistingScope:
        case BleachCorrectionOutputMode.NewChannel:
          this.ChangeType = ChangeType.SpecialChanged;
          break;
        case BleachCorrectionOutputMode.Inplace:
          this.ChangeType = ChangeType.Images;
          break;
        default:
          this.PutIntoHistory = false;
          this.ChangeType = ChangeType.None;
          break;
      }
      this.m_settings = settings;
      this.m_revisionBefore = uint.MaxValue;
      this.m_revisionAfter = uint.MaxValue;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool canUndo()
    {
      // NewFile never records a revision, so a command in that mode stays non-undoable even after
      // execute.
      if (this.m_revisionBefore == uint.MaxValue)
        return false;
      else
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool hasUndoSupport()
    {
      return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool execute()
    {
      BleachCorrectionOutput output = new BleachCorrectionOutput();
      BleachCorrectionInput input1 = this.m_settings.Input;
      Document document = input1.Document;
      IImage5D scope1 = this.m_settings.Input.Scope;
      ImageStackPtr imageStack = document.TryGetImageStack();
      if (scope1 == null)
        return false;
      int sizeT = scope1.Bounds.SizeT;
      // At least two frames must remain from the start frame; for example with SizeT 10, a start
      // frame of 9 is rejected and 8 is accepted.
      if (input1.StartFrame >= sizeT - 1)
        return false;
      output.CopyChannels = new OutputChannel[0];
      output.CorrectChannels = new OutputChannel[0];
      BleachCorrectionSettings settings1 = this.m_settings;
      switch (settings1.Mode)
      {
        case BleachCorrectionOutputMode.NewFile:
        case BleachCorrectionOutputMode.NewScope:
        case BleachCorrectionOutputMode.ExistingScope:
          // Correct and Keep channels share one counter in input order, so output channels stay in
          // source order and skip any other action. For example, settings Correct, other, Keep
          // give output channels 0 and 1.
          int num = 0;
          List<OutputChannel> outputChannelList1 = new List<OutputChannel>();
          List<OutputChannel> outputChannelList2 = new List<OutputChannel>();
          foreach (ChannelSettings channelSetting in this.m_settings.Input.ChannelSettings)
          {
            if (channelSetting.Action == ChannelAction.Correct)
              outputChannelList2.Add(new OutputChannel(channelSetting, num++));
            if (channelSetting.Action == ChannelAction.Keep)
              outputChannelList1.Add(new OutputChannel(channelSetting, num++));
          }
          output.CorrectChannels = outputChannelList2.ToArray();
          output.CopyChannels = outputChannelList1.ToArray();
          break;
        case BleachCorrectionOutputMode.NewChannel:
          // New channels go after the existing ones: with SizeC 3 and two corrected channels the
          // outputs are 3 and 4.
          int index = settings1.Input.Scope.Bounds.SizeC;
          List<OutputChannel> outputChannelList3 = new List<OutputChannel>();
          foreach (ChannelSettings channelSetting in this.m_settings.Input.ChannelSettings)
          {
            if (channelSetting.Action == ChannelAction.Correct)
              outputChannelList3.Add(new OutputChannel(channelSetting, index++));
          }
          output.CorrectChannels = outputChannelList3.ToArray();
          break;
        case BleachCorrectionOutputMode.Inplace:
          List<OutputChannel> outputChannelList4 = new List<OutputChannel>();
          foreach (ChannelSettings channelSetting in this.m_settings.Input.ChannelSettings)
          {
            if (channelSetting.Action == ChannelAction.Correct)
              outputChannelList4.Add(new OutputChannel(channelSetting, channelSetting.Channel));
          }
          output.CorrectChannels = outputChannelList4.ToArray();
          break;
      }
      BleachCorrectionSettings settings2 = this.m_settings;
      switch (settings2.Mode)
      {
        case BleachCorrectionOutputMode.NewFile:
          Document outputDocument = settings2.OutputDocument;
          output.Document = outputDocument;
          output.Scope = outputDocument.ImageContainer.DefaultImage;
          output.StartFrame = this.m_settings.Input.StartFrame;
          break;
        case BleachCorrectionOutputMode.NewScope:
          // The revision before the change is the undo point; a fresh revision is opened so
          // AddScopeCommand's edits land in a new one.
          this.m_revisionBefore = imageStack.GetCurrentRevision();
          this.m_revisionAfter = imageStack.CreateNewRevision();
          ScopeBasePtrReference reference = new ScopeBasePtrReference();
          ScopeDescription scopeDescription = this.GetTargetScopeDescription(scope1);
          scopeDescription.Id = document.CreateUniqueScopeID("BleachCorrected");
          AddScopeCommand addScopeCommand = new AddScopeCommand(document, reference, scopeDescription);
          if (!addScopeCommand.canExecute() || !((CoreRevisionCommand)addScopeCommand).execute())
            return false;
          output.Document = document;
          output.Scope = reference.Scope;
          output.StartFrame = input1.StartFrame;
          // A second revision is created after the scope exists, and redo uses this one.
          this.m_revisionAfter = imageStack.CreateNewRevision();
          break;
        case BleachCorrectionOutputMode.ExistingScope:
          this.m_revisionBefore = imageStack.GetCurrentRevision();
          this.m_revisionAfter = imageStack.CreateNewRevision();
          string existingTargetScopeId = this.m_settings.ExistingTargetScopeId;
          IImage5D image = document.ImageContainer.GetImage(existingTargetScopeId);
          // The deleted scope's name is stored in the settings so GetTargetScopeDescription gives
          // the re-created scope the same name.
          this.m_settings.NewTargetScopeName = image.Name;
          // The existing target is deleted and then re-added with its original id, because its
          // channel count and size must match the new output.
          DeleteScopeCommand deleteScopeCommand = Browser.CommandFactory.getDeleteScopeCommand(document, image);
          if (!((Command)deleteScopeCommand).canExecute() || !((Command)deleteScopeCommand).execute())
            return false;
          ScopeBasePtrReference targetImageSet = new ScopeBasePtrReference();
          ScopeDescription scopeDescription1 = this.GetTargetScopeDescription(scope1);
          scopeDescription1.Id = this.m_settings.ExistingTargetScopeId;
          AddScopeCommand addScopeCommand1 = new AddScopeCommand(document, targetImageSet, scopeDescription1);
          if (!addScopeCommand1.canExecute() || !((CoreRevisionCommand)addScopeCommand1).execute())
            return false;
          output.Document = document;
          output.Scope = targetImageSet.Scope;
          output.StartFrame = input1.StartFrame;
          this.m_revisionAfter = imageStack.CreateNewRevision();
          break;
        case BleachCorrectionOutputMode.NewChannel:
          this.m_revisionBefore = imageStack.GetCurrentRevision();
          this.m_revisionAfter = imageStack.CreateNewRevision();
          this.m_inputChannels = BleachCorrectionOutput.GetInputChannels(output.CorrectChannels);
          int[] outputChannels = BleachCorrectionOutput.GetOutputChannels(output.CorrectChannels);
          this.m_outputChannels = outputChannels;
          // Inserts one contiguous block starting at the first output index; this relies on the
          // consecutive numbering from the NewChannel branch above.
          InsertChannelsCommand insertChannelsCommand = new InsertChannelsCommand(document, scope1, outputChannels[0], outputChannels.Length);
          if (!((CoreRevisionCommand)insertChannelsCommand).canExecute() || !((CoreRevisionCommand)insertChannelsCommand).execute())
            return false;
          output.Document = document;
          output.Scope = scope1;
          output.StartFrame = input1.StartFrame;
          this.m_revisionAfter = imageStack.CreateNewRevision();
          break;
        case BleachCorrectionOutputMode.Inplace:
          output.Document = document;
          output.Scope = scope1;
          output.StartFrame = input1.StartFrame;
          this.m_revisionBefore = imageStack.GetCurrentRevision();
          this.m_revisionAfter = imageStack.CreateNewRevision();
          break;
        default:
          return false;
      }
      // Only in-place skips copying the frames before the start frame, since those frames already
      // sit in the target.
      output.CopyStartFrames = this.m_settings.Mode != BleachCorrectionOutputMode.Inplace;
      output.SaveDocument = this.m_settings.Mode == BleachCorrectionOutputMode.NewFile;
      // Channel settings and labels are copied for every mode that writes to different channels;
      // corrected ones get the " (Bleach Corrected)" suffix.
      if (this.m_settings.Mode != BleachCorrectionOutputMode.Inplace)
      {
        this.CopyChannelSettings(scope1, output.Document, output.Scope, (IEnumerable<OutputChannel>) output.CorrectChannels, true);
        this.CopyChannelSettings(scope1, output.Document, output.Scope, (IEnumerable<OutputChannel>) output.CopyChannels, false);
      }
      this.m_outputScopeId = output.Scope.Id;
      // The job receives its input and output before the finish handler is attached and before it
      // is scheduled.
      this.m_settings.Job.SetInputOutput(input1, output);
      this.m_settings.Job.JobFinished += new JobFinishedEventHandler(this.OnJobFinished);
      BleachCorrectionJob job = this.m_settings.Job;
      Browser.JobManager.schedule((Job) job, JobSchedulingFlags.IgnoreMultipleJobsPerScope);
      return true;
    }

    /// <summary>
    /// Rolls the image stack back to m_revisionBefore and fires events so views drop or refresh
    /// what the command produced. Any exception is logged and reported as failure.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public override bool undo()
    {
      try
      {
        var executionContext = this.ExecutionContext;
        Document document = executionContext.getDocument();
        ImageStackPtr imageStack = document.TryGetImageStack();
        IImage5D scope = document.ImageContainer.GetImage(this.m_outputScopeId);
        switch (this.m_settings.Mode)
        {
          case BleachCorrectionOutputMode.NewScope:
            // The removal events bracket the stack rollback, because the scope vanishes with that
            // revision.
            document.fireScopeRemoving(scope);
            imageStack.Undo(this.m_revisionBefore);
            document.fireScopeRemoved(scope);
            break;
          case BleachCorrectionOutputMode.ExistingScope:
            document.fireScopeRemoving(scope);
            imageStack.Undo(this.m_revisionBefore);
            document.fireScopeRemoved(scope);
            // After rollback the earlier image set with the same id is back, so it is fetched
            // again and announced as added.
            scope = document.ImageContainer.GetImage(this.m_outputScopeId);
            document.fireScopeAdded(scope);
            break;
          case BleachCorrectionOutputMode.NewChannel:
            imageStack.Undo(this.m_revisionBefore);
            int[] outputChannels = this.m_outputChannels;
            // Announces removal of the same channel block that execute inserted, using the first
            // output index and the count.
            DocumentStructureChangedEventArgs eventArgs = new DocumentStructureChangedEventArgs(scope, DocumentStructureChangedType.ChannelsRemoved, outputChannels[0], outputChannels.Length);
            document.fireStructureChanged(eventArgs);
            break;
          case BleachCorrectionOutputMode.Inplace:
            imageStack.Undo(this.m_revisionBefore);
            document.fireGlobalRegionModified(scope);
            break;
        }
        return true;
      }
      catch (Exception ex)
      {
        Log4NetCompatibility.Error(LogManager.GetLogger(typeof (BleachCorrectionCommand)), "Exception in BleachCorrectionCommand.undo", ex);
        return false;
      }
    }

    /// <summary>
    /// Moves the image stack forward to m_revisionAfter and fires the events that mirror undo.
    /// Failures are logged and return false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public override bool redo()
    {
      try
      {
        var executionContext = this.ExecutionContext;
        Document document = executionContext.getDocument();
        ImageStackPtr imageStack = document.TryGetImageStack();
        IImage5D imageSet = (IImage5D) null;
        switch (this.m_settings.Mode)
        {
          case BleachCorrectionOutputMode.NewScope:
            imageStack.Redo(this.m_revisionAfter);
            imageSet = document.ImageContainer.GetImage(this.m_outputScopeId);
            document.fireScopeAdded(imageSet);
            break;
          case BleachCorrectionOutputMode.ExistingScope:
            // The image set being replaced is fetched before the redo so its removal can be
            // announced, and the new one is fetched after.
            imageSet = document.ImageContainer.GetImage(this.m_outputScopeId);
            document.fireScopeRemoving(imageSet);
            imageStack.Redo(this.m_revisionAfter);
            document.fireScopeRemoved(imageSet);
            imageSet = document.ImageContainer.GetImage(this.m_outputScopeId);
            document.fireScopeAdded(imageSet);
            break;
          case BleachCorrectionOutputMode.NewChannel:
            imageStack.Redo(this.m_revisionAfter);
            imageSet = document.ImageContainer.GetImage(this.m_outputScopeId);
            // Input and output scope are the same image set here; settings are copied pair-wise
            // from the recorded input channels onto the reinserted output channels.
            this.CopyChannelSettings(imageSet, (IEnumerable<int>) this.m_inputChannels, document, imageSet, (IEnumerable<int>) this.m_outputChannels, true);
            int[] outputChannels = this.m_outputChannels;
            DocumentStructureChangedEventArgs eventArgs = new DocumentStructureChangedEventArgs(imageSet, DocumentStructureChangedType.ChannelsInserted, outputChannels[0], outputChannels.Length);
            document.fireStructureChanged(eventArgs);
            break;
          case BleachCorrectionOutputMode.Inplace:
            imageStack.Redo(this.m_revisionAfter);
            imageSet = document.ImageContainer.GetImage(this.m_outputScopeId);
            document.fireGlobalRegionModified(imageSet);
            break;
        }
        return true;
      }
      catch (Exception ex)
      {
        Log4NetCompatibility.Error(LogManager.GetLogger(typeof (BleachCorrectionCommand)), "Exception in BleachCorrectionCommand.redo", ex);
        return false;
      }
    }

    public override string getDescription()
    {
      return "Bleach Correction";
    }

    /// <summary>
    /// Records source and target names, the target id, per corrected channel the threshold and any
    /// fitting parameters, the output mode and the start frame, then lets the job add its own
    /// entries.
    /// </summary>
    protected override imagecore.interop.AuditTrailEntry CreateAuditTrailEntry()
    {
      imagecore.interop.AuditTrailEntry auditTrailEntry = new imagecore.interop.AuditTrailEntry();
      BleachCorrectionInput input = this.m_settings.Job.Input;
      if (input != null)
      {
        auditTrailEntry.AddProperty("Source document name", (object) input.Document.getFileName());
        auditTrailEntry.AddProperty("Source image set name", (object) ScopeLabelProvider.GetLabelUndecorated(input.Scope));
      }
      BleachCorrectionOutput output = this.m_settings.Job.Output;
      if (output != null)
      {
        auditTrailEntry.AddProperty("Target image set name", (object) ScopeLabelProvider.GetLabelUndecorated(output.Scope));
        auditTrailEntry.AddProperty("Target image set id", (object) this.m_outputScopeId);
        foreach (OutputChannel correctChannel in output.CorrectChannels)
        {
          string name = string.Format("Channel {0}, Output Channel {1}", (object) correctChannel.Input.Channel, (object) correctChannel.Channel);
          string str;
          if (correctChannel.Input.Parameters == null)
            str = string.Format("Threshold: {0}", (object) correctChannel.Input.Threshold);
          else
            str = string.Format("Threshold: {0}, Fitting Parameter: {1}", (object) correctChannel.Input.Threshold, (object) string.Join(",", Array.ConvertAll<double, string>(correctChannel.Input.Parameters, (Converter<double, string>) (x => x.ToString()))));
          auditTrailEntry.AddProperty(name, (object) str);
        }
      }
      // Falls back to "Unknown" for a mode not listed below.
      string str1 = "Unknown";
      switch (this.m_settings.Mode)
      {
        case BleachCorrectionOutputMode.NewFile:
          str1 = "New File";
          break;
        case BleachCorrectionOutputMode.NewScope:
          str1 = "New Image Set";
          break;
        case BleachCorrectionOutputMode.ExistingScope:
          str1 = "Existing Image Set";
          break;
        case BleachCorrectionOutputMode.NewChannel:
          str1 = "New Channel";
          break;
        case BleachCorrectionOutputMode.Inplace:
          str1 = "Replace Original";
          break;
      }
      auditTrailEntry.AddProperty("Saved as", (object) str1);
      auditTrailEntry.AddProperty("Start Time Point", (object) string.Format("{0}", (object) input.StartFrame));
      this.m_settings.Job.fillAuditTrailEntry(auditTrailEntry);
      return auditTrailEntry;
    }

    private ScopeDescription GetTargetScopeDescription(IImage5D inputScope)
    {
      return BleachCorrectionCommand.GetTargetScopeDescription(this.m_settings, inputScope);
    }

    /// <summary>
    /// Describes the target image set: same XY bounds, frame and plane counts, pixel type and pixel
    /// size as the input. The channel count is the corrected channels plus, outside in-place mode,
    /// the kept ones. For example, two corrected and one kept channel give three channels.
    /// </summary>
    public static ScopeDescription GetTargetScopeDescription(
      BleachCorrectionSettings settings,
      IImage5D inputScope)
    {
      int num = 0;
      foreach (ChannelSettings channelSetting in settings.Input.ChannelSettings)
      {
        if (channelSetting.Action == ChannelAction.Correct)
          ++num;
        if (channelSetting.Action == ChannelAction.Keep && settings.Mode != BleachCorrectionOutputMode.Inplace)
          ++num;
      }
      return new ScopeDescription()
      {
        Bounds = inputScope.Bounds.Bounds2D,
        Channels = num,
        Frames = inputScope.Bounds.SizeT,
        Planes = inputScope.Bounds.SizeZ,
        Name = settings.NewTargetScopeName,
        PixelType = inputScope.PixelType,
        PixelSize = inputScope.PixelSize
      };
    }

    /// <summary>
    /// Completes the asynchronous operation first, then saves the output document only when the job
    /// completed and the output was marked for saving, which happens only in NewFile mode.
    /// </summary>
    private void OnJobFinished(Job job)
    {
      this.operationFinished();
      BleachCorrectionJob job1 = this.m_settings.Job;
      if (job.Result == JobResult.Completed && job1.Output.SaveDocument)
      {
        Document document = job1.Output.Document;
        Browser.CommandFactory.getSaveFileCommand(document).execute();
      }
    }

    /// <summary>
    /// Pairs input and output channel indices by position and stops when either sequence runs out.
    /// For example, inputs 0,2 and outputs 3,4 copy channel 0 to 3 and channel 2 to 4. Each target
    /// gets the source's channel settings and label, and the rename is skipped when it cannot
    /// execute.
    /// </summary>
    private void CopyChannelSettings(
      IImage5D inputScope,
      IEnumerable<int> inputChannels,
      Document outputDocument,
      IImage5D outputScope,
      IEnumerable<int> outputChannels,
      [MarshalAs(UnmanagedType.U1)] bool corrected)
    {
      IEnumerator<int> enumerator1 = inputChannels.GetEnumerator();
      IEnumerator<int> enumerator2 = outputChannels.GetEnumerator();
      if (enumerator1.MoveNext())
      {
        while (enumerator2.MoveNext())
        {
          int channel = enumerator1.Current;
          int num = enumerator2.Current;
          outputScope.SetChannelSettings(num, inputScope.GetChannelSettings(channel));
          string label = ChannelLabelProvider.GetLabel(inputScope, channel);
          if (corrected)
            label += " (Bleach Corrected)";
          RenameChannelCommand renameChannelCommand = new RenameChannelCommand(outputDocument, outputScope, num, label);
          if (renameChannelCommand.canExecute())
            ((CoreRevisionCommand) renameChannelCommand).execute();
          if (!enumerator1.MoveNext())
            break;
        }
      }
      // A single color-settings event after the loop covers all copied channels, and it fires even
      // when nothing was copied.
      outputDocument.fireColorSettingsChanged(outputScope, -1, ColorSettingsEventArgs.ChangedSettings.All, true);
    }

    /// <summary>
    /// Same copy and rename as the index-pair overload, but each OutputChannel carries its own
    /// input channel and target index.
    /// </summary>
    private void CopyChannelSettings(
      IImage5D inputScope,
      Document outputDocument,
      IImage5D outputScope,
      IEnumerable<OutputChannel> channels,
      [MarshalAs(UnmanagedType.U1)] bool corrected)
    {
      foreach (OutputChannel channel1 in channels)
      {
        int channel2 = channel1.Input.Channel;
        int channel3 = channel1.Channel;
        outputScope.SetChannelSettings(channel3, inputScope.GetChannelSettings(channel2));
        string label = ChannelLabelProvider.GetLabel(inputScope, channel2);
        if (corrected)
          label += " (Bleach Corrected)";
        RenameChannelCommand renameChannelCommand = new RenameChannelCommand(outputDocument, outputScope, channel3, label);
        if (renameChannelCommand.canExecute())
          ((CoreRevisionCommand) renameChannelCommand).execute();
      }
      outputDocument.fireColorSettingsChanged(outputScope, -1, ColorSettingsEventArgs.ChangedSettings.All, true);
    }
  }
}
