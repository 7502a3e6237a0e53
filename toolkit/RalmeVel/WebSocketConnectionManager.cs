/*
 * Runs a localhost WebSocket server through which the toolkit and a functions add-in running in
 * Excel workbooks exchange JSON messages. SetUpWebSocketServer binds an HttpListener on the first
 * free port in a 20-port range, then starts a detection timer and an accept loop; each accepted
 * socket gets its own receive loop, and a static semaphore lets only one incoming text message be
 * handled at a time. A workbook is tied to a socket by a CommunicationId GUID stored in its custom
 * XML data and recorded by InitializeAddinCommunication. The first message on a socket must name a
 * recorded id and is answered in plain JSON with a per-instance random key; after that, messages
 * both ways are encrypted with that key. InitializeAddinCommunication must run for a workbook
 * before its handshake is accepted and before the request methods can reach it.
 */
using XlInterface;
using RalmeVel.Utilities;
using LandeZo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ToolkitUtilities;
using ToolkitUtilities.AddinCommunication;
using ToolkitUtilities.Encryption;
using ToolkitUtilities.FeatureFlags;
using static ToolkitUtilities.AddinCommunication.CommunicationConstants;

namespace RalmeVel
{
    public class WebSocketConnectionManager
    {
        private readonly ILogger logger;

        /// <summary>
        /// Raised for RetrieveToolkitData messages; SetUpWebSocketServer subscribes this class's
        /// own handler so that the task from WaitForAddinSupportData completes.
        /// </summary>
        public event EventHandler<Message>? AddinDataReceived;
        /// <summary>
        /// Raised with true when the add-in handshake succeeds, or with false when the detection
        /// timer fires first.
        /// </summary>
        public event EventHandler<bool>? EnableAddinButtons;
        /// <summary>
        /// Raised with true or false for the NewDataAvailable and NewDataNotAvailable message
        /// types.
        /// </summary>
        public event EventHandler<bool>? NewDataAvailable;

        public bool FunctionsAddinDetected => functionsAddinDetected;

        /// <summary>
        /// Converted to milliseconds by multiplying by 60000, so 1 gives a 60000 ms detection
        /// window.
        /// </summary>
        private const int AddinDetectionWaitTimeInMin = 1;
        /// <summary>
        /// Distance in rows and columns past the last used cell; for a last cell at row 20, column
        /// 5, the identifier formula goes into row 30, column 15.
        /// </summary>
        private const int LastCellOffset = 10;
        private System.Timers.Timer? functionsAddinCheckTimer;
        /// <summary>
        /// Keyed by CommunicationId; a socket is stored here only after it completes the handshake
        /// for that id, and a later handshake for the same id replaces the entry.
        /// </summary>
        private ConcurrentDictionary<string, WebSocket?> webSockets = new ConcurrentDictionary<string, WebSocket?>();
        /// <summary>
        /// Created once per instance, so every add-in that completes a handshake with this instance
        /// gets the same key.
        /// </summary>
        private string encryptionKey = GenerateKey();

        private HttpListener? listener;
        private CancellationTokenSource? cancellationTokenSource;
        /// <summary>
        /// Maps a workbook's full name to its CommunicationId; a handshake is accepted only if its
        /// id is one of these values.
        /// </summary>
        private Dictionary<string, string?> AddinCommunicationIdentifiers = [];
        private int webSocketListenerPort;
        private AuthenticationManager authenticationManager;
        /// <summary>
        /// Static, so it is shared by every instance and serializes message handling across all
        /// sockets.
        /// </summary>
        private static readonly SemaphoreSlim asyncLock = new SemaphoreSlim(1, 1);

        private bool functionsAddinDetected;
        /// <summary>
        /// Replaced on each WaitForAddinSupportData call and completed by
        /// WebSocketConnectionManager_AddinDataReceived.
        /// </summary>
        private TaskCompletionSource<Message?>? messageTaskCompletionSource;
        /// <summary>
        /// Set by InitializeAddinCommunication and used by SendRequestToAddin to choose the target
        /// socket.
        /// </summary>
        private string? activeCommunicationId;

