/*
 * Stores an evenly spaced position sequence as a start and an increment, where value i is Start +
 * i * Increment. They default to 0 and 1, both in code and when loading an element that lacks
 * them.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    public class PositionInterval : IXPersistable
    {
        private double start;
        private double increment = 1;

        public double Start
        {
            get => start;
            set => start = value;
        }
        public double Increment
        {
            get => increment;
            set => increment = value;
        }

        /// <summary>
        /// Copies both fields into a new instance.
        /// </summary>
        public PositionInterval Clone()
        {
            var i = new PositionInterval();
            i.start = start;
            i.increment = increment;
            return i;
        }

        public void LoadFromXml(IXStorage st)
        {
            Start = st.GetElementValue("Start", 0.0);
            Increment = st.GetElementValue("Increment", 1.0);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("Start", start);
            st.SetElementValue("Increment", increment);
        }
    }
}
