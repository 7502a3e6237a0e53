/*
 * A small HTTP server for tests that listens on a free loopback port. It records each request as a
 * SeenRequest in Requests and answers with the status code and JSON body the handler returns. The
 * constructor starts a background loop that serves one request at a time until Dispose closes the
 * listener.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Lanvora.Tests.Services
{
    /// <summary>A served request, as the test server saw it.</summary>
    public class SeenRequest
    {
        public string Method;
        public string PathAndQuery;
        public string Authorization;
        public string Body;
    }

    /// <summary>An HttpListener on 127.0.0.1 answering each request with the handler's (status, JSON body).</summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Item1 is the status code and Item2 the body; a null body is sent as empty.
        /// </summary>
        private readonly Func<SeenRequest, Tuple<int, string>> handler;

        public LocalServer(Func<SeenRequest, Tuple<int, string>> handler)
        {
            this.handler = handler;
            // Binding to port 0 lets the system pick a free port. The probe is then stopped to
            // release that port for the HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
        }

        public string BaseUrl { get; }

        /// <summary>
        /// This is a concurrent queue because Serve fills it on a background thread while the test
        /// reads it.
        /// </summary>
        public ConcurrentQueue<SeenRequest> Requests { get; } = new ConcurrentQueue<SeenRequest>();

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener, and returning here ends
                // the loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }

                var seen = new SeenRequest
                {
                    Method = context.Request.HttpMethod,
                    PathAndQuery = context.Request.Url.PathAndQuery,
                    Authorization = context.Request.Headers["Authorization"],
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd(),
                };
                // Each request is recorded before the handler runs, in arrival order.
                Requests.Enqueue(seen);
                var answer = handler(seen);
                var bytes = Encoding.UTF8.GetBytes(answer.Item2 ?? "");
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // The next request is accepted only after this one's response is closed.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
