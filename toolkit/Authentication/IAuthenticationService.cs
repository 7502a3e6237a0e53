using System;
using System.Threading.Tasks;
using Authentication.GraphQLTypes;
using MdsRequests.Auth.App;

namespace Authentication
{
    /// <summary>Signs the add-in's user in and out and holds the user's token.</summary>
    public interface IAuthenticationService
    {
        string Jwt { get; }

        bool UserIsLoggedIn { get; }

        UserProfile UserProfile { get; }

        event EventHandler LoggedOut;

        bool TryLoadJwtFromDisk();

        Task<bool> TryInteractiveLogin();

        /// <summary>
        /// The login page treats only Approved as success and otherwise shows StateExplanation to
        /// the user.
        /// </summary>
        Task<Authenticate> SendAuthenticationRequestAsync(string email, string password);

        void TrySilentLogin(string jwt);

        void LogOut();
    }
}
