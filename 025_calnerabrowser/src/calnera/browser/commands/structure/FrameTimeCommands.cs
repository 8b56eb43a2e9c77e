using System;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;

namespace calnera.browser.commands
{
    /// <summary>Changes the times of frames of a scope; undo and redo tell the document the times changed.</summary>
    public abstract class AbstractFrameTimeCommand : ScopeStructureCommands
    {
        protected AbstractFrameTimeCommand(Document document, IImage5D image)
            : base(document, image)
        {
        }

        /// <summary>True when the sorted frames follow each other without a gap (0, 1 or no frames too).</summary>
        public static bool AreFramesConsecutive(IList<int> frames)
        {
            for (int i = 1; i < frames.Count; i++)
            {
                if (frames[i] != frames[i - 1] + 1)
                    return false;
            }
            return true;
        }

        /// <summary>Sets the new times in the scope; false when no time changed.</summary>
        protected abstract bool SetTimes(ScopeBasePtr scope, int frameCount);

        protected override bool CanExecute(IImage5D image)
        {
            return image.Bounds.SizeT > 0;
        }

        protected override bool DoExecute()
        {
            ScopeBasePtr scope = GetScope();
            if (!SetTimes(scope, GetImage5D().Bounds.SizeT))
                return false;
            Document.fireFrameTimeChanged(GetImage5D());
            return true;
        }

        protected override bool DoRedo()
        {
            Document.fireFrameTimeChanged(GetImage5D());
            return true;
        }

        protected override bool DoUndo()
        {
            Document.fireFrameTimeChanged(GetImage5D());
            return true;
        }
    }

    /// <summary>Shifts the times of some frames by the same delta.</summary>
    public class ShiftFramesCommand : AbstractFrameTimeCommand
    {
        private readonly int[] m_frames;
        private readonly TimeSpan m_delta;

        public ShiftFramesCommand(Document document, IImage5D image, IEnumerable<int> frames, TimeSpan delta)
            : base(document, image)
        {
            m_frames = frames.Distinct().ToArray();
            m_delta = delta;
        }

        protected override bool CanExecute(IImage5D image)
        {
            return base.CanExecute(image) && m_frames.Length > 0 && m_frames.All(f => f >= 0 && f < image.Bounds.SizeT);
        }

        protected override bool SetTimes(ScopeBasePtr scope, int frameCount)
        {
            if (m_delta == TimeSpan.Zero)
                return false;
            // All times are read first, so an equidistant series keeps its other frames' times.
            DateTime[] times = Enumerable.Range(0, frameCount).Select(scope.GetFrameTime).ToArray();
            foreach (int frame in m_frames)
                times[frame] += m_delta;
            for (int frame = 0; frame < frameCount; frame++)
                scope.SetFrameTime(frame, times[frame]);
            return true;
        }

        public override string getDescription()
        {
            return m_frames.Length == 1 ? "Change time point" : $"Change {m_frames.Length} time points";
        }
    }

    /// <summary>Shifts the whole time series (the start time) by a delta.</summary>
    public class ShiftAllFramesCommand : ShiftFramesCommand
    {
        public ShiftAllFramesCommand(Document document, IImage5D image, TimeSpan delta)
            : base(document, image, Enumerable.Range(0, image.Bounds.SizeT), delta)
        {
        }

        public override string getDescription()
        {
            return "Shift all time points";
        }
    }
}
