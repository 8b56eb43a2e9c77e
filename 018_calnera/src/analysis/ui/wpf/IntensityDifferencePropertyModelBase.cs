/*
 * Abstract base for intensity difference models: a double model whose Minimum and VisibleMinimum
 * are fixed at 0. It adds an optional VisibleMaximum, a color gradient, a fixed-range flag and
 * hooks for CTF range commands.
 */
using calnera.browser.commands;
namespace calnera.analysis.ui.wpf;


using System;


using calnera.ImageAbstraction;
using calnera.browser.util;

[Serializable]
public abstract class IntensityDifferencePropertyModelBase : DoublePropertyModelBase
{
  #region Fields
  /// <summary>
  /// Both start null, since default! only silences the nullability warning, and stay null until
  /// assigned.
  /// </summary>
  private INamedCommand[] m_ctfRangeCommands = default!;
  private Action<IntensityDifferencePropertyModelBase, double, double> m_updateCTFRange = default!;
  private double? m_visibleMaximum;

  private ColorGradient m_gradient = new ColorGradient();
  private bool m_FixedRange = false;
  #endregion

  #region Properties
  public INamedCommand[] CTFRangeCommands
  {
    get => this.m_ctfRangeCommands;
    set => this.SetProperty(ref this.m_ctfRangeCommands, value);
  }

  public Action<IntensityDifferencePropertyModelBase, double, double> UpdateCTFRange
  {
    get => this.m_updateCTFRange;
    set => this.SetProperty(ref this.m_updateCTFRange, value);
  }


  /// <summary>
  /// Assignments through this property, including from bindings, are dropped; only the
  /// constructor's base.Minimum call sets the value.
  /// </summary>
  public override double? Minimum
  {
    get => base.Minimum;
    set { } // override empty setter, since minimum is always 0
  }

  public double VisibleMinimum { get => 0.0; }

  public double? VisibleMaximum
  {
    get => this.m_visibleMaximum;
    set
    {
      if (value != this.m_visibleMaximum)
      {
        this.m_visibleMaximum = value;
        this.OnPropertyChanged(nameof(this.VisibleMaximum));
        this.OnPropertyChanged(nameof(this.HasFullVisibleRange));
      }
    }
  }


  /// <summary>
  /// VisibleMinimum is constant, so the full visible range depends only on VisibleMaximum being
  /// set.
  /// </summary>
  public bool HasFullVisibleRange => this.VisibleMaximum != null;

  public bool FixedRange
  {
    get => this.m_FixedRange;
    set => SetProperty(ref this.m_FixedRange, value);
  }

  public ColorGradient Gradient
  {
    get => this.m_gradient;
    set => SetProperty(ref this.m_gradient, value);
  }
  #endregion

  protected IntensityDifferencePropertyModelBase()
  {
    base.Minimum = 0.0;
  }
}
