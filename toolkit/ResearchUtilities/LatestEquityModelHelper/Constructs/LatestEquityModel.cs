/*
 * Keeps a per-instance dictionary of equity models keyed by string and an optional timeout, and
 * stores the JWT in one static field shared by every instance.
 */
using MdsRequests.MdsEquityModelSeries.Constructs;
using System.Collections.Generic;

namespace ResearchUtilities.LatestEquityModelHelper.Constructs
{
    public class LatestEquityModel : ILatestEquityModel
    {
        private Dictionary<string, EquityModel> EquityModel = new Dictionary<string, EquityModel>();
        private int? Timeout;
        private static string jwt;

        public LatestEquityModel(string jwtToken, int? timeout = null)
        {
            // Since jwt is static, constructing any instance replaces the token for all instances.
            SetJWT(jwtToken);
            Timeout = timeout;
        }

        public static void SetJWT(string jwtToken)
        {
            jwt = jwtToken;
        }
    }
}