        public WebSocketConnectionManager(ILogger logger, AuthenticationManager authenticationManager)
        {
            this.logger = logger;
            this.authenticationManager = authenticationManager;
        }

        /// <summary>
        /// Does nothing unless the user is logged in and the add-in communication feature flag is
        /// on. On a successful bind it subscribes the support-data handler and starts
        /// InitializeCommunication without awaiting it, so this method returns while the accept
        /// loop keeps running; that method catches and logs its own errors.
        /// </summary>
        public async Task SetUpWebSocketServer()
        {
            try
            {
                //Do not bind listener and start connecting with addins
                //if user is not logged in.
                if (!authenticationManager.LoggedIn)
                {
                    return;
                }

                var webSocketsFeatureFlagResult = await FeatureFlagClient.IsEnabled(FeatureKeys.EnableAddinCommunication, logger, authenticationManager.authenticationService.Jwt).ConfigureAwait(false);
                var webSocketsEnabled = webSocketsFeatureFlagResult.BoolValue;

                if (!webSocketsEnabled)
                {
                    return;
                }

                // Binding runs on the thread pool because HttpListener.Start is synchronous; a
                // result of 0 means no port in the range could be bound.
                var portBindingResult = await Task.Run(() => FindAvailablePortAndBindListener()).ConfigureAwait(false);
                webSocketListenerPort = portBindingResult;

                if (webSocketListenerPort > 0)
                {
                    logger.Information("Listener on port: " + webSocketListenerPort);
                    this.AddinDataReceived += WebSocketConnectionManager_AddinDataReceived;
                    // 1 * 60000 gives the add-in one minute to complete its handshake before the
                    // buttons are disabled.
                    _ = InitializeCommunication(AddinDetectionWaitTimeInMin * 60000);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Error while setting up web socket server: " + e.Message);
            }
        }

        /// <summary>
        /// Broadcasts the current JWT to every open socket through SendLoginRequest.
        /// </summary>
        public async Task ShareLoginInformation()
        {
            //Send login details only when user is logged in
            if (!authenticationManager.LoggedIn)
            {
                return;
            }

            await SendLoginRequest().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns whether the request was written to the active workbook's socket. Call
        /// WaitForAddinSupportData before the reply can arrive, since the reply completes whatever
        /// completion source is current at that moment.
        /// </summary>
        public async Task<bool> RequestSupportInfoFromFunctionsAddin()
        {
            return await SendRequestToAddin(MessageType.SupportInfo);
        }

        public async Task RequestAddinToOpenCompanyData()
        {
            await SendRequestToAddin(MessageType.OpenCompanyData);
        }

        public async Task RequestAddinToOpenDashboardBuilder()
        {
            await SendRequestToAddin(MessageType.OpenDashboardBuilder);
        }

        public async Task RequestAddinToRecalculateCells()
        {
            await SendRequestToAddin(MessageType.RecalculateCells);
        }

        /// <summary>
        /// Sends a close frame to each open socket without awaiting it, then cancels the shared
        /// token, which ends the accept loop and every receive loop, and finally aborts the
        /// listener. The token source is created by ListenForWebSocketRequests, so this relies on
        /// the accept loop having started.
        /// </summary>
        public void StopListener()
        {
            if (listener != null)
            {
                foreach (var webSocket in webSockets.Values)
                {
                    if (webSocket != null && webSocket.State == WebSocketState.Open)
                    {
                        webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure,
                                              "Closure initiated because of addin shutdown",
                                              CancellationToken.None);
                    }
                }

                cancellationTokenSource!.Cancel();
                listener.Abort();
                listener.Close();
            }
        }

        /// <summary>
        /// Drops the workbook's name mapping, then removes and closes the socket registered under
        /// the id read from its custom XML data; workbooks without an id stop after the mapping is
        /// removed.
        /// </summary>
        public void HandleWorkbookClose(IWorkbook workbook)
        {
            AddinCommunicationIdentifiers.Remove(workbook.FullName);

            //When a workbook is closed, invoke a proper web socket closure
            // and reduce the dictionary's size
            var wbCommunicationId = workbook.GetCustomXMLData("CommunicationId");
            if (string.IsNullOrEmpty(wbCommunicationId))
            {
                return;
            }

            // FirstOrDefault on a key-value pair yields a default pair whose Value is null when no
            // entry has this key.
            var webSocket = webSockets.FirstOrDefault(socket => socket.Key == wbCommunicationId).Value;
            if (webSocket != null)
            {
                WebSocket? closedWebSocket;
                webSockets.TryRemove(wbCommunicationId, out closedWebSocket);
                if (webSocket.State == WebSocketState.Open)
                {
                    webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure,
                                          "Closure initiated because workbook was closed",
                                          CancellationToken.None);
                }
            }
        }

