/*
 * Abstract base for intensity models that carries what HistogramRenderer reads: an optional
 * visible range, the histogram, a color gradient and a SelectionRange. It also holds hooks for CTF
 * range commands. SetRange is the only way to replace the histogram, and it updates the visible
 * range along with it.
 */
using calnera.browser.commands;
namespace calnera.analysis.ui.wpf;

using System;


using calnera.ImageAbstraction;
using calnera.browser.util;



[Serializable]
public abstract class IntensityPropertyModelBase : DoublePropertyModelBase
{

  #region Fields
  /// <summary>
  /// Both start null, since default! only silences the nullability warning, and stay null until
  /// assigned.
  /// </summary>
  private INamedCommand[] m_ctfRangeCommands = default!;
  private Action<IntensityPropertyModelBase, double, double> m_updateCTFRange = default!;
  private double? m_visibleMinimum;
  private double? m_visibleMaximum;
  private ulong[] m_histogram = Array.Empty< ulong>();
  private ColorGradient m_Gradient = new();
  private bool m_FixedRange = false;
  private SelectionRange m_selectionRange;
  #endregion

  #region Properties
  public INamedCommand[] CTFRangeCommands
  {
    get => this.m_ctfRangeCommands;
    set => this.SetProperty(ref this.m_ctfRangeCommands, value);
  }

  public Action<IntensityPropertyModelBase, double, double> UpdateCTFRange
  {
    get => this.m_updateCTFRange;
    set => this.SetProperty(ref this.m_updateCTFRange, value);
  }


  public double? VisibleMinimum
  {
    get => this.m_visibleMinimum;
    set
    {
      if (value != this.m_visibleMinimum)
      {
        this.m_visibleMinimum = value;
        this.OnPropertyChanged(nameof(this.VisibleMinimum));
        this.OnPropertyChanged(nameof(this.HasFullVisibleRange));
      }
    }
  }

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
  /// HistogramRenderer maps selected values onto bins only when both ends are set; otherwise every
  /// bin is drawn as selected.
  /// </summary>
  public bool HasFullVisibleRange => this.VisibleMinimum != null && this.VisibleMaximum != null;

  public ulong[] Histogram
  {
    get => this.m_histogram;
    private set
    {
      // Reference comparison: handing in the same array after changing its contents raises no
      // notification.
      if (value != this.m_histogram)
      {
        this.m_histogram = value;
        this.OnPropertyChanged(nameof(this.Histogram));
      }
    }
  }

  public bool FixedRange
  {
    get => this.m_FixedRange;
    set => SetProperty(ref this.m_FixedRange, value);
  }

  public ColorGradient Gradient
  {
    get => this.m_Gradient;
    set
    {
      // Also compared by reference, so edits to the current gradient's control points raise
      // nothing.
      if(ReferenceEquals(value, m_Gradient)) { return; }
      m_Gradient=value;
      base.OnPropertyChanged(nameof(Gradient));
    }
  }

  public SelectionRange SelectionRange
  {
    get => m_selectionRange;
    set
    {
      if (value == this.SelectionRange) { return; }
      m_selectionRange = value;
      base.OnPropertyChanged(nameof(SelectionRange));
    }
  }
  #endregion

 /// <summary>
 /// Raises the VisibleMinimum, VisibleMaximum and Histogram notifications in that order, so
 /// handlers of the first still see the old maximum and histogram. A null histogram becomes an
 /// empty array, keeping Histogram non-null.
 /// </summary>
 public void SetRange(double min, double max, ulong[]? histogram = null)
  {
    this.VisibleMinimum = min;
    this.VisibleMaximum = max;
    this.Histogram = histogram ?? Array.Empty<ulong>();
  }
}
