// Part of the stand-in for the Lanvora back-end: the sign-in service's GraphQL fields, answered to anyone from users.json.
// authenticate approves a user's e-mail with the user's "password" (the token is the unsigned JWT of the user's
// "profile" claims and e-mail) and denies any other; samlEntityId is the user's "samlEntityId" (single sign-on), or null.
// No identity provider stands here: an SSO sign-in's token is never approved.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Lanvora.Services
{
    public static class SignIn
    {
        public const string DeniedExplanation = "Unable to log in with provided credentials.";

        /// <summary>The fields of a query asking the sign-in service's fields only; else null.</summary>
        public static List<GqlField> Fields(string body)
        {
            try
            {
                var request = JObject.Parse(body);
                var fields = GraphQL.Parse((string)request["query"], request["variables"] as JObject);
                return fields.All(f => f.Name == "authenticate" || f.Name == "samlEntityId") ? fields : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static object Resolve(GqlField field, DataFolder data)
        {
            if (field.Name == "samlEntityId")
            {
                // This is null when the user or the field is missing.
                return data.User(field.Arg("username"))["samlEntityId"];
            }

            var email = field.Arg("email");
            var user = data.User(email);
            // A user with no password entry is always denied.
            var approved = user["password"] != null && (string)user["password"] == field.Arg("password");
            // The e-mail is set after the profile's claims are copied, so it replaces any "email"
            // in the profile.
            var claims = new JObject((user["profile"] as JObject ?? new JObject()).Properties()) { ["email"] = email };
            return new JObject
            {
                ["state"] = approved ? "APPROVED" : "DENIED",
                ["stateExplanation"] = approved ? null : DeniedExplanation,
                ["token"] = approved ? UnsignedJwt(claims) : null,
            };
        }

        public static string UnsignedJwt(JObject claims)
        {
            // base64url without padding, as JWTs use. The token ends in "." because an
            // "alg":"none" token has an empty signature.
            string Encode(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return Encode("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Encode(claims.ToString(Newtonsoft.Json.Formatting.None)) + ".";
        }
    }
}
