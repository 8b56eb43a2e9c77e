/*
 * A menu item that carries a training descriptor, shows that descriptor's training name as its
 * text and runs the given click handler.
 */
using calnera.analysis.classifier.classifier.design;

using System;

using System.Windows.Forms;

namespace calnera.analysis.ui.classifier.util
{
  public class TrainingOperatorItem : ToolStripMenuItem
  {
    public ITrainingBasicInfo Descriptor { get; private set; }

    public TrainingOperatorItem(ITrainingBasicInfo descr, EventHandler onClick)
    {
      Descriptor = descr;
      Text = descr.TrainingName;

      Click += onClick;
    }
  }
}