        /// <summary>
        /// Each call replaces the previous source, so a task obtained earlier is no longer
        /// completed by the handler.
        /// </summary>
        public Task<Message?> WaitForAddinSupportData()
        {
            messageTaskCompletionSource = new TaskCompletionSource<Message?>();
            return messageTaskCompletionSource.Task;
        }

        /// <summary>
        /// TrySetResult makes a second RetrieveToolkitData message a no-op once the current source
        /// has completed.
        /// </summary>
        public void WebSocketConnectionManager_AddinDataReceived(object? sender, Message message)
        {
            //Complete the tcs that was created when the support data request was sent.
            messageTaskCompletionSource!.TrySetResult(message);
        }

        /// <summary>
        /// Stops any earlier timer before replacing it, so only one detection countdown runs. The
        /// await lasts as long as the accept loop, and any failure there stops the listener.
        /// </summary>
        private async Task InitializeCommunication(int timerFrequencyInMilliseconds = AddinDetectionWaitTimeInMin * 60000)
        {
            try
            {
                functionsAddinCheckTimer?.Stop();

                //Set up timer to check whether functions addin is connected or not
                functionsAddinCheckTimer = new System.Timers.Timer(timerFrequencyInMilliseconds);
                // TimerElapsed stops the timer on the first tick, so the false result is reported
                // at most once per countdown.
                functionsAddinCheckTimer.Elapsed += TimerElapsed;
                functionsAddinCheckTimer.Start();

                await Task.Run(() => ListenForWebSocketRequests()).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                StopListener();
                logger.Error(e, "Error while initializing communication: " + e.Message);
            }
        }

        /// <summary>
        /// Called without await from the handshake handler while the semaphore is held. It marks
        /// detection, enables the buttons, stops the timer so TimerElapsed cannot later disable
        /// them, broadcasts the login if one exists, and subscribes to logout so the add-in is told
        /// when the user logs out.
        /// </summary>
        private async void HandleFunctionsAddinDetection()
        {
            try
            {
                functionsAddinDetected = true;
                EnableAddinButtons?.Invoke(this, true);

                functionsAddinCheckTimer!.Stop();

                if (authenticationManager.LoggedIn)
                {
                    await Task.Run(() => SendLoginRequest());
                }

                authenticationManager.authenticationService.LoggedOut += AuthenticationService_LoggedOut;
            }
            catch (Exception e)
            {
                logger.Error(e, "Error while handling Add-in Detection message: " + e.Message);
                return;
            }
        }

        /// <summary>
        /// SendLogoutRequest is not awaited; the outcome is logged inside EncryptAndSendMessage.
        /// </summary>
        private void AuthenticationService_LoggedOut(object? sender, EventArgs e)
        {
            SendLogoutRequest();
        }

        /// <summary>
        /// Runs only if no handshake stopped the timer within the detection window.
        /// </summary>
        private void TimerElapsed(Object? sender, System.Timers.ElapsedEventArgs e)
        {
            functionsAddinCheckTimer!.Stop();

            EnableAddinButtons?.Invoke(this, false);
            logger.Information("Functions addin not detected.");
        }

