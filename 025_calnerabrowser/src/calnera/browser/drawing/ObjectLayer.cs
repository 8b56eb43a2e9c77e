using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser.drawing
{
    /// <summary>The layer of the stored objects' figures, searched by the tools that pick objects.</summary>
    public class ObjectLayer : Layer
    {
        /// <summary>The object figures that match, bottom first.</summary>
        public List<ObjectFigure> FindAll(Predicate<ObjectFigure> match)
        {
            return getFigures().OfType<ObjectFigure>().Where(f => match(f)).ToList();
        }

        /// <summary>The topmost object figure that matches, or null.</summary>
        public ObjectFigure FindFirst(Predicate<ObjectFigure> match)
        {
            return getFigures().OfType<ObjectFigure>().LastOrDefault(f => match(f));
        }
    }
}
