/*
 * Modal dialog that collects the options for stitching tiles: target frame and plane range,
 * projection or not, plane and XY offset removal, save target and scope name, and deletion of the
 * source after stitching. Each public property reads or writes its dialog part directly, so
 * callers see the values the user last set. Choosing projection narrows the range editor's maximum
 * to the first plane, and choosing the other option restores the stored full maximum. Event
 * handlers keep the range error status, the auto-delete warning and the availability of
 * auto-delete in step with the user's choices. Finishing also remembers the target folder.
 */
#nullable disable warnings
#nullable enable annotations

using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace calnera.browser
{
  /// <summary>
  /// Класс модального диалога для сшивания тайлов
  /// </summary>
  internal class StitchTilesDialog : BrowserControls.Dialogs.StatusDialog
  {

    protected string m_workingFileName;

    private System.ComponentModel.Container? components;
    private FramePlaneRangeEditor m_targetRangeEditor;
    private BrowserControls.Dialogs.ControlDialogPart m_targetEditorPart;
    private ui.SaveDialogPart m_savePart;
    private BrowserControls.Dialogs.CheckBoxDialogPart m_planeOffsetPart;
    private BrowserControls.Dialogs.CheckBoxDialogPart m_xyOffsetPart;
#pragma warning disable CS0649
    private labelprovider.ScopeDescriptor[] m_existingScopes;

#pragma warning restore CS0649
    private BrowserControls.Dialogs.RadioGroupDialogPart m_projectionPart;
    private BrowserControls.Dialogs.CheckBoxDialogPart m_autoDeletePart;
    /// <summary>
    /// Full range the target editor may cover when not stitching a projection; the projection
    /// setter derives its single-plane maximum from this value.
    /// </summary>
    private FramePlaneRange m_maxRange;

    public FramePlaneRange TargetRange
    {
      get
      {
        FramePlaneRange framePlaneRange = this.m_targetRangeEditor.TargetRange;
        // GC.KeepAlive keeps the dialog from being collected before this point; the same call ends
        // the other members.
        GC.KeepAlive(this);
        return framePlaneRange;
      }
    }

    public bool StitchProjection
    {
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        // Index 1 of the projection radio group means projection, and any other index reads as
        // false.
        bool flag = this.m_projectionPart.SelectedIndex == 1;
        GC.KeepAlive(this);
        return flag;
      }
      [param: MarshalAs(UnmanagedType.U1)] set
      {
        if (value)
        {
          this.m_projectionPart.SelectedIndex = 1;
          // Keeps the full frame span and passes FirstPlane as both plane bounds. For example, a
          // maximum of frames 0 to 9 starting at plane 2 becomes frames 0 to 9 with 2 given for
          // both plane arguments.
          this.m_targetRangeEditor.MaxRange = new FramePlaneRange(this.m_maxRange.Frames.Start, this.m_maxRange.Frames.End, this.m_maxRange.FirstPlane, this.m_maxRange.FirstPlane);
        }
        else
        {
          this.m_projectionPart.SelectedIndex = 0;
          // Leaving projection restores the unrestricted maximum range.
          this.m_targetRangeEditor.MaxRange = this.m_maxRange;
        }
        GC.KeepAlive(this);
      }
    }

    /// <summary>
    /// Plane-offset removal flag; its only storage is the checkbox part.
    /// </summary>
    public bool RemoveOffset
    {
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        bool flag = this.m_planeOffsetPart.Checked;
        GC.KeepAlive(this);
        return flag;
      }
      [param: MarshalAs(UnmanagedType.U1)] set
      {
        this.m_planeOffsetPart.Checked = value;
        GC.KeepAlive(this);
      }
    }

    /// <summary>
    /// XY-offset removal flag; its only storage is its own checkbox part.
    /// </summary>
    public bool RemoveXyOffset
    {
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        bool flag = this.m_xyOffsetPart.Checked;
        GC.KeepAlive(this);
        return flag;
      }
      [param: MarshalAs(UnmanagedType.U1)] set
      {
        this.m_xyOffsetPart.Checked = value;
        GC.KeepAlive(this);
      }
    }

    public bool AutoDeleteSource
    {
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        bool flag = this.m_autoDeletePart.Checked;
        GC.KeepAlive(this);
        return flag;
      }
      [param: MarshalAs(UnmanagedType.U1)] set
      {
        this.m_autoDeletePart.Checked = value;
        GC.KeepAlive(this);
      }
    }

    public ui.SaveDialogOption SelectedOption
    {
      get
      {
        ui.SaveDialogOption selectedOption = this.m_savePart.SelectedOption;
        GC.KeepAlive(this);
        return selectedOption;
      }
    }

    /// <summary>
    /// Scope name and file path pass straight through to the save part, which holds the state.
    /// </summary>
    public string NewScopeName
    {
      get
      {
        string targetScopeName = this.m_savePart.TargetScopeName;
        GC.KeepAlive(this);
        return targetScopeName;
      }
      set
      {
        this.m_savePart.TargetScopeName = value;
        GC.KeepAlive(this);
      }
    }

    public string FileName
    {
      get
      {
        string targetPath = this.m_savePart.TargetPath;
        GC.KeepAlive(this);
        return targetPath;
      }
      set
      {
        this.m_savePart.TargetPath = value;
        GC.KeepAlive(this);
      }
    }

    private void DisposeComponents()
    {
      (this.components as IDisposable)?.Dispose();
      GC.KeepAlive(this);
    }

    protected override void OnFinishClicked(object? sender, EventArgs e)
    {
      // The base handling runs first, and the last used target folder is stored afterwards.
      base.OnFinishClicked(sender, e);
      this.m_savePart.RememberLastUsedTargetFolder();
      GC.KeepAlive(this);
    }

    protected void rangeModified(object? sender, EventArgs args)
    {
      // Any result other than Success shows the editor's error text on the target part, and
      // passing null clears an error that was shown earlier.
      if (this.m_targetRangeEditor.ErrorType != EditorErrorType.Success)
        this.m_targetEditorPart.UpdateStatus(BrowserControls.Status.Error(this.m_targetRangeEditor.ErrorString));
      else
        this.m_targetEditorPart.UpdateStatus((BrowserControls.Status) null);
      GC.KeepAlive(this);
    }

    protected void sourceOptionChanged(object? sender, EventArgs e)
    {
      // Routes the radio choice through the StitchProjection setter so that the range editor's
      // maximum follows the selection. The setter writes the same index back.
      this.StitchProjection = this.m_projectionPart.SelectedIndex == 1;
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Sets only form-level layout: font-based scaling from a 6 by 13 base, auto sizing, and a 650
    /// by 473 starting client area.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.AutoScaleDimensions = new SizeF(6f, 13f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.AutoSize = true;
      this.ClientSize = new Size(650, 473);
      this.Name = nameof (StitchTilesDialog);
      this.Text = nameof (StitchTilesDialog);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private void OnTargetFileChanged(object? sender, EventArgs e)
    {
      // Auto-delete is offered only for MoveSis. For any other option it is unchecked before being
      // disabled, so AutoDeleteSource then returns false.
      if (this.m_savePart.SelectedOption != ui.SaveDialogOption.MoveSis)
      {
        this.m_autoDeletePart.Checked = false;
        this.m_autoDeletePart.Enabled = false;
      }
      else
        this.m_autoDeletePart.Enabled = true;
      GC.KeepAlive(this);
    }

    private void OnValidatingAutoDeletePart(object? sender, CancelEventArgs e)
    {
      // Shows a warning while auto-delete is checked and clears it otherwise. The handler never
      // cancels validation.
      if (this.m_autoDeletePart.Checked)
        this.m_autoDeletePart.UpdateStatus(BrowserControls.Status.Warning("Please be aware: the source SIS file (including all image sets) will be deleted after stitching successfully!"));
      else
        this.m_autoDeletePart.UpdateStatus((BrowserControls.Status) null);
      GC.KeepAlive(this);
    }

    protected override void Dispose(
      [MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      // Components are released only on explicit disposal. The finally block ensures the base
      // disposal runs even if releasing them throws.
      if (disposing)
      {
        try
        {
          this.DisposeComponents();
        }
        finally
        {
          base.Dispose(true);
        }
      }
      else
        base.Dispose(false);
    }
  }
}
