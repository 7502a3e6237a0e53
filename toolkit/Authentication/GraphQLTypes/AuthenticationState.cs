namespace Authentication.GraphQLTypes
{
    /// <summary>The state of a sign-in as the sign-in service answers it (APPROVED, DENIED).</summary>
    public enum AuthenticationState
    {
        /// <summary>
        /// The login page treats every state other than Approved as a denial.
        /// </summary>
        Approved,
        Denied,
    }
}
