using calnera.browser.preferences;

namespace calnera.browser.runtime
{
    /// <summary>
    /// A feature that is switched on or off as a whole; its id names it in the preferences.
    /// </summary>
    public abstract class FeatureToggleDefinition
    {
        /// <summary>The name of the toggle in the preferences: the class name by default.</summary>
        public virtual string Id => GetType().Name;

        /// <summary>Whether the feature is on while the preferences do not say otherwise.</summary>
        public virtual bool EnabledByDefault => false;
    }

    public interface IFeatureToggleService
    {
        bool IsEnabled<T>() where T : FeatureToggleDefinition, new();
    }

    public static class FeatureToggleServiceExtensions
    {
        /// <summary>Whether the feature is on; without a service, its default.</summary>
        public static bool IsEnabled<T>(IFeatureToggleService service) where T : FeatureToggleDefinition, new()
        {
            return service == null ? new T().EnabledByDefault : service.IsEnabled<T>();
        }
    }

    /// <summary>
    /// Reads the toggles from the browser preferences (node "featuretoggles", one boolean per
    /// toggle id).
    /// </summary>
    public class PreferencesFeatureToggleService : IFeatureToggleService
    {
        public const string NodePath = "featuretoggles";

        private readonly IPreferencesService m_preferences;

        public PreferencesFeatureToggleService(IPreferencesService preferences)
        {
            m_preferences = preferences;
        }

        public bool IsEnabled<T>() where T : FeatureToggleDefinition, new()
        {
            T toggle = new T();
            IPreferencesNode node = m_preferences?.getBrowserPreferences().getPreferencesNode(NodePath);
            return node == null ? toggle.EnabledByDefault : node.getBoolean(toggle.Id, toggle.EnabledByDefault);
        }
    }

    /// <summary>CZI files in the remote document service.</summary>
    public class CziFeatureToggleDefinition : FeatureToggleDefinition { }

    /// <summary>Pixel types of CZI files offered when exchanging channels.</summary>
    public class CziPixelTypeFeatureToggleDefinition : FeatureToggleDefinition { }

    /// <summary>The math features of the object store.</summary>
    public class MathFeatureToggleDefinition : FeatureToggleDefinition { }

    /// <summary>ZEN's parameters in the threshold settings of the analysis.</summary>
    public class AnalysisZENFeatureToggleDefinition : FeatureToggleDefinition { }

    /// <summary>The WPF view of the analysis panel.</summary>
    public class AnalysisWPFFeatureToggleDefinition : FeatureToggleDefinition { }

    /// <summary>Objects of the 4D viewer loaded in one quality only.</summary>
    public class SingleQualityFeatureToggleDefinition : FeatureToggleDefinition { }
}
