namespace RalmeVel.Utilities
{
    /// <summary>The environments the add-in is built for (<see cref="Properties.Resources.Environment"/>).</summary>
    public static class Environments
    {
        /// <summary>
        /// Any Environment value other than PRODUCTION makes the listener use the non-production
        /// port range.
        /// </summary>
        public const string PRODUCTION = "PRODUCTION";
        public const string STAGING = "STAGING";
    }
}
