using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>The list of running jobs the application shows with their progress.</summary>
    public interface IJobManager : IService
    {
        void Add(ProgressJob job);

        void Remove(ProgressJob job);
    }
}

namespace Zenlelio.Micro
{
    /// <summary>A job of the job list: its name and the object whose progress it shows.</summary>
    public class ProgressJob
    {
        private ProgressJob(object parent, object source, object context)
        {
            Parent = parent;
            Source = source;
            Context = context;
        }

        public string Name { get; set; }

        /// <summary>The job this one is part of, or null.</summary>
        public object Parent { get; }

        /// <summary>The object doing the work (it reports the progress).</summary>
        public object Source { get; }

        public object Context { get; }

        public static ProgressJob Create(object parent, object source, object context)
        {
            return new ProgressJob(parent, source, context);
        }
    }
}

namespace Zenlelio.Micro.Imaging
{
    /// <summary>The swap-out service used when the application registers none: sub-blocks are never swapped out.</summary>
    public sealed class NullSwapOutService : IImageSubBlockSwapOutService
    {
        public static NullSwapOutService Instance { get; } = new NullSwapOutService();

        public void Add(ImageSubBlock subBlock)
        {
        }

        public void Remove(ImageSubBlock subBlock)
        {
        }
    }
}
