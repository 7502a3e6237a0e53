// Stands in for the Dravovo Formulas Excel add-in, outside this product: the other end of the toolkit's
// WebSocketConnectionManager. The toolkit listens on localhost (ports 55000-55019; 55100-55119 outside production); the
// add-in connects once per workbook, sends the detection request (unencrypted) with the workbook's CommunicationId (the
// workbook's custom XML), gets the AES key back and from then on exchanges encrypted messages. This stand-in records what
// it receives and acknowledges the toolkit's requests: insert formulas, build table and refresh with a Heartbeat, support
// info with its own support info. It computes no formulas.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dravovo.Formulas
{
    public sealed class FormulasAddin : IDisposable
    {
        public const string AddinDetectionCode = "LanvoraToolkitAddinDetection";
        public const int FirstPort = 55000;

        /// <summary>The message types of the link, in the toolkit's order (sent as numbers).</summary>
        public enum MessageType
        {
            AddinDetectionConnectionRequest, AddinDetectionConnectionResponse, LoginRequest, LogoutRequest, SupportInfo,
            RetrieveToolkitData, NewDataAvailable, NewDataNotAvailable, Heartbeat, OpenCompanyData, OpenDashboardBuilder, RecalculateCells,
        }

        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly List<WebSocket> sockets = new List<WebSocket>();
        private readonly string sessionId = Guid.NewGuid().ToString();

        /// <summary>Each message received, as "CommunicationId MessageType".</summary>
        public ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();

        public event Action<string> MessageReceived;

        /// <summary>Why the last connection failed.</summary>
        public string LastError { get; private set; }

        /// <summary>The user's token the toolkit shared (LoginRequest), null after a LogoutRequest.</summary>
        public string Jwt { get; private set; }

        /// <summary>The CommunicationId the toolkit stored in the workbook file's custom XML, or null.</summary>
        public static string ReadCommunicationId(string workbookPath)
        {
            using (var zip = ZipFile.OpenRead(workbookPath))
            {
                foreach (var entry in zip.Entries.Where(e => Regex.IsMatch(e.FullName, @"^customXml/item\d*\.xml$")))
                {
                    var root = XDocument.Load(entry.Open()).Root;
                    if ((string)root.Element("Name") == "CommunicationId")
                    {
                        return (string)root.Element("Value");
                    }
                }
            }
            return null;
        }

        /// <summary>Connects the workbook to the toolkit on the port: true once the toolkit answered the detection request.</summary>
        public async Task<bool> ConnectAsync(string communicationId, int port)
        {
            var tcp = new TcpClient();
            try
            {
                // the toolkit listens on http://localhost:port/: its listener matches the Host header
                await tcp.ConnectAsync(IPAddress.Loopback, port);
                var stream = tcp.GetStream();
                var request = Encoding.ASCII.GetBytes($"GET / HTTP/1.1\r\nHost: localhost:{port}\r\nConnection: Upgrade\r\nUpgrade: websocket\r\n" +
                    $"Sec-WebSocket-Version: 13\r\nSec-WebSocket-Key: {Convert.ToBase64String(Guid.NewGuid().ToByteArray())}\r\n\r\n");
                await stream.WriteAsync(request, 0, request.Length);
                var response = new StringBuilder();
                while (!response.ToString().EndsWith("\r\n\r\n"))
                {
                    var b = stream.ReadByte();
                    if (b < 0)
                    {
                        throw new IOException("The toolkit closed the connection.");
                    }
                    response.Append((char)b);
                }
                if (!response.ToString().StartsWith("HTTP/1.1 101"))
                {
                    throw new IOException(response.ToString().Split('\r')[0]);
                }

                var ws = WebSocketProtocol.CreateFromStream(stream, false, null, TimeSpan.FromSeconds(30));
                await SendAsync(ws, Message(MessageType.AddinDetectionConnectionRequest, communicationId, AddinDetectionCode), null);
                var answer = JObject.Parse(await ReceiveAsync(ws));
                if ((MessageType)(int)answer["Type"] != MessageType.AddinDetectionConnectionResponse || (string)answer["MessageContent"]["MessageString"] != AddinDetectionCode)
                {
                    throw new IOException("The toolkit did not answer the detection request.");
                }
                lock (sockets)
                {
                    sockets.Add(ws);
                }
                _ = Task.Run(() => Listen(ws, communicationId, (string)answer["MessageContent"]["EncryptionKey"]));
                return true;
            }
            catch (Exception e)
            {
                LastError = $"{communicationId} not connected on port {port}: {e.Message}";
                tcp.Close();
                return false;
            }
        }

        private async Task Listen(WebSocket ws, string communicationId, string key)
        {
            try
            {
                string text;
                while ((text = await ReceiveAsync(ws)) != null)
                {
                    var message = JObject.Parse(Decrypt(key, text));
                    var type = (MessageType)(int)message["Type"];
                    Received.Enqueue($"{communicationId} {type}");
                    MessageReceived?.Invoke($"{communicationId} {type}");
                    switch (type)
                    {
                        case MessageType.LoginRequest:
                            Jwt = (string)message["MessageContent"]["MessageString"];
                            break;
                        case MessageType.LogoutRequest:
                            Jwt = null;
                            break;
                        case MessageType.SupportInfo:
                            var info = new JObject { ["Source"] = "Dravovo Formulas", ["UserEmail"] = EmailOf(Jwt), ["SessionId"] = sessionId };
                            var answer = Message(MessageType.RetrieveToolkitData, communicationId, null);
                            answer["MessageContent"]["FunctionsSupportInfo"] = info;
                            await SendAsync(ws, answer, key);
                            break;
                        case MessageType.OpenCompanyData:
                        case MessageType.OpenDashboardBuilder:
                        case MessageType.RecalculateCells:
                            await SendAsync(ws, Message(MessageType.Heartbeat, communicationId, null), key);
                            break;
                    }
                }
            }
            catch (Exception e) when (!stop.IsCancellationRequested)
            {
                MessageReceived?.Invoke($"{communicationId} connection ended: {e.Message}");
            }
            catch (Exception)
            {
            }
        }

        private static JObject Message(MessageType type, string communicationId, string messageString) =>
            new JObject { ["Type"] = (int)type, ["MessageContent"] = new JObject { ["MessageString"] = messageString, ["CommunicationId"] = communicationId } };

        private static string EmailOf(string jwt)
        {
            var payload = jwt?.Split('.').ElementAtOrDefault(1)?.Replace('-', '+').Replace('_', '/');
            return payload == null ? null : (string)JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight((payload.Length + 3) / 4 * 4, '='))))["email"];
        }

        private Task SendAsync(WebSocket ws, JObject message, string key)
        {
            var text = message.ToString(Formatting.None);
            var bytes = Encoding.UTF8.GetBytes(key == null ? text : Encrypt(key, text));
            return ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, stop.Token);
        }

        private async Task<string> ReceiveAsync(WebSocket ws)
        {
            var buffer = new byte[4096];
            using (var text = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), stop.Token);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return null;
                    }
                    text.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage);
                return Encoding.UTF8.GetString(text.ToArray());
            }
        }

        // AES with the toolkit's key: base64 of the random IV followed by the cipher text.
        private static string Encrypt(string key, string json)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(key);
                var plain = Encoding.UTF8.GetBytes(json);
                var cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        private static string Decrypt(string key, string message)
        {
            var bytes = Convert.FromBase64String(message);
            using (var aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(key);
                aes.IV = bytes.Take(16).ToArray();
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(bytes, 16, bytes.Length - 16));
            }
        }

        public void Dispose()
        {
            stop.Cancel();
            lock (sockets)
            {
                foreach (var ws in sockets)
                {
                    ws.Dispose();
                }
            }
        }
    }
}
