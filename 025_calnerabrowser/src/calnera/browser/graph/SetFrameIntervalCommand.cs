using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser.commands;
using calnera.ImageAbstraction;

namespace calnera.browser.graph
{
    /// <summary>
    /// Gives consecutive frames the same interval: the first keeps its time, each next one follows
    /// the one before by the interval; frames after them keep their distance to the last one.
    /// </summary>
    public class SetFrameIntervalCommand : AbstractFrameTimeCommand
    {
        private readonly int[] m_frames;
        private readonly TimeSpan m_interval;

        public SetFrameIntervalCommand(Document document, IImage5D image, IEnumerable<int> frames, TimeSpan interval)
            : base(document, image)
        {
            m_frames = frames.Distinct().OrderBy(f => f).ToArray();
            m_interval = interval;
        }

        protected override bool CanExecute(IImage5D image)
        {
            return base.CanExecute(image) && m_interval >= TimeSpan.Zero && m_frames.Length > 1
                && AreFramesConsecutive(m_frames) && m_frames[0] >= 0 && m_frames[m_frames.Length - 1] < image.Bounds.SizeT;
        }

        protected override bool SetTimes(ScopeBasePtr scope, int frameCount)
        {
            DateTime[] times = Enumerable.Range(0, frameCount).Select(scope.GetFrameTime).ToArray();
            int first = m_frames[0];
            int last = m_frames[m_frames.Length - 1];
            DateTime newLast = times[first] + TimeSpan.FromTicks(m_interval.Ticks * (last - first));
            TimeSpan shift = newLast - times[last];
            bool changed = false;
            for (int frame = first + 1; frame < frameCount; frame++)
            {
                DateTime time = frame <= last ? times[first] + TimeSpan.FromTicks(m_interval.Ticks * (frame - first)) : times[frame] + shift;
                changed |= time != times[frame];
                times[frame] = time;
            }
            if (!changed)
                return false;
            for (int frame = 0; frame < frameCount; frame++)
                scope.SetFrameTime(frame, times[frame]);
            return true;
        }

        public override string getDescription()
        {
            return "Change time interval";
        }
    }
}