        /// <summary>
        /// Returns false at once if no listener is bound or listening. Otherwise it accepts
        /// requests until StopListener cancels the token, which surfaces as
        /// OperationCanceledException from Wait; every exit path returns false.
        /// </summary>
        private async Task<bool> ListenForWebSocketRequests()
        {
            if (listener == null || !listener.IsListening)
            {
                return false;
            }

            try
            {
                // This token source is also the one EncryptAndSendMessage and StopListener use, so
                // sending depends on this loop having started.
                cancellationTokenSource = new CancellationTokenSource();

                while (true)
                {
                    // Wait for the next request to come in
                    var listenerContextTask = listener.GetContextAsync();
                    // Blocks this thread-pool thread until a request arrives or the token is
                    // cancelled.
                    listenerContextTask.Wait(cancellationTokenSource.Token);

                    //This task is blocking and will wait forever until there is an incoming request
                    //or an operation cancellation request is sent
                    if (listenerContextTask.Result.Request.IsWebSocketRequest)
                    {
                        logger.Debug("Web socket request received");

                        //If a request has arrived, set up a websocket
                        var socketContext = await listenerContextTask.Result.AcceptWebSocketAsync(subProtocol: null);

                        //Since this task handles only one web socket at a time, using a concurrent dictionary
                        //is not necessary, but will be helpful when handling multiple websockets
                        var webSocket = socketContext.WebSocket;
                        // A newly accepted socket is not yet in the dictionary, so it gets its own
                        // receive loop; it is added to the dictionary only by a successful
                        // handshake.
                        if (!webSockets.Values.Contains(webSocket))
                        {
                            //Fire and forget the HandleWebSocketRequests call, 
                            //have to constantly keep listening for workbooks
                            _ = Task.Run(() => HandleWebSocketRequests(webSocket, cancellationTokenSource.Token)).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        logger.Information("Web socket connection failed");
                        // Plain HTTP requests are answered by closing the response and the loop
                        // waits for the next one.
                        listenerContextTask.Result.Response.Close();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                logger.Information("Listener stopped gracefully through cancellation Token");
            }
            catch (Exception e)
            {
                logger.Error("Exception occurred: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Reads frames into a 1024-byte buffer and appends them until EndOfMessage; a 2500-byte
        /// message takes three reads of 1024, 1024 and 452 bytes. The loop ends when the socket
        /// leaves the Open state or the token is cancelled. Other exceptions leave the loop and end
        /// the task.
        /// </summary>
        private async Task HandleWebSocketRequests(WebSocket ws, CancellationToken cancellationToken)
        {
            var receiveBuffer = new byte[1024];

            while (ws.State == WebSocketState.Open)
            {
                try
                {
                    using var messageStream = new System.IO.MemoryStream();
                    WebSocketReceiveResult result = await ws.ReceiveAsync(new ArraySegment<byte>(receiveBuffer), cancellationToken).ConfigureAwait(false);
                    messageStream.Write(receiveBuffer, 0, result.Count);
                    while (!result.EndOfMessage)
                    {
                        result = await ws.ReceiveAsync(new ArraySegment<byte>(receiveBuffer), cancellationToken).ConfigureAwait(false);
                        messageStream.Write(receiveBuffer, 0, result.Count);
                    }
                    var messageBytes = messageStream.ToArray();
                    // The rebuilt result reports the full message length rather than the last
                    // frame's count, so the handler decodes the whole message.
                    result = new WebSocketReceiveResult(messageBytes.Length, result.MessageType, true);

                    var message = Encoding.UTF8.GetString(messageBytes, 0, result.Count);
                    logger.Information($"Message received: ({result.MessageType})" + message);

                    // Only text messages are handled; binary messages are logged and ignored.
                    if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Text)
                    {
                        await HandleMessageFromFunctionsAddin(ws, result, messageBytes);
                    }
                    else if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                    {
                        // After a close frame is received the socket is no longer Open, so the
                        // outer loop stops after this step.
                        if (ws.State == WebSocketState.Open)
                        {
                            await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Closure initiated by functions addin", cancellationToken).ConfigureAwait(false);
                            logger.Information("Connection closed");
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    logger.Information("Operation cancelled through Cancellation Token");
                    break;
                }
            }
        }

        /// <summary>
        /// Treats a message as a handshake only if it parses as a Message with no unknown
        /// properties, has the detection request type, carries the expected detection code, and
        /// names a recorded CommunicationId. Every other message is decrypted with the instance key
        /// and dispatched by type; unknown types are ignored, and any failure, including a decrypt
        /// failure or a missing socket, is logged instead of thrown. The semaphore is released in
        /// finally on every path.
        /// </summary>
        private async Task HandleMessageFromFunctionsAddin(WebSocket ws, WebSocketReceiveResult result, byte[] receiveBuffer)
        {
            await asyncLock.WaitAsync();

            try
            {
                var message = Encoding.UTF8.GetString(receiveBuffer, 0, result.Count);

                var successfulToolkitConnection = TryParseJson(message, out var parsedMessage);
                if (successfulToolkitConnection && parsedMessage!.Type == MessageType.AddinDetectionConnectionRequest && parsedMessage.MessageContent.MessageString == AddinDetectionCode
                    && AddinCommunicationIdentifiers.ContainsValue(parsedMessage.MessageContent.CommunicationId))
                {
                    //Store websockets per workbook
                    this.webSockets[parsedMessage.MessageContent.CommunicationId!] = ws;

                    //Send encryption key to addin to initialize encrypted communication, only to the caller that
                    //names a CommunicationId this toolkit wrote into an open workbook.
                    //This is the only message that needs to be sent un-encrypted.
                    var content = new MessageContent()
                    {
                        EncryptionKey = encryptionKey,
                        MessageString = AddinDetectionCode,
                    };
                    var messageToSend = new Message(MessageType.AddinDetectionConnectionResponse, content);
                    // EncryptAndSendMessage skips encryption for this response type, since the
                    // add-in cannot decrypt anything before it has the key.
                    await EncryptAndSendMessage(messageToSend, ws);

                    //Functions Addin detected
                    HandleFunctionsAddinDetection();

                    return;
                }

                // The cast assumes DecryptJson returns a JSON token; a message that fails to
                // decrypt throws and is logged in the catch below.
                var decryptedMessage = ((JToken)EncryptionUtils.DecryptJson(encryptionKey, message)).ToObject<Message>();

                if (decryptedMessage != null)
                {
                    switch (decryptedMessage.Type)
                    {
                        case MessageType.LoginRequest:
                            {
                                if (!authenticationManager.LoggedIn)
                                {
                                    // Decrypts the same message again to read the JWT, giving the
                                    // same value as decryptedMessage; the login is applied only
                                    // when the toolkit is logged out.
                                    var jwt = ((JToken)EncryptionUtils.DecryptJson(encryptionKey, message)).ToObject<Message>()!.MessageContent.MessageString;
                                    authenticationManager.SilentLogin(jwt);
                                }
                            }
                            break;

                        case MessageType.LogoutRequest:
                            {
                                if (authenticationManager.LoggedIn)
                                {
                                    authenticationManager.ForceLogout();
                                }
                            }
                            break;

                        case MessageType.SupportInfo:
                            {
                                // The reply goes to the socket registered under the id named in
                                // the request, not to the active workbook's socket.
                                await SendSupportInfo(decryptedMessage.MessageContent.AttachLogs, decryptedMessage.MessageContent.CommunicationId!);
                            }
                            break;

                        case MessageType.RetrieveToolkitData:
                            {
                                AddinDataReceived?.Invoke(this, decryptedMessage);
                            }
                            break;

                        case MessageType.NewDataAvailable:
                            {
                                NewDataAvailable?.Invoke(this, true);
                            }
                            break;

                        case MessageType.NewDataNotAvailable:
                            {
                                NewDataAvailable?.Invoke(this, false);
                            }
                            break;

                        case MessageType.Heartbeat:
                            {
                                logger.Information("Workbook with CommunicationId " + decryptedMessage.MessageContent.CommunicationId + " pinged the server.");
                            }
                            break;
                    }
                }
            }

            catch (Exception e)
            {
                logger.Information("Exception occurred when trying to handle message from functions addin. Exception message: " + e.Message);
            }
            finally
            {
                asyncLock.Release();
            }
            return;
        }

        /// <summary>
        /// Passes a null socket because EncryptAndSendMessage broadcasts login and logout messages
        /// to every open socket and ignores the argument for them.
        /// </summary>
        private async Task SendLoginRequest()
        {
            var content = new MessageContent()
            {
                MessageString = authenticationManager.authenticationService.Jwt,
            };
            var message = new Message(MessageType.LoginRequest, content);

            await EncryptAndSendMessage(message, null);
        }

        private async Task SendLogoutRequest()
        {
            var content = new MessageContent();

            var message = new Message(MessageType.LogoutRequest, content);

            await EncryptAndSendMessage(message, null);
        }

        /// <summary>
        /// Targets the socket of the active workbook. If activeCommunicationId is null or has no
        /// registered socket, the dictionary indexer throws; the error is logged and rethrown to
        /// the caller. It returns false when the socket exists but is not open.
        /// </summary>
        private async Task<bool> SendRequestToAddin(MessageType messageType)
        {
            try
            {
                var content = new MessageContent()
                {
                    CommunicationId = activeCommunicationId,
                };
                var message = new Message(messageType, content);

                var ws = webSockets[activeCommunicationId!];
                var requestSent = await EncryptAndSendMessage(message, ws);

                return requestSent;
            }
            catch (Exception e)
            {
                logger.Information("Exception occurred when trying to send message to functions addin. Exception message: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Gathers details of the application's currently active workbook plus the add-in version
        /// and, when asked, the two most recent log files, and sends them as a RetrieveToolkitData
        /// message to the socket registered under communicationId.
        /// </summary>
        private async Task SendSupportInfo(bool attachLogs, string communicationId)
        {
            var supportFormInfo = ContactFormSupportInformation.GetWorkbookInformation(Globals.ThisAddIn.Application.ActiveWorkbook.FullName, true);

            var toolkitSupportInfo = new ToolkitSupportInfo
            {
                WorkbookInfo = supportFormInfo,
                Version = AddInVersionHelper.Version.ToString(),
            };


            if (attachLogs)
            {
                toolkitSupportInfo.LogFiles = GetMostRecentLogFilesAsBase64Strings().ToArray();
            }


            var content = new MessageContent() { ToolkitSupportInfo = toolkitSupportInfo };

            var message = new Message(MessageType.RetrieveToolkitData, content);

            var webSocket = webSockets[communicationId];

            await EncryptAndSendMessage(message, webSocket);
        }

        /// <summary>
        /// Encrypts and sends the message and returns a bool value indicating whether the message was successfully sent.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ws"></param>
        /// <returns></returns>
        private async Task<bool> EncryptAndSendMessage(Message message, WebSocket? ws)
        {
            bool messageSent = false;
            string messageString = JsonConvert.SerializeObject(message);
            try
            {
                if (message.Type != MessageType.AddinDetectionConnectionResponse)
                {
                    messageString = EncryptionUtils.EncryptJson(encryptionKey, messageString);
                }

                var encodedMessage = Encoding.UTF8.GetBytes(messageString);
                var messageBuffer = new ArraySegment<byte>(encodedMessage);

                if (message.Type == MessageType.LoginRequest || message.Type == MessageType.LogoutRequest)
                {
                    //Send to all websockets
                    foreach (var webSocket in webSockets.Values)
                    {
                        if (webSocket != null && webSocket.State == WebSocketState.Open)
                        {
                            // Uses the accept loop's token, so StopListener also cancels sends in
                            // progress.
                            await webSocket.SendAsync(messageBuffer, WebSocketMessageType.Text, true, cancellationTokenSource!.Token);
                            messageSent = true;
                        }
                    }
                }
                else
                {
                    // Send the reusable message
                    if (ws != null && ws.State == WebSocketState.Open)
                    {
                        await ws.SendAsync(messageBuffer, WebSocketMessageType.Text, true, cancellationTokenSource!.Token);
                        messageSent = true;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                logger.Information("Operation Cancelled through Cancellation Token Source");
            }
            catch (Exception e)
            {
                logger.Error(e, $"Error while trying to send message, message type : {message.Type} - {e.Message}");
            }

            return messageSent;
        }


        //Helper methods for utilizing web sockets
        /// <summary>
        /// Just a util function to convert the received json string into a Toolkit Message object
        /// </summary>
        /// <param name="inputStr"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private static bool TryParseJson(string inputStr, out Message? result)
        {
            bool success = true;

            var settings = new JsonSerializerSettings
            {
                Error = (sender, args) =>
                {
                    success = false;
                    args.ErrorContext.Handled = true;
                },
                MissingMemberHandling = MissingMemberHandling.Error

            };
            result = JsonConvert.DeserializeObject<Message>(inputStr, settings);
            return success;
        }

        /// <summary>
        /// Sixteen random bytes encode to a 24-character Base64 string, the last two characters
        /// being padding.
        /// </summary>
        private static string GenerateKey()
        {
            using (var cryptoServiceProvider = new RNGCryptoServiceProvider())
            {
                byte[] key = new byte[16];
                cryptoServiceProvider.GetBytes(key);
                return Convert.ToBase64String(key);
            }
        }

        /// <summary>
        /// Picks the two files in the add-in logging folder with the latest access time and returns
        /// each as Base64 text with its file name; fewer files give a shorter list.
        /// </summary>
        private List<FileWithOriginalName> GetMostRecentLogFilesAsBase64Strings()
        {
            var logFolderPath = WellKnownPaths.AddInLoggingFolderPath;
            var dirInfo = new System.IO.DirectoryInfo(logFolderPath);
            var logFilesToSend = dirInfo.GetFiles().OrderByDescending(f => f.LastAccessTime).Take(2);

            var result = new List<FileWithOriginalName>();

            foreach (var file in logFilesToSend)
            {
                // FileShare.ReadWrite lets a file still open for writing elsewhere be read here.
                using (var stream = new System.IO.FileStream(logFolderPath + "/" + file.Name, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    var byteData = new byte[stream.Length];
                    stream.Read(byteData, 0, (int)stream.Length);
                    result.Add(new FileWithOriginalName(Convert.ToBase64String(byteData), file.Name));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the existing port if one is already bound. Otherwise it tries 20 consecutive
        /// ports, 55000 to 55019 in production and 55100 to 55119 elsewhere, with a fresh listener
        /// per attempt. If every port fails, the listener is cleared and 0 is returned, which
        /// SetUpWebSocketServer treats as no server.
        /// </summary>
        private int FindAvailablePortAndBindListener()
        {
            if (this.webSocketListenerPort > 0)
            {
                return this.webSocketListenerPort;
            }

            int randomStartingPort = 55000;
            if (Properties.Resources.Environment != Utilities.Environments.PRODUCTION)
            {
                randomStartingPort = 55100;
            }

            for (int port = randomStartingPort, numAttempts = 0; numAttempts < 20; port++, numAttempts++)
            {
                listener = new HttpListener();
                listener.Prefixes.Add($"http://localhost:{port}/");

                try
                {
                    listener.Start();
                    return port;
                }
                catch (Exception e)
                {
                    logger.Information($"Exception occurred when trying to bind listener at port {port}. Exception message: {e.Message}");
                    continue;
                }
            }

            //if successful, return available port, else return 0
            listener = null;
            return 0;
        }

        /// <summary>
        /// Only when a workbook is given and addinsConnected is true does it assign or confirm a
        /// CommunicationId. With no stored id it creates one, writes it to the custom XML data and
        /// evaluates a formula in a cell well past the used range, then clears it; with an id
        /// already recorded under another name it treats the workbook as a copy and replaces the
        /// id; otherwise it keeps the stored id. In every case it then sets the active id from the
        /// mapping, whose indexer throws if the name was never recorded.
        /// </summary>
        public void InitializeAddinCommunication(string workbookName, bool addinsConnected, IWorkbook? workbook = null)
        {
            //This code section is for persisting the web sockets connection between workbooks,
            //to clear custom XML Data from cells at reopening
            string communicationId;

            if (workbook is not null && addinsConnected)
            {
                communicationId = workbook.GetCustomXMLData("CommunicationId");

                //Check if workbookname is not in communication ids dictionary and
                //the communication id has already been used.
                //If yes, it means from a cloned workbook, so set new communication id
                var workbookAlreadyTracked = AddinCommunicationIdentifiers.Any(kv => kv.Value == communicationId && kv.Key != workbookName);

                if (string.IsNullOrEmpty(communicationId))
                {
                    communicationId = Guid.NewGuid().ToString();
                    workbook.AddCustomXMLData("CommunicationId", communicationId);

                    // Add WebSocket identifier to the last cell of the active sheet
                    var firstSheet = workbook.GetWorksheet(workbook.Application.ActiveWindow.ActiveSheet.Name);
                    var downloadCell = firstSheet.GetLastCell();
                    // The offset keeps the cell clear of existing data, as in the LastCellOffset
                    // example.
                    var cellToSet = firstSheet.GetCell(downloadCell.Row + LastCellOffset, downloadCell.Column + LastCellOffset);
                    // White text while the formula is present; ClearDravovoFormulasCell restores
                    // black once it is cleared.
                    cellToSet.FontColor = System.Drawing.Color.White;

                    //DRAVOVO_INTERNAL is loaded only when staging environment and development is running
                    var dravovoWorkbook = "DRAVOVO";
                    // Only the staging and development environment values switch the formula to
                    // the internal workbook name; any other value keeps the default.
                    switch (Properties.Resources.Environment)
                    {
                        case "staging":
                        case "development":
                            dravovoWorkbook = "DRAVOVO_INTERNAL";
                            break;

                        default:
                            break;
                    }

                    cellToSet.Formula = $"={dravovoWorkbook}.CD(\"\", \"\", \"\")";
                    //Calculate the cell
                    cellToSet.Calculate();
                    ClearDravovoFormulasCell(cellToSet);
                }
                else if (workbookAlreadyTracked)
                {
                    //Remove earlier Communication Id and add a new one since it's a clone workbook.
                    workbook.RemoveCustomXMLData("CommunicationId");

                    communicationId = Guid.NewGuid().ToString();
                    workbook.AddCustomXMLData("CommunicationId", communicationId);
                }
                AddinCommunicationIdentifiers[workbookName] = communicationId;
            }

            activeCommunicationId = AddinCommunicationIdentifiers![workbookName];
        }

        /// <summary>
        /// A null cell is ignored; otherwise the formula is cleared and the font is set back to
        /// black.
        /// </summary>
        private void ClearDravovoFormulasCell(IRange? cell)
        {
            if (cell != null)
            {
                cell.Formula = "";
                cell.FontColor = System.Drawing.Color.Black;
            }
        }

        /// <summary>
        /// The first value says whether the workbook name has a recorded CommunicationId, the
        /// second whether a socket has completed the handshake for that id; a recorded workbook
        /// whose add-in has not connected yields (true, false).
        /// </summary>
        public (bool checkPointTracked, bool checkPointValid) IsAddinCommunicationInitializedForWorkbook(string workbookName)
        {
            return AddinCommunicationIdentifiers.ContainsKey(workbookName) ? (true, webSockets.ContainsKey(AddinCommunicationIdentifiers[workbookName])) : (false, false);
        }

    }
}
