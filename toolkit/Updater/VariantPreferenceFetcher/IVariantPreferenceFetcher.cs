using System.Threading.Tasks;

namespace Updater.VariantPreferenceFetcher
{
    /// <summary>
    /// Fetches the user's preferred model variant (period order, drivers worksheet, colour scheme) from the web portal
    /// </summary>
    public interface IVariantPreferenceFetcher
    {
        /// <summary>
        /// Each call of VariantPreferenceFetcher sends a new portal query; nothing is cached.
        /// </summary>
        Task<VariantPreference> GetVariantPreferenceAsync();
    }
}
