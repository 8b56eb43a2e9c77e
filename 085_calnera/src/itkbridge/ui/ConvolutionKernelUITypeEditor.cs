/*
 * Property-grid editor for ConvolutionKernel values. It asks for a modal Edit button when an
 * object is being edited, then opens ConvolutionKernelEditor on the current kernel. It returns the
 * dialog's kernel only when the user confirms.
 */
using System;
using System.Drawing.Design;

using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace calnera.itkbridge.ui
{
  public class ConvolutionKernelUITypeEditor : UITypeEditor
  {
    public ConvolutionKernelUITypeEditor()
    {
    }

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      // determine if the "Edit..." button is to be added in the property grid.
      // returning UITypeEditorEditStyle.Modal means to add it.
      if (context != null && context.Instance != null)
      {
        return UITypeEditorEditStyle.Modal;
      }
      return base.GetEditStyle(context);
    }

    // Displays our custom form
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      // Without the editor service, no dialog opens and the value is returned unchanged.
      IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

      if (editorService != null)
      {
        ConvolutionKernelEditor dlg = new ConvolutionKernelEditor();
        // A value that is not a ConvolutionKernel reaches the dialog as null.
        dlg.Kernel = value as calnera.itkbridge.core.ConvolutionKernel;
        if (editorService.ShowDialog(dlg) == DialogResult.OK)
        {
          value = dlg.Kernel;
        }
      }

      return value;
    }
  }
}
