/*
 * Holds what figure sources share: a style rule context and a five-dimensional image. Changed is
 * raised when these are replaced or when the enabled flag actually changes. PointD is a plain pair
 * of double coordinates.
 */
using System;
using calnera.ImageAbstraction;
using calnera.visionui;
using calnera.objectstore.styles;

namespace calnera.objectstore.figures
{
    public struct PointD
    {
        public double X;
        public double Y;

        public PointD(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }
    }

    public class ObjectSource
    {
        protected bool m_enabled = true;

        public RuleContext RuleContext { get; private set; }
        public IImage5D Image { get; private set; }

        public bool IsEnabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Both values are replaced together, and Changed fires even when the same instances are
        /// passed again.
        /// </summary>
        public void SetSource(RuleContext objectStylesRuleContext, IImage5D image)
        {
            RuleContext = objectStylesRuleContext;
            Image = image;
            OnChanged(EventArgs.Empty);
        }

        public event EventHandler Changed;

        protected void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }
    }
}
