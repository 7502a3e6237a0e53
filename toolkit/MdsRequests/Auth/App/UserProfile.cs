/*
 * Decodes a JWT once in the constructor and copies a fixed set of payload claims into read-only
 * properties. String claims go through ParseStringValueFromJwt and boolean claims through
 * ParseBoolValueFromJwt. Both helpers read the decoded token held in decodedJwt and return null
 * when a claim is absent. The raw token string is kept alongside in Jwt.
 */
using System.IdentityModel.Tokens.Jwt;

namespace MdsRequests.Auth.App
{
    public class UserProfile
    {
        JwtSecurityToken decodedJwt;
        public string Jwt { get; }
        public string FirstName { get; }
        public string LastName { get; }
        public string Email { get; }
        public string Username { get; }
        public string CompanyName { get; }
        public string Uuid { get; }
        public string UserUuid { get; }
        public bool? IsStaff { get; }
        public bool? IsSuperuser { get; }
        public bool? IsSynthetic { get; }
        public string AMSUserId { get; }


        public UserProfile(string jwt)
        {
            // Must run before the parse calls below, since both helpers read decodedJwt.Payload.
            this.decodedJwt = new JwtSecurityToken(jwt);
            this.Jwt = jwt;
            FirstName = ParseStringValueFromJwt("first_name");
            LastName = ParseStringValueFromJwt("last_name");
            Email = ParseStringValueFromJwt("email");
            Username = ParseStringValueFromJwt("username");
            CompanyName = ParseStringValueFromJwt("company_name");
            Uuid = ParseStringValueFromJwt("uuid");
            UserUuid = ParseStringValueFromJwt("user_uuid");
            IsStaff = ParseBoolValueFromJwt("is_staff");
            IsSuperuser = ParseBoolValueFromJwt("is_superuser");
            IsSynthetic = ParseBoolValueFromJwt("is_synthetic");
            AMSUserId = ParseStringValueFromJwt("ams_user_id");
        }

        private string ParseStringValueFromJwt(string key)
        {
            var fieldExists = decodedJwt.Payload.TryGetValue(key, out var value);
            if (fieldExists)
            {
                // A claim that is present with a JSON null value gives null, the same as an absent
                // claim, so callers cannot tell the two apart.
                if (value is null)
                {
                    return null;
                }
                else
                {
                    return value.ToString();
                }
            }
            else
            {
                return null;
            }
        }

        private bool? ParseBoolValueFromJwt(string key)
        {
            var fieldExists = decodedJwt.Payload.TryGetValue(key, out var value);
            if (fieldExists)
            {
                // The unboxing cast succeeds only when the stored value is a boxed bool or null;
                // any other type throws InvalidCastException out of the constructor.
                return (bool?)value;
            }
            else
            {
                return null;
            }
        }
    }
}
