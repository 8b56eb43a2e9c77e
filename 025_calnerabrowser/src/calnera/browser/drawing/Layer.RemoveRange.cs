using System.Collections.Generic;
using System.Linq;

namespace calnera.browser.drawing
{
    public partial class Layer
    {
        /// <summary>Removes each of the figures (as remove does); the caller's collection may be cleared afterwards.</summary>
        public void removeRange(IEnumerable<Figure> figures)
        {
            if (figures == null)
                return;
            foreach (Figure figure in figures.ToList())
                remove(figure);
        }
    }
}
