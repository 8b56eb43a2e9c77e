/*
 * A toolstrip button that carries its own checkbox state and shows it as a checked or unchecked
 * image. Each click flips the state before the normal Click handlers run, and only a real change
 * raises CheckboxCheckedChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace calnera.objectstoreui.dialog
{
  internal class ToolstripCheckboxButton : ToolStripButton
  {
    static Image Image_Unchecked = Resources.CheckboxUncheck_16x;
    static Image Image_Checked = Resources.CheckBox_16x;

    private bool m_checkboxChecked;

    public ToolstripCheckboxButton() : base()
    {
      UpdateImage();
    }

    public ToolstripCheckboxButton(string text, string tooltip, EventHandler onClick)
      : base(text, null, onClick)
    {
      ToolTipText = tooltip;
      UpdateImage();
    }

    /// <summary>
    /// Hidden from the designer and from its serialization, because UpdateImage sets Image from
    /// CheckboxChecked.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public override Image Image
    {
      get { return base.Image; }
      set { base.Image = value; }
    }

    public bool CheckboxChecked
    {
      get { return m_checkboxChecked; }
      set
      {
        if (m_checkboxChecked != value)
        {
          m_checkboxChecked = value;
          UpdateImage();

          OnCheckboxCheckedChanged(EventArgs.Empty);
        }
      }
    }

    public event EventHandler CheckboxCheckedChanged;


    protected override void OnClick(EventArgs e)
    {
      // Toggled before base.OnClick, so Click handlers already see the new value.
      CheckboxChecked = !CheckboxChecked;
      base.OnClick(e);
    }

    protected virtual void OnCheckboxCheckedChanged(EventArgs e)
    {
      // Copied to a local so that a handler removed between the null check and the call is not
      // invoked as null.
      var handler = CheckboxCheckedChanged;
      if (handler != null)
      {
        handler(this, e);
      }
    }


    private void UpdateImage()
    {
      this.Image = CheckboxChecked ? Image_Checked : Image_Unchecked;
    }
  }

}
