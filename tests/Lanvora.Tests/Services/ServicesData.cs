using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Lanvora.Services;
using Lanvora.Tests.Fixtures;
using Newtonsoft.Json.Linq;

namespace Lanvora.Tests.Services
{
    /// <summary>The back-end stand-in (stubs/Services) on 127.0.0.1 over a data folder of the test's own.</summary>
    public sealed class ServicesData : IDisposable
    {
        public ServicesData()
        {
            // The models folder must exist before the server starts over Root.
            Directory.CreateDirectory(Path.Combine(Root, "models"));
            Server = new ServicesServer(Root, FreePort());
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Each instance gets its own folder, so parallel tests never share data.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "lanvora-services-" + Guid.NewGuid().ToString("N"));

        public ServicesServer Server { get; }

        public string BaseUrl => Server.BaseUrl;

        /// <summary>An unsigned JWT of the user, as the sign-in stand-in makes them.</summary>
        public static string Jwt(string email) => Jwt(new JObject { ["email"] = email });

        /// <summary>An unsigned JWT of the user's claims, as the sign-in service stand-in approves a sign-in with.</summary>
        public static string Jwt(JObject claims) => SignIn.UnsignedJwt(claims);

        /// <summary>Puts a model workbook in models/, published at the given day, with optional metadata JSON beside it.</summary>
        public string AddModel(ModelWorkbookBuilder builder, int publishedDay, JObject meta = null)
        {
            var path = builder.Build(Path.Combine(Root, "models"));
            // The publish day is the file's write time in January 2024, so publishedDay must be 1
            // to 31. Day 2 gives 2024-01-02.
            File.SetLastWriteTimeUtc(path, new DateTime(2024, 1, publishedDay));
            if (meta != null)
            {
                // The metadata goes beside the workbook as "<path>.json".
                File.WriteAllText(path + ".json", meta.ToString());
            }

            return path;
        }

        public void Write(string relativePath, string content)
        {
            // Parent folders are created first, so a path like "sources/x.json" works on an empty
            // Root.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Root, relativePath)));
            File.WriteAllText(Path.Combine(Root, relativePath), content);
        }

        public void Dispose()
        {
            Server.Dispose();
            // The server is disposed before its folder is deleted recursively.
            Directory.Delete(Root, true);
        }
    }
}
