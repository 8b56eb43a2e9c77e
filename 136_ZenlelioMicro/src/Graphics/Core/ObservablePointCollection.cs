using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>The points of a polygon, polyline or point set; raises a change for each edit.</summary>
    public class ObservablePointCollection : ObservableCollection<Point>
    {
        public ObservablePointCollection()
        {
        }

        public ObservablePointCollection(IEnumerable<Point> points)
            : base(points)
        {
        }
    }
}
