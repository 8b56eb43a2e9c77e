/*
 * Represents one channel of one image set for scripts, keeping only the image set and the channel
 * index and caching no values. Each getter re-reads the live ChannelSettings through
 * GetChannelSettings and asks only for the field it needs, so results follow any later change.
 * Each setter builds a ColorCommand for the document found from the image set's container, sets a
 * single property or the range pair, and passes it to Browser.ExecuteCommand.
 * ImageSetExtension.set_color_settings calls GetChannelSettings with all fields to copy a whole
 * set onto another channel.
 */
using calnera.browser.commands;
using calnera.ImageAbstraction;
using TeltaTec.Scripting;
using System.Numerics;
using static calnera.Browser;
using calnera.browser.image;
using imagecore.interop;

namespace calnera.browser.PythonColourManipulation
{
    /// <summary>
    /// This class provides access to a channel's color settings. This includes the gamma value, gradient, and color range.
    /// </summary>
    [ScriptingType("calnera_color.ColorSettings")]
    [ScriptingDoc("This class provides access to a channel's color settings. This includes the gamma value, gradient, and color range.")]
    class PyColorSettings
    {
        /// <summary>
        /// Held by reference; the channel index is not checked against it at construction.
        /// </summary>
        private readonly IImage5D m_imageset;
        /// <summary>
        /// 0 based index
        /// </summary>
        private readonly int m_channel;

        [ScriptingIgnore]
        public PyColorSettings(IImage5D imageSet, int channel)
        {
            m_imageset = imageSet;
            m_channel = channel;
        }

        [ScriptingName("set_gradient")]
        [ScriptingDoc(@"Sets the color gradient of the channel.

:param gradient: The new color gradient.")]
        public void SetGradient(PyColorGradient gradient)
        {
            // The document is looked up again on every call rather than stored with the wrapper.
            var document = calnera.Browser.DocumentHandler.FindDocument(m_imageset.Container);

            var command = new ColorCommand(document, m_imageset, m_channel)
            {
                Gradient = gradient.Gradient
            };
            Browser.ExecuteCommand(command);
        }

        [ScriptingName("get_gradient")]
        [ScriptingDoc(@"Gets the gradient data of the channel.

:return: The gradient.")]
        public PyColorGradient GetGradient()
        {
            // Requests only the Gradient field and wraps the returned ColorGradient instance
            // without copying it.
            return new PyColorGradient(GetChannelSettings(ChannelSettingFields.Gradient).Gradient);
        }

        [ScriptingName("set_gamma")]
        [ScriptingDoc(@"Sets the new gamma value of this channel. Calling this also changes the curve modifier mode to gamma.

:param gamma: The new gamma value. The value should be between 0 and 1000.")]
        public void SetGamma(float gamma)
        {
            var document = calnera.Browser.DocumentHandler.FindDocument(m_imageset.Container);

            var command = new ColorCommand(document, m_imageset, m_channel)
            {
                Gamma = gamma
            };
            Browser.ExecuteCommand(command);
        }

        [ScriptingName("get_gamma")]
        [ScriptingDoc(@"Gets the gamma value of the channel.

:return: The gamma value of the channel.")]
        public float GetGamma()
        {
            // Requests only the Gamma field, so each call sees the channel's current value.
            return GetChannelSettings(ChannelSettingFields.Gamma).Gamma;
        }

        [ScriptingName("set_color_range")]
        [ScriptingDoc(@"Sets the color range of the channel. Also changes the curve modifier mode to gamma.

:param min: The new minimum value of the color range.
:param max: The new maximum value of the color range.")]
        public void SetColorRange(double min, double max)
        {
            var document = calnera.Browser.DocumentHandler.FindDocument(m_imageset.Container);

            var command = new ColorCommand(document, m_imageset, m_channel)
            {
                RangeMin = min,
                RangeMax = max
            };
            Browser.ExecuteCommand(command);
        }

        /// <summary>
        /// The custom Python wrapper calls this method remotely and turns the two-element array
        /// into a (min, max) tuple.
        /// </summary>
        [ScriptingDoc(@"Gets the color range of the channel.

:return: The color range as a tuple(min, max).")]
        [ScriptingCustomCode(@"def get_color_range(self) -> tuple:", @"           
    res = CallRemote.call_on_object(self.instance_id, self.TYPENAME, ""get_color_range"",
                                [], check_return_type = None)

    return (res[0], res[1])
")]
        public double[] get_color_range()
        {
            // Requests only the range fields, with min at [0] and max at [1].
            ChannelSettings settings = GetChannelSettings(ChannelSettingFields.ColorRange);
            return new[] {settings.RangeMin, settings.RangeMax};
        }

        /// <summary>
        /// The default of All reads every field; the getters in this class pass a single field to
        /// limit the read.
        /// </summary>
        internal ChannelSettings GetChannelSettings(ChannelSettingFields fields = ChannelSettingFields.All)
        {
            return m_imageset.GetChannelSettings(m_channel, fields);
        }
    }
}
