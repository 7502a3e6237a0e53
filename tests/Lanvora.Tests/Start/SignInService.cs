// The sign-in service for a started add-in: the back-end stand-in (ServicesData) with the example user in users.json
// (StartedAddIn's e-mail, password and claims), and the add-in's sign-in addresses (signin_graphql_url,
// lannonix_graphql_url, read when the ribbon's Load makes the sign-in client) pointed at it while it lasts.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.Reflection;
using Lanvora.Tests.Services;
using Newtonsoft.Json.Linq;

namespace Lanvora.Tests.Start
{
    public sealed class SignInService : IDisposable
    {
        /// <summary>
        /// This is ConfigurationManager's private static configuration system. Replacing it makes
        /// appSettings reads return the sign-in addresses.
        /// </summary>
        private static readonly FieldInfo ConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// The configuration in place at construction is restored in Dispose, so instances have to
        /// be disposed in reverse order of creation.
        /// </summary>
        private readonly IInternalConfigSystem configuration = (IInternalConfigSystem)ConfigSystem.GetValue(null);
        /// <summary>
        /// The claims sit under "profile" in the user's record.
        /// </summary>
        private readonly JObject user = new JObject { ["profile"] = StartedAddIn.Claims };

        public SignInService()
        {
            // Field and property initializers run before this body, so Services already exists
            // when Set writes users.json.
            Set("password", StartedAddIn.Password);
            ConfigSystem.SetValue(null, new SignInSettings(configuration, Services.BaseUrl + "graphql"));
        }

        public ServicesData Services { get; } = new ServicesData();

        /// <summary>Sets a field of the example user's record in users.json (e.g. "expired", "samlEntityId").</summary>
        public void Set(string field, JToken value)
        {
            user[field] = value;
            // Each Set rewrites the whole file with this single user.
            Services.Write("users.json", new JObject { [StartedAddIn.Email] = user }.ToString());
        }

        public void Dispose()
        {
            ConfigSystem.SetValue(null, configuration);
            Services.Dispose();
        }

        // The configuration in place, with the sign-in addresses at the services (Mono's ConfigurationManager asks it)
        private class SignInSettings : IInternalConfigSystem
        {
            private readonly IInternalConfigSystem inner;
            private readonly string graphQLUrl;

            public SignInSettings(IInternalConfigSystem inner, string graphQLUrl) => (this.inner, this.graphQLUrl) = (inner, graphQLUrl);

            public bool SupportsUserConfig => inner.SupportsUserConfig;

            /// <summary>
            /// Other sections pass through unchanged. appSettings is copied, or started empty when
            /// absent, and the two addresses are overridden.
            /// </summary>
            public object GetSection(string configKey) => configKey != "appSettings" ? inner.GetSection(configKey)
                : new NameValueCollection((NameValueCollection)inner.GetSection(configKey) ?? new NameValueCollection())
                {
                    ["signin_graphql_url"] = graphQLUrl,
                    ["lannonix_graphql_url"] = graphQLUrl,
                };

            public void RefreshConfig(string sectionName) => inner.RefreshConfig(sectionName);
        }
    }
}
