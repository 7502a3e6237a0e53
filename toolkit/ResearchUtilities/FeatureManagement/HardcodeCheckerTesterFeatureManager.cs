/*
 * Feature manager backed by a fixed array of enabled keys. A flag counts as enabled only when its
 * Value equals one entry exactly. The environment is always reported as local.
 */
using System.Linq;

namespace ResearchUtilities.FeatureManagement;

public class HardcodeCheckerTesterFeatureManager : IFeatureManager
{
    private string[] EnabledFeatureFlags { get; }

    public HardcodeCheckerTesterFeatureManager(string[] enabledFeatureFlags)
    {
        EnabledFeatureFlags = enabledFeatureFlags;
    }

    public bool IsEnabled(FeatureFlag feature)
    {
        return EnabledFeatureFlags.Any(f => feature.Value == f);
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
