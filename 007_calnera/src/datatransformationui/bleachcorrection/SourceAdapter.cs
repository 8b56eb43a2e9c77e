/*
 * Binds the source settings panel's start-frame spinner and method combo box to a
 * BleachCorrectionModel in both directions. UI changes are written into the model, and the model's
 * PropertyChanged notifications for "StartFrame" and "Method" are written back into the controls.
 * InitSourceAdapter must run before the model raises those notifications, since the handler uses
 * the controls it assigns.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using BrowserControls;

namespace calnera.datatransformationui.bleachcorrection
{
  using data.transformation.bleachcorrection;

  internal class SourceAdapter
  {
    BleachCorrectionModel m_model;

    NumericUpDown m_startframe;

    SafeComboBox m_methods;

    public SourceAdapter(BleachCorrectionModel model)
    {
      m_model = model;
      m_model.PropertyChanged += OnModelPropertyChanged;
    }

    public void InitSourceAdapter(SourceSettings panel)
    {
      m_startframe = panel.StartFrame;
      // The spinner is 1-based while the model is 0-based: with SizeT = 10 the spinner covers
      // 1..10 and the model 0..9.
      m_startframe.Minimum = 1;
      m_startframe.Maximum = m_model.Image.Bounds.SizeT;
      m_startframe.Value = m_model.StartFrame + 1;
      m_startframe.ValueChanged += Startframe_ValueChanged;

      m_methods = panel.Methods;
      m_methods.DropDownStyle = ComboBoxStyle.DropDownList;
      m_methods.SelectedIndexChanged += ComboBox_SelectedIndexChanged;
      // The method cast uses the item index, so item order must match BleachCorrectionMethod's
      // numeric values: index 0 is Simple Ratio, index 1 Exponential Fitting.
      m_methods.Items.AddRange(new string[] { "Simple Ratio",
                                              "Exponential Fitting" });
      m_model.PropertyChanged += OnModelPropertyChanged;
    }

    void Startframe_ValueChanged(object sender, EventArgs e)
    {
      // Example: spinner value 3 stores StartFrame 2.
      m_model.StartFrame = decimal.ToInt32(m_startframe.Value) - 1;
    }

    void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      var method = (BleachCorrectionMethod)m_methods.SelectedIndex;
      m_model.Method = method;
    }

    void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "StartFrame":
          {
            // Writes back the same 1-based mapping used when reading the spinner.
            m_startframe.Value = m_model.StartFrame + 1;
          }
          break;

        case "Method":
          {
            m_methods.SelectedIndex = (int)m_model.Method;
          }
          break;

        default:
          break;
      }
    }
  }
}
