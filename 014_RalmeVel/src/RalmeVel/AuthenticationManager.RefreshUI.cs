namespace RalmeVel
{
    public partial class AuthenticationManager
    {
        /// <summary>Shows the signed-in state on the ribbon: the sign-in button and the user's name on the account menu.</summary>
        public void RefreshUI()
        {
            RefreshSignInSignOutButton();
            ribbon.accountMenu.Label = LoggedIn ? $"{UserProfile?.FirstName} {UserProfile?.LastName}".Trim() : "Account";
        }
    }
}
