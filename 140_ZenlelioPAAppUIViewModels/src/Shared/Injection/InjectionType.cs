namespace Zenlelio.PA.App.UI.ViewModels.Shared.Injection
{
    /// <summary>
    /// Represents the injection propagation type.
    /// </summary>
    public enum InjectionType
    {
        /// <summary>
        /// Entity is injected per request and will be discarded
        /// after usage.
        /// </summary>
        Request,

        /// <summary>
        /// Entity is injected once per instance and stored
        /// in memory until disposal of the allocated instance.
        /// Every new instance will propagate a new entity, which
        /// is different to singleton.
        /// </summary>
        Scope,

        /// <summary>
        /// Entity is a singleton and will re-used every time
        /// the service is requested.
        /// </summary>
        Singleton
    }
}
