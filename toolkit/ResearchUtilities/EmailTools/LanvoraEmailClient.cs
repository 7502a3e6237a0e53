/*
 * Holds a PostmarkClient for a server token and the public Postmark API endpoint, and sends
 * LanvoraEmail messages through it.
 */
using System.Threading.Tasks;
using PostmarkDotNet;

namespace ResearchUtilities.EmailTools
{
    public class LanvoraEmailClient
    {
        private PostmarkClient client;
        public LanvoraEmailClient(string serverToken)
        {
            client = new PostmarkClient(serverToken, "https://api.postmarkapp.com");
        }

        public  async Task<bool> SendMailAsync(LanvoraEmail lanvoraEmail)
        {
            return await lanvoraEmail.SendAsync(client);
        }
    }
}
