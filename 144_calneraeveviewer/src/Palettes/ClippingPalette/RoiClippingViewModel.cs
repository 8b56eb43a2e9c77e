/*
 * Holds bindable state for the ROI clipping dialog: the bounds, the selected inclusive range per
 * axis, the interactive flag, and the Apply and Reset commands. The data setters raise
 * PropertyChanged only when the value actually changes, and the controller relies on this to
 * refresh the preview only on real edits.
 */
using Vision.Wpf.Controls;

namespace calnera.eveviewer.Palettes.ClippingPalette {
	/// <summary>
	/// View model for <see cref="RoiClippingDialog"/>.
	/// </summary>
	internal class RoiClippingViewModel : PropertyChangedModel {
		internal RoiClippingViewModel() {
		}

		#region Boolean properties

		/// <summary>
		/// A plain property with no notification. The controller treats null as false and reads it
		/// only when the dialog closes.
		/// </summary>
		public bool? ApplyOnClose { get; set; }

		#endregion

		#region Command properties

		private IRelayCommand apply;

		public IRelayCommand Apply {
			get => this.apply;

			// The command setters notify unconditionally, unlike the data setters below.
			set {
				this.apply = value;
				this.OnPropertyChanged(nameof(Apply));
			}
		}
		
		private IRelayCommand reset;

		public IRelayCommand Reset {
			get => this.reset;

			set {
				this.reset = value;
				this.OnPropertyChanged(nameof(Reset));
			}
		}

		#endregion
		#region Data properties

		/// <summary>
		/// Set by slider drags; the controller starts or ends an interactive operation on each
		/// change.
		/// </summary>
		private bool interactiveMode;

		public bool InteractiveMode { 
			get => this.interactiveMode;

			set {
				if (this.interactiveMode != value) {
					this.interactiveMode = value;
					this.OnPropertyChanged(nameof(InteractiveMode));
				}
			}
		}

		/// <summary>
		/// The Min/Max values hold the allowed range per axis as the controller fills it: X and Y
		/// 0-based, Z shifted to 1-based.
		/// </summary>
		private int minX;

		public int MinX {
			get => this.minX;

			set {
				if (this.minX != value) {
					this.minX = value;
					this.OnPropertyChanged(nameof(MinX));
				}
			}
		}

		private int minY;

		public int MinY {
			get => this.minY;

			set {
				if (this.minY != value) {
					this.minY = value;
					this.OnPropertyChanged(nameof(MinY));
				}
			}
		}

		private int minZ;

		public int MinZ {
			get => this.minZ;

			set {
				if (this.minZ != value) {
					this.minZ = value;
					this.OnPropertyChanged(nameof(MinZ));
				}
			}
		}

		private int maxX;

		public int MaxX {
			get => this.maxX;

			set {
				if (this.maxX != value) {
					this.maxX = value;
					this.OnPropertyChanged(nameof(MaxX));
				}
			}
		}

		private int maxY;

		public int MaxY {
			get => this.maxY;

			set {
				if (this.maxY != value) {
					this.maxY = value;
					this.OnPropertyChanged(nameof(MaxY));
				}
			}
		}

		private int maxZ;

		public int MaxZ {
			get => this.maxZ;

			set {
				if (this.maxZ != value) {
					this.maxZ = value;
					this.OnPropertyChanged(nameof(MaxZ));
				}
			}
		}

		/// <summary>
		/// X1 through Z2 are inclusive range ends in the same coordinates as the bounds. The
		/// controller turns them into start and size on Apply.
		/// </summary>
		private int x1;
		public int X1 {
			get => this.x1;

			set {
				if (this.x1 != value) {
					this.x1 = value;
					this.OnPropertyChanged(nameof(X1));
				}
			}
		}

		private int y1;
		public int Y1 { 
			get => this.y1;

			set {
				if (this.y1 != value) {
					this.y1 = value;
					this.OnPropertyChanged(nameof(Y1));
				}
			}
		}

		private int z1;
		public int Z1 { 
			get => this.z1;

			set {
				if (this.z1 != value) {
					this.z1 = value;
					this.OnPropertyChanged(nameof(Z1));
				}
			}
		}

		private int x2;
		public int X2 {
			get => this.x2;

			set {
				if (this.x2 != value) {
					this.x2 = value;
					this.OnPropertyChanged(nameof(X2));
				}
			}
		}

		private int y2;
		public int Y2 { 
			get => this.y2;

			set {
				if (this.y2 != value) {
					this.y2 = value;
					this.OnPropertyChanged(nameof(Y2));
				} 
			} 
		}

		private int z2;
		public int Z2 {
			get => this.z2;

			set {
				if (this.z2 != value) {
					this.z2 = value;
					this.OnPropertyChanged(nameof(Z2));
				}
			}
		}

		#endregion
	}
}
