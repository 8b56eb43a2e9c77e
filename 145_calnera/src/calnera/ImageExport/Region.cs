using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace calnera.ImageExport
{
    /// <summary>
    /// Describes a spatial and temporal region of interest (ROI).
    /// </summary>
    public record Region : INotifyPropertyChanged
    {
        /// <summary>
        /// Bounds are inclusive on both ends in every dimension.
        /// </summary>
        int x1;
        int x2;
        int y1;
        int y2;
        int z1;
        int z2;
        int t1;
        int t2;

        /// <summary>
        /// X1 position of upper left corner of region.
        /// </summary>
        public int X1
        {
            get => x1;
            set => SetProperty(ref x1, value);
        }

        /// <summary>
        /// X2 position located on last pixel of x-line of lower right corner of region.
        /// </summary>
        public int X2
        {
            get => x2;
            set => SetProperty(ref x2, value);
        }

        /// <summary>
        /// Y1 position of upper left corner of region.
        /// </summary>
        public int Y1
        {
            get => y1;
            set => SetProperty(ref y1, value);
        }

        /// <summary>
        /// Y2 position located on last pixel of y-line of lower left corner of region.
        /// </summary>
        public int Y2
        {
            get => y2;
            set => SetProperty(ref y2, value);
        }

        public int Z1
        {
            get => z1;
            set => SetProperty(ref z1, value);
        }

        public int Z2
        {
            get => z2;
            set => SetProperty(ref z2, value);
        }

        public int T1
        {
            get => t1;
            set => SetProperty(ref t1, value);
        }

        public int T2
        {
            get => t2;
            set => SetProperty(ref t2, value);
        }

        /// <summary>
        /// Inclusive bounds, so X1=0 and X2=9 give SizeX 10; equal bounds give size 1, and X2 below
        /// X1 gives zero or a negative size.
        /// </summary>
        public int SizeX => X2 - X1 + 1;

        public int SizeY => Y2 - Y1 + 1;

        public int SizeZ => Z2 - Z1 + 1;

        public int SizeT => T2 - T1 + 1;

        /// <summary>
        /// PropertyChanged event.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged only when the value really changes, so setting the same value
        /// again stays silent.
        /// </summary>
        bool SetProperty(ref int field, int value, [CallerMemberName] string propertyName = "")
        {
            bool changed = false;
            if (field != value)
            {
                field = value;
                // The field is updated before the event, so handlers read the new value.
                OnPropertyChanged(propertyName);
                changed = true;
            }
            return changed;
        }
    }
}
