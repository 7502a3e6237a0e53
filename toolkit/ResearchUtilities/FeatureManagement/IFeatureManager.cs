/*
 * Reports whether a feature flag is on and whether the environment is local.
 */
namespace ResearchUtilities.FeatureManagement
{
    public interface IFeatureManager
    {
        bool IsEnabled(FeatureFlag feature);

        bool IsDisabled(FeatureFlag feature);

        bool IsLocalEnvironment();
    }
}
