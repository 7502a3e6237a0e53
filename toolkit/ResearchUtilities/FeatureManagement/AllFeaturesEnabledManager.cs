/*
 * Implements IFeatureManager so that every feature flag reports enabled, none reports disabled,
 * and the environment always counts as local.
 */
namespace ResearchUtilities.FeatureManagement
{
    public class AllFeaturesEnabledManager : IFeatureManager
    {
        public bool IsEnabled(FeatureFlag feature)
        {
            return true;
        }

        public bool IsDisabled(FeatureFlag feature)
        {
            return !IsEnabled(feature);
        }

        public bool IsLocalEnvironment()
        {
            return true;
        }
    }
}
