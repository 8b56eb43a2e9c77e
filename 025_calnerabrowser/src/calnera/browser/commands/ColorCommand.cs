using calnera.ImageAbstraction;

namespace calnera.browser.commands
{
    /// <summary>
    /// Changes the display settings of one channel of an image: its range, gamma, brightness,
    /// contrast or colour gradient. Settings left null stay as they are.
    /// </summary>
    public partial class ColorCommand : UndoableCommand
    {
        private readonly IImage5D m_image;
        private readonly int m_channel;
        private ChannelSettings m_before;
        private ChannelSettings m_after;

        public ColorCommand(Document document, IImage5D image, int channel)
            : base(document)
        {
            m_image = image;
            m_channel = channel;
        }

        public double? RangeMin { get; set; }

        public double? RangeMax { get; set; }

        public float? Gamma { get; set; }

        public float? Brightness { get; set; }

        public float? Contrast { get; set; }

        public ColorGradient Gradient { get; set; }

        public override bool canExecute()
        {
            return m_image != null && m_channel >= 0;
        }

        public override bool execute()
        {
            ChannelSettings current = m_image.GetChannelSettings(m_channel);
            m_before = current?.Clone();
            ChannelSettings next = current?.Clone() ?? new ChannelSettings();
            if (RangeMin.HasValue || RangeMax.HasValue)
            {
                next.SetRange(RangeMin ?? next.RangeMin, RangeMax ?? next.RangeMax);
            }
            if (Gamma.HasValue)
            {
                next.Gamma = Gamma.Value;
            }
            if (Brightness.HasValue)
            {
                next.Brightness = Brightness.Value;
            }
            if (Contrast.HasValue)
            {
                next.Contrast = Contrast.Value;
            }
            if (Gradient != null)
            {
                next.Gradient = Gradient.Clone();
            }
            ApplyGradation(next);
            m_after = next;
            Apply(m_after);
            return true;
        }

        public override bool canUndo()
        {
            return m_after != null && m_before != null;
        }

        public override bool undo()
        {
            if (!canUndo())
            {
                return false;
            }
            Apply(m_before.Clone());
            return true;
        }

        public override bool redo()
        {
            if (m_after == null)
            {
                return false;
            }
            Apply(m_after.Clone());
            return true;
        }

        public override string getDescription()
        {
            return "Color settings";
        }

        private void Apply(ChannelSettings settings)
        {
            m_image.SetChannelSettings(m_channel, settings);
            Document?.fireColorSettingsChanged(m_image, m_channel, Causes(), true);
        }

        private ColorSettingsEventArgs.ChangedSettings Causes()
        {
            ColorSettingsEventArgs.ChangedSettings causes = 0;
            if (RangeMin.HasValue || RangeMax.HasValue)
            {
                causes |= ColorSettingsEventArgs.ChangedSettings.Range;
            }
            if (Gamma.HasValue || Brightness.HasValue || Contrast.HasValue)
            {
                causes |= ColorSettingsEventArgs.ChangedSettings.Ctf;
            }
            if (Gradient != null)
            {
                causes |= ColorSettingsEventArgs.ChangedSettings.ChannelColor;
            }
            return causes;
        }
    }
}
