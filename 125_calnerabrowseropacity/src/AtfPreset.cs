/*
 * Named opacity preset: an Id, PointF sample points, and flags that allow edit or delete.
 */
using System;
using System.Drawing;

namespace calnera.browser.opacity
{
    public class AtfPreset
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool AllowEdit { get; set; }
        public bool AllowDelete { get; set; }
        public PointF[] SamplePoints { get; set; }
    }
}
