/*
 * View model behind the tile sorter settings control. It keeps grid, selection, tile index,
 * dragging, transparency and scale state, the scale and transparency limits, and two zoom
 * commands. The grid, selection, tile index, dragging, transparency and scale setters store a
 * changed value, raise their typed event for code listeners, and then raise PropertyChanged for
 * bindings. Assigning an unchanged value raises nothing. Scale is clamped into
 * ScaleMinValue..ScaleMaxValue, so the limits should be set before Scale is assigned.
 */
using Document = calnera.browser.Document;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace calnera.browser
{
	using System.Windows.Input;

	using Vision.Wpf.Controls;

	public class TileSorterSettingsViewModel : INotifyPropertyChanged
	{
    // Local fields
    private bool m_isGridChecked;
    private bool m_isSelectionChecked;
    private bool m_isTileIndexChecked;
    private bool m_isDragging;

		private int m_transparency;
    private int m_transparencyMinValue;
    private int m_transparencyMaxValue;

    private double m_scaleMinValue;
    private double m_scaleMaxValue;
    private double m_scale;

    private Visibility m_show11;
		private Visibility m_showMax;


    /// <summary>
    /// The commands are created once and have private setters, so bindings to them stay valid for
    /// the object's lifetime.
    /// </summary>
    public TileSorterSettingsViewModel()
    {
			// Wire up commands
      ZoomTo100Command = new RelayCommand(OnZoomTo100Click);
      ZoomToFitCommand = new RelayCommand(OnZoomToFitClick);
		}

    // Properties
    // Show the grid
    public bool IsGridChecked
    {
      get => m_isGridChecked;
      set
      {
        // The equality guard stops a repeated assignment, such as a two-way binding writing the
        // same value back, from raising both events again.
        if (m_isGridChecked != value)
        {
	        this.m_isGridChecked = value;
	        // GridCheckedChanged listeners run before PropertyChanged listeners are notified.
	        GridCheckedChanged?.Invoke(this, value);
	        this.OnPropertyChanged(nameof(IsGridChecked));
        }
      }
    }

		public event EventHandler<bool> GridCheckedChanged;
		
    // Show the selection
    public bool IsSelectionChecked
    {
      get => m_isSelectionChecked;
      set
      {
        if (m_isSelectionChecked != value)
        {
	        this.m_isSelectionChecked = value;
	        SelectionCheckedChanged?.Invoke(this, value);
	        this.OnPropertyChanged(nameof(IsSelectionChecked));
        }
      }
    }

		public event EventHandler<bool> SelectionCheckedChanged;

    // Show the tile index
    public bool IsTileIndexChecked
    {
      get => m_isTileIndexChecked;
      set
      {
        if (m_isTileIndexChecked != value)
        {
	        this.m_isTileIndexChecked = value;
	        TileIndexCheckedChanged?.Invoke(this, value);
	        this.OnPropertyChanged(nameof(IsTileIndexChecked));
        }
      }
    }

    public event EventHandler<bool> TileIndexCheckedChanged;

    public bool IsDragging
    {
      get => m_isDragging;
      set
      {
        if (m_isDragging != value)
        {
	        this.m_isDragging = value;
	        IsDraggingCheckedChanged?.Invoke(this, value);
	        OnPropertyChanged(nameof(IsDragging));
        }
      }
    }

    public event  EventHandler<bool> IsDraggingCheckedChanged;

		// Properties
		public int Transparency
		{
		  get => m_transparency;
			set
			{
				// Transparency is not clamped to TransparencyMinValue or TransparencyMaxValue.
				// Those limits are only stored and announced.
				if (m_transparency != value)
				{
				  this.m_transparency = value;
				  TransparencyChanged?.Invoke(this, value);
					this.OnPropertyChanged(nameof(Transparency));
				}
			}
		}

		public event EventHandler<int> TransparencyChanged;

	public double Scale
	{
		get => m_scale;
		set
		{
			// While both limits are still at their default of 0, every value clamps to 0. With
			// limits 0.1 and 1.0, a request for 0.05 stores 0.1. Math.Clamp throws
			// ArgumentException if the minimum exceeds the maximum.
			var clamped = Math.Clamp(value, m_scaleMinValue, m_scaleMaxValue);
			// The check uses the clamped value, so asking for more than the maximum while Scale
			// already sits there raises no events.
			if (m_scale != clamped)
			{
				m_scale = clamped;
				// Handlers receive the clamped value that was stored, so with the limits above a
				// request for 3.0 reports 1.0, matching Scale.
				ScaleChanged?.Invoke(this, clamped);
				OnPropertyChanged(nameof(Scale));
			}
		}
	}

		public event EventHandler<double> ScaleChanged;

		/// <summary>
		/// ScaleToFit raises no notification. It is read only when ZoomToFitCommand runs, and it
		/// then passes through the Scale clamp.
		/// </summary>
		public double ScaleToFit { get; set; }

		/// <summary>
		/// Changing a limit does not re-clamp the current Scale. The new bound applies on the next
		/// Scale assignment.
		/// </summary>
		public double ScaleMinValue
		{
      get => m_scaleMinValue;
			set
			{
				if (m_scaleMinValue != value)
				{
					m_scaleMinValue = value;
					OnPropertyChanged(nameof(ScaleMinValue));
				}
			}
		}
		public double ScaleMaxValue
		{
			get => m_scaleMaxValue;
			set
			{
				if (m_scaleMaxValue != value)
				{
					m_scaleMaxValue = value;
					OnPropertyChanged(nameof(ScaleMaxValue));
				}
			}
		}

		public int TransparencyMinValue
		{
			get => m_transparencyMinValue;
			set
			{
				if (m_transparencyMinValue != value)
				{
					m_transparencyMinValue = value;
					OnPropertyChanged(nameof(TransparencyMinValue));
				}
			}
		}
		public int TransparencyMaxValue
		{
			get => m_transparencyMaxValue;
			set
			{
				if (m_transparencyMaxValue != value)
				{
					m_transparencyMaxValue = value;
					OnPropertyChanged(nameof(TransparencyMaxValue));
				}
			}
		}

		public Visibility Show11
		{   
			get => m_show11;
			set
			{
				if (m_show11 != value)
				{
					m_show11 = value;
					OnPropertyChanged(nameof(Show11));
				}
			}
		}
		public Visibility ShowMax
		{
			get => m_showMax;
			set
			{
				if (m_showMax != value)
				{
					m_showMax = value;
					OnPropertyChanged(nameof(ShowMax));
				}
			}
		}

		/// <summary>
		/// A true argument makes ShowMax visible and Show11 hidden, and false does the reverse.
		/// Hidden still reserves layout space, unlike Collapsed.
		/// </summary>
		public void RestrictMaxScale(bool restrict)
		{
			if (restrict)
			{
				ShowMax = Visibility.Visible;
				Show11 = Visibility.Hidden;
				
			}
			else 
			{
				ShowMax = Visibility.Hidden;
				Show11 = Visibility.Visible;
			}
		}

    
    // Zoom commands
		public ICommand ZoomTo100Command { get; private set; }
    public ICommand ZoomToFitCommand { get; private set; }

    // Button events
		private void OnZoomTo100Click(object obj)
		{
			// The target is the upper limit itself, so the clamp leaves it unchanged whenever
			// ScaleMinValue <= ScaleMaxValue.
			Scale = ScaleMaxValue;
		}
    
    private void OnZoomToFitClick(object obj)
    {
      Scale = ScaleToFit;
    }		

    //Notify attribute changes
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="propertyName">Name of property.</param>
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
	    // The target-typed new builds a PropertyChangedEventArgs for the given name.
	    this.PropertyChanged?.Invoke(this, new(propertyName));
    }

    /// <summary>
    /// Assigns new <c>value</c> to <c>backingField</c>.
    /// Determines if property has been changed, and raises event.
    /// Useful to implement property setters.
    /// </summary>
    /// <param name="backingField">Field that gets new value assigned.</param>
    /// <param name="value">New value to assign.</param>
    /// <param name="propertyName">Name of property.</param>
    protected bool SetProperty<T>(ref T backingField, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
	    bool valueChanged = false;

	    // EqualityComparer<T>.Default uses T's Equals, so the method returns true only when it
	    // assigned the value and raised PropertyChanged.
	    if (!EqualityComparer<T>.Default.Equals(backingField, value))
	    {
		    backingField = value;
		    this.OnPropertyChanged(propertyName);
		    valueChanged = true;
	    }

	    return valueChanged;
    }
  }
}
