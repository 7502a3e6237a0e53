namespace RalmeVel
{
    public partial class AuthenticationManager
    {
        /// <summary>
        /// Shows the signed-in state on the ribbon: the sign-in button, the user's name on the account menu, Staff Options
        /// to a staff user, and the Tools for Models group (which a protected-view window hides after this refresh).
        /// </summary>
        public void RefreshUI()
        {
            RefreshSignInSignOutButton();
            // Trim drops the stray space when the first or last name is missing. A signed-out user
            // sees the plain label.
            ribbon.accountMenu.Label = LoggedIn ? $"{UserProfile?.FirstName} {UserProfile?.LastName}".Trim() : "Account";
            // A missing profile, or an IsStaff with no value, hides the staff menu.
            ribbon.staffMenu.Visible = LoggedIn && (UserProfile?.IsStaff).GetValueOrDefault();
            ribbon.dravovoToolsGroup.Visible = true;
        }
    }
}
