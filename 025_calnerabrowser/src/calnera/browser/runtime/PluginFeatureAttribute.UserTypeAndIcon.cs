namespace calnera.browser.runtime
{
    public sealed partial class PluginFeatureAttribute
    {
        /// <summary>
        /// The kinds of user (the login component's user types) the feature is meant for; the host
        /// keeps them as given.
        /// </summary>
        public object[] UserType { get; set; }

        /// <summary>Resource assembly and key of the feature's icon.</summary>
        public string ImageReference { get; set; }

        public string ImageKey { get; set; }
    }
}
