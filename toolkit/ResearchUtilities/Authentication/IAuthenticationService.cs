/*
 * Contract for sending one authentication request and getting back its state, explanation and
 * token.
 */
using System.Threading.Tasks;

namespace ResearchUtilities.Authentication
{
    public interface IAuthenticationService
    {

        Task<AuthenticationDTO.Authenticate> SendAuthenticationRequestAsync(
            string email,
            string password,
            string mfaCode = null);
    }
}
