using System;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;

namespace calnera.browser.gradients
{
    /// <summary>What a gradient is offered for.</summary>
    public enum UsageType
    {
        ChannelMapping,
        Statistics,
        IPL,
        ONNXInference,
        Exclusive
    }

    /// <summary>
    /// A registered colour gradient: its identity, name, category, and the uses it is offered for.
    /// </summary>
    public class GradientDescriptor : IGradientDescriptor
    {
        public GradientDescriptor(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public string Name { get; set; }

        public string Category { get; set; }

        public bool IsFavorite { get; set; }

        public UsageType[] UsageTypes { get; set; } = new UsageType[0];

        public ColorGradient Gradient { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public interface IGradientRegistry
    {
        /// <summary>All registered gradients, in the order they were added.</summary>
        IEnumerable<GradientDescriptor> Gradients { get; }

        /// <summary>The gradients offered for the use.</summary>
        IEnumerable<GradientDescriptor> GetGradients(UsageType usageType);

        /// <summary>The gradient of the id, or null.</summary>
        GradientDescriptor GetGradient(Guid id);

        void Add(GradientDescriptor gradient);

        /// <summary>Takes the changed descriptor in place of the registered one of its id.</summary>
        void UpdateGradient(GradientDescriptor gradient);

        /// <summary>The registered gradients with the names they are stored under in CZI files.</summary>
        IDictionary<ColorGradient, string> GetCziGradientDictionary();
    }

    /// <summary>
    /// The program's gradients, kept in memory for the running session.
    /// </summary>
    public class GradientRegistry : IGradientRegistry
    {
        private readonly object m_sync = new object();
        private readonly List<GradientDescriptor> m_gradients = new List<GradientDescriptor>();

        public IEnumerable<GradientDescriptor> Gradients
        {
            get
            {
                lock (m_sync)
                {
                    return m_gradients.ToArray();
                }
            }
        }

        public IEnumerable<GradientDescriptor> GetGradients(UsageType usageType)
        {
            return Gradients.Where(g => g.UsageTypes != null && g.UsageTypes.Contains(usageType));
        }

        public GradientDescriptor GetGradient(Guid id)
        {
            return Gradients.FirstOrDefault(g => g.Id == id);
        }

        public void Add(GradientDescriptor gradient)
        {
            lock (m_sync)
            {
                if (m_gradients.Any(g => g.Id == gradient.Id))
                {
                    throw new ArgumentException("A gradient with the id " + gradient.Id + " is registered.", nameof(gradient));
                }
                m_gradients.Add(gradient);
            }
        }

        public void UpdateGradient(GradientDescriptor gradient)
        {
            lock (m_sync)
            {
                int index = m_gradients.FindIndex(g => g.Id == gradient.Id);
                if (index < 0)
                {
                    throw new ArgumentException("No gradient with the id " + gradient.Id + " is registered.", nameof(gradient));
                }
                m_gradients[index] = gradient;
            }
        }

        public IDictionary<ColorGradient, string> GetCziGradientDictionary()
        {
            var names = new Dictionary<ColorGradient, string>();
            foreach (GradientDescriptor gradient in Gradients.Where(g => g.Gradient != null && g.Name != null))
            {
                if (!names.ContainsKey(gradient.Gradient))
                {
                    names.Add(gradient.Gradient, gradient.Name);
                }
            }
            return names;
        }
    }
}
