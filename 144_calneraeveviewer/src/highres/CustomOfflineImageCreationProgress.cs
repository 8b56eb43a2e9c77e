/*
 * Adapts an offline render's progress reports to an IProgressMonitor and raises PropertyChanged
 * for each reported value. Progress is forwarded as work done, and the task text goes to the
 * monitor's main task or its subtask depending on updateMainTask. Cancellation is read from the
 * monitor, which must also implement ICancelMonitor for the cast to succeed.
 */
using calnera.eve;
using calnera.ImageAbstraction;
using System;
using System.Runtime.CompilerServices;

namespace calnera.eveviewer.highres;
internal class CustomOfflineImageCreationProgress : 
  IOfflineRenderProgress,
  ICancelationSource,
  System.ComponentModel.INotifyPropertyChanged
{
  private IProgressMonitor monitor;
  private readonly bool updateMainTask;
  private float progress;
  private float subProgress;
  private string task;
  private SceneBuffer liveProgressRendering = SceneBuffer.Empty;

  public CustomOfflineImageCreationProgress(IProgressMonitor monitor, bool updateMainTask = false)
  {
    this.monitor = monitor;
    this.updateMainTask = updateMainTask;
  }

  public bool IsCancellationRequested => ((ICancelMonitor) this.monitor).IsCanceled;

  public float Progress
  {
    get => this.progress;
    set
    {
      this.progress = value;
      this.monitor.SetWorkDone((double) this.progress);
      this.Notify(nameof (Progress));
    }
  }

  public float SubProgress
  {
    get => this.subProgress;
    set
    {
      this.subProgress = value;
      // SubProgress itself is not forwarded; setting it only refreshes the task text, for example
      // to show the cancelled state.
      this.UpdateTask();
      this.Notify(nameof (SubProgress));
    }
  }

  private void UpdateTask()
  {
    // Once cancelled, the text stays at the cancelled message whatever task is set; a null task
    // shows as empty.
    string text = ((ICancelMonitor) this.monitor).IsCanceled ? "Cancelled..." : this.task ?? "";
    if (this.updateMainTask)
      this.monitor.Task = text;
    else
      this.monitor.SubTask = text;
  }

  public string SubTask
  {
    get => this.task;
    set
    {
      this.task = value;
      this.UpdateTask();
      this.Notify(nameof (SubTask));
    }
  }

  public SceneBuffer LiveProgressRendering
  {
    get => this.liveProgressRendering;
    set
    {
      this.liveProgressRendering = value;
      this.Notify(nameof (LiveProgressRendering));
    }
  }

  public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

  private void Notify([CallerMemberName] string propertyName = "")
  {
    this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
  }
}
