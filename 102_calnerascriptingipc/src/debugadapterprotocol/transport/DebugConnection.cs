/*
 * Carries debug adapter protocol messages over a TCP client using two background threads: a send
 * thread drains a queue, serializes each message to JSON and prefixes a Content-Length header, and
 * a receive thread reassembles framed messages from the socket and turns them into objects with
 * ProtocolMessageConverter. Callers queue requests with Send or SendAsync, and each request gets a
 * sequence number. SendAsync also registers a promise under that number, which the receive thread
 * completes when a response with a matching request_seq arrives; all other messages go out through
 * ReceivedMessage. Any thread failure or end of stream calls SignalStop, which ends both loops.
 * The last thread to exit runs Close, which cancels outstanding promises and raises Closed, and
 * Start must be called before any message flows.
 */
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace calnera.scripting.ipc.debugadapterprotocol.transport
{
    /// <summary>
    /// Instances are single-use: Close disposes the queue and closes the socket, so a new
    /// connection needs a new instance.
    /// </summary>
    internal class DebugConnection
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DebugConnection));

        /// <summary> Fired when our send/recv threads are ready, it is not fired on calling SendAsync() </summary>
        public event EventHandler Started;
        /// <summary> Fired when any thread is closing (e.g. because connection was closed or problems occurred) </summary>
        public event EventHandler Closed;
        /// <summary> Fired when a non-response message is received (e.g. an event or request) </summary>
        public event EventHandler<ProtocolMessage> ReceivedMessage;
        /// <summary> Fired when a detected error causes the closing of the connection (no error, regular closing of the connection by us or the other side) </summary>
        public event EventHandler<Exception> DetectedError;
        
        private readonly System.Net.Sockets.TcpClient connection;
        /// <summary>
        /// Unbounded queue filled by Send and SendAsync from any thread and consumed only by the
        /// send thread; CompleteAdding in SignalStop ends that consumer loop.
        /// </summary>
        private readonly BlockingCollection<ProtocolMessage> sendQueue = new BlockingCollection<ProtocolMessage>();
        /// <summary>
        /// Promises keyed by request seq: SendAsync adds them, the receive thread removes and
        /// completes them on a matching response, and Close cancels whatever is left.
        /// </summary>
        private readonly ConcurrentDictionary<int, TaskCompletionSource<Response>> waitingForResponses = new ConcurrentDictionary<int, TaskCompletionSource<Response>>();
        
        /// <summary>
        /// Set to 2 before either thread starts, so only the last ThreadDone sees 0 and runs Close.
        /// </summary>
        private int runningThreads;
        /// <summary>
        /// Reaches 2 once both threads have entered their bodies, which is the moment Started
        /// fires.
        /// </summary>
        private int threadsSuccessfullyStarted;

        //>0: shutdown initiated
        private volatile int stopping;
        
        //seq, increment (wrapping around, not using 0)
        private int nextSequ;

        /// <summary> A connection that accepts debug adapter protocol messages. </summary>
        public DebugConnection(System.Net.Sockets.TcpClient connection)
        {
            // A null client is rejected here so the threads and Close can use it without checks.
            this.connection = connection ?? throw new ArgumentNullException();
        }

        /// <summary> Start send/recv threads. </summary>
        public void Start()
        {
            if (0 != threadsSuccessfullyStarted) throw new InvalidOperationException("cannot start more than once");

            try
            {
                // Both increments happen before either thread starts, so a thread that exits at
                // once cannot drop the count to 0 and run Close while the other is still being
                // started.
                Interlocked.Increment(ref runningThreads);
                Interlocked.Increment(ref runningThreads);

                var receiveThread = new Thread(ReceiveThread)
                {
                    IsBackground = true,
                    Name = "IPCDbgRcv",
                };
                var senderThread = new Thread(SendThread)
                {
                    IsBackground = true,
                    Name = "IPCDbgSnd",
                };

                //if any of these fails, we eventually abort
                receiveThread.Start();
                senderThread.Start();
            }
            catch (Exception ex)
            {
                Log.Error("Start problem", ex);
                // Setting stopping directly makes any later SignalStop do nothing, so Close here
                // does the cleanup itself and the exception then goes back to the caller.
                Interlocked.Exchange(ref stopping, 1);
                Close();

                throw;
            }

            //we do not wait untils the two threads running, but simply assume they are up a little later...
            //because we move on to the next protocol step (e.g. sending launch request)
            //and wait for the response, which is the more foolproof way than to poll threadsSuccessfullyStarted here
            //(think of a connection being lost in Start())
        }

        /// <summary> Transmits the given request body without waiting for a response. </summary>
        /// <typeparam name="T"> The request message type are determined via the name of the type (note: these need to be unique) </typeparam>
        public void Send<T>(T requestBody) where T : RequestBody
        {
            // No promise is registered, so a response to this request finds no waiting entry and
            // is raised through ReceivedMessage instead.
            Request<T> request = new Request<T>
            {
                seq = GetNextSequ(),
                command = requestBody.CommandForSending,
                arguments = requestBody,
            };

            // BlockingCollection.Add throws after CompleteAdding or disposal, so sending after a
            // stop fails in the caller.
            sendQueue.Add(request);
        }

        /// <summary> Transmits the given request body and returns a promise for the response. </summary>
        /// <typeparam name="T"> The request message type are determined via the name of the type (note: these need to be unique) </typeparam>
        public Task<Response> SendAsync<T>(T requestBody, TaskCreationOptions options = TaskCreationOptions.None) where T : RequestBody
        {
            // SetResult is called on the receive thread, so continuations of the returned task may
            // run there unless an option such as RunContinuationsAsynchronously is passed.
            TaskCompletionSource<Response> responsePromise = new TaskCompletionSource<Response>(options);

            int sequ = GetNextSequ();
            // The promise is registered before the request is queued, so a fast response cannot
            // arrive before there is an entry to complete.
            if (!waitingForResponses.TryAdd(sequ, responsePromise))
            {
                throw new InvalidOperationException("sequ already in use");
            }

            try
            {
                Request<T> request = new Request<T>
                {
                    seq = sequ,
                    command = requestBody.CommandForSending,
                    arguments = requestBody,
                };
                sendQueue.Add(request);
            }
            catch (Exception)
            {
                // Undoes the registration when queuing fails, for example after a stop, so no
                // promise is left that nothing will ever complete.
                if (waitingForResponses.TryRemove(sequ, out var removedPromise) && !ReferenceEquals(removedPromise, responsePromise))
                {
                    //very unlikely, the other caller would have to use up the exact sequence number
                    removedPromise.SetException(new TaskCanceledException("cancelled by failed start of same seq"));
                }

                throw;
            }

            // The task completes with any Response, successful or not, and it is cancelled if the
            // connection closes first.
            return responsePromise.Task;
        }

        /// <summary> Transmits the given request body and returns a promise for the response, or throws if the response is not success. </summary>
        /// <typeparam name="T"> The request message type are determined via the name of the type (note: these need to be unique) </typeparam>
        public async Task<Response> SendAsyncGenericResponseForceSuccess<T>(T requestBody) where T : RequestBody
        {
            Response res = await SendAsync(requestBody);

            // A response with success false becomes an exception that names the command; its
            // message and body are not inspected.
            if (!res.success)
            {
                throw new DebugConnectionException(requestBody.CommandForSending + " not successfull");
            }

            return res;
        }

        /// <summary>
        /// Indicates that the other end will probably close the connection soon. While this is true any problems that
        /// happen while sending and receiving are logged bu not reported in DetectedError (because this should be a
        /// regular situation)
        /// </summary>
        public void ExpectDisconnect()
        {
            Log.Debug("Expecting disconnect any time soon, not reporting exceptions for that");
            // Both worker threads read this flag and then treat a send or receive failure as a
            // normal end, returning without raising DetectedError.
            expectDisconnect = true;
        }

        /// <summary> Transmits the given request body and returns a promise for the response, or throws if the response is not success. </summary>
        /// <typeparam name="T"> The request message type are determined via the name of the type (note: these need to be unique) </typeparam>
        /// <typeparam name="TResponse"> the response body type (note: the class must be publicly accessible) </typeparam>
        public async Task<TResponse> SendAsyncForceSuccess<T, TResponse>(T requestBody) where T : RequestBody<TResponse> where TResponse : ResponseBody
        {
            Response res = await SendAsync(requestBody);

            if (!res.success)
            {
                throw new DebugConnectionException(requestBody.CommandForSending + " not successfull");
            }

            // The converter builds a Response<TResponse> only when the response's command maps to
            // a request type deriving directly from RequestBody<TResponse>; otherwise a plain
            // Response arrives and this check fails.
            if (res is Response<TResponse> successfulres)
            {
                // A successful response without a body is also treated as an error.
                if (successfulres.body == null)
                {
                    throw new DebugConnectionException(requestBody.CommandForSending + " response successful but null body");
                }

                return successfulres.body;
            }

            throw new DebugConnectionException(requestBody.CommandForSending + " response not as expected");
        }

        public void CancelConnection()
        {
            // This only requests the stop; cleanup and the Closed event follow once both worker
            // threads have exited.
            SignalStop();
        }

        private void SendThread()
        {
            try
            {
                // Counts toward the two starts needed before Started is raised.
                ThreadStarted();

                //idle in here until something to send
                foreach (ProtocolMessage message in sendQueue.GetConsumingEnumerable())
                {
                    Log.DebugFormat("sending {0}", message);

                    // Json.NET writes public fields and readable properties, so the computed type
                    // property appears in the output, while CommandForSending is left out by its
                    // JsonIgnore attribute.
                    string jsonString = JsonConvert.SerializeObject(message);

                    byte[] jsonBytes = Encoding.UTF8.GetBytes(jsonString);
                    // Content-Length counts UTF-8 bytes, not characters, so text with non-ASCII
                    // characters still gets the right length; the blank line ends the header.
                    byte[] header = Encoding.ASCII.GetBytes($"Content-Length: {jsonBytes.Length}\r\n\r\n");

                    try
                    {
                        //assuing this can block on the network, but that is ok
                        connection.Client.Send(header);
                        connection.Client.Send(jsonBytes);
                    }
                    catch
                    {
                        // Once ExpectDisconnect has been called, a socket failure ends this thread
                        // quietly instead of reaching ThreadCaughtException.
                        if (expectDisconnect)
                        {
                            Log.Debug("SendThread: closed connection detected");
                            return;
                        }
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // A serialization or socket failure stops the whole connection and is reported
                // through DetectedError.
                ThreadCaughtException(ex);
                //no further processing normally...
            }
            finally
            {
                // Runs on every exit path, including the quiet returns, so the thread count always
                // drops.
                ThreadDone();
            }
        }

        private void ReceiveThread()
        {
            try
            {
                ThreadStarted();

                // A single converter serves every message on this thread; its state is reset
                // before each deserialization.
                ProtocolMessageConverter converter = new ProtocolMessageConverter(DAPMessages.GetMessages());

                const int DefaultBufferSize = 4096;
                // Starting size of the header buffer; ReceiveOneMessage may swap in a larger one
                // through its ref parameter.
                byte[] headerData = new byte[DefaultBufferSize];
                
                // Holds bytes of the next message that were already read past the end of the
                // current one, and carries them across loop iterations.
                ArraySegment<byte>? remainingHeaderDataFromBefore = null;

                while (true)
                {
                    string jsonString;
                    try
                    {
                        // A false return means the peer closed the stream partway through a
                        // message, and SignalStop has already been called.
                        if (!ReceiveOneMessage(ref headerData, ref remainingHeaderDataFromBefore, out jsonString))
                        {
                            Log.Debug("ReceiveThread: connection got closed by client");
                            return;
                        }
                    }
                    catch
                    {
                        if (expectDisconnect)
                        {
                            Log.Debug("ReceiveThread: closed connection detected");
                            return;
                        }
                        throw;
                    }

                    // A Content-Length of 0 yields an empty string, which is skipped instead of
                    // being parsed.
                    if (string.IsNullOrWhiteSpace(jsonString))
                    {
                        Log.DebugFormat("ignoring empty message");
                        continue;
                    }

                    // Without this reset, the converter's done flag from the previous message
                    // would stop it from handling this top-level object.
                    converter.Reset();

                    ProtocolMessage msg;
                    try
                    {
                        msg = JsonConvert.DeserializeObject<ProtocolMessage>(jsonString, converter);
                    }
                    catch (Exception)
                    {
                        Log.ErrorFormat("JSON decoding error for {0}", jsonString);
                        // Rethrowing ends the receive thread, so malformed JSON closes the
                        // connection.
                        throw;
                    }

                    Log.DebugFormat("received {0}", msg);
                    // An exact base type means the converter found no specific type for the
                    // command or event, so the raw JSON is logged to show what was dropped.
                    if ((msg.GetType() == typeof(EventBase)) || (msg.GetType() == typeof(Response))) 
                    { 
                        Log.DebugFormat("received json: {0}", jsonString);
                    }

                    // A response completes a promise only if its request_seq is still registered;
                    // responses to Send, or ones arriving after cancellation, go to
                    // ReceivedMessage like events and requests.
                    if (msg is Response res && waitingForResponses.TryRemove(res.request_seq, out var promise))
                    {
                        promise.SetResult(res);
                    }
                    else
                    {
                        OnReceivedNonResponse(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while decoding JSON or reading the socket end up here and stop the
                // connection.
                ThreadCaughtException(ex);
                //no further processing normally...                
            }
            finally
            {
                ThreadDone();
            }
        }

        private int GetNextSequ()
        {
            // Interlocked.Increment wraps from int.MaxValue to int.MinValue; when the shared
            // counter lands on 0 it is bumped once more, so the next caller gets 1.
            int val = Interlocked.Increment(ref nextSequ);
            if (val == 0)
            {
                Interlocked.Increment(ref nextSequ);
            }
            return val;
        }

        /// <summary>
        /// Reads one framed message. It first gathers bytes until the blank line that ends the
        /// header, then reads exactly Content-Length bytes of body. Bytes beyond the body that
        /// arrived along with the header are handed back through remainingHeaderDataFromBefore for
        /// the next call.
        /// </summary>
        private bool ReceiveOneMessage(ref byte[] headerData, ref ArraySegment<byte>? remainingHeaderDataFromBefore, out string contentString)
        {
            int headerUsedAmount = 0;

            //in some cases, we already have received one or more bytes of our header from a previous reading operation
            if (remainingHeaderDataFromBefore is ArraySegment<byte> remainingHeaderData)
            {
                //in this part of our code we need the buffer larger than the header to fit, usually we would start with full size of our buffer
                headerUsedAmount = remainingHeaderData.Count;
                // The carried-over bytes must fit into the buffer before they are copied to its
                // start.
                if (headerUsedAmount > headerData.Length)
                {
                    headerData = new byte[remainingHeaderData.Count];
                }

                Buffer.BlockCopy(remainingHeaderData.Array, remainingHeaderData.Offset, headerData, 0, headerUsedAmount);
                // The leftover is used once; it is cleared so the next call begins with an empty
                // buffer unless this call sets it again.
                remainingHeaderDataFromBefore = null;
            }

            //this loop can be used in the beginning and depth of the communcation to get the full header data
            int headerLength = 0;
            while (true)
            {
                //find end of header - if already received
                int endOfHeaderPos = IndexOfSubArray<byte>(headerData, headerUsedAmount, endofHeader);
                if (endOfHeaderPos != -1)
                {
                    //found full header
                    headerLength = endOfHeaderPos + endofHeader.Length;
                    break;
                }

                // Doubling the buffer (4096, 8192, ...) lets a header of any size be read; the old
                // bytes are copied to the front of the new buffer.
                if (headerUsedAmount == headerData.Length)
                {
                    //full buffer but not reached end of header, need larger buffer
                    var newData = new byte[headerData.Length * 2];
                    headerData.CopyTo(newData, 0);
                    headerData = newData;
                }
                // Reads only into the unused tail of the buffer, and blocks until data arrives or
                // the socket is closed.
                int receivedBytesNow = connection.Client.Receive(headerData, headerUsedAmount, headerData.Length - headerUsedAmount, System.Net.Sockets.SocketFlags.None);
                // A Receive that returns zero bytes means the peer has shut down its side.
                if (receivedBytesNow == 0)
                {
                    //connection closed, and in the middle of header - not expected
                    SignalStop();
                    contentString = null;
                    return false;
                }
                else
                {
                    headerUsedAmount += receivedBytesNow;
                }
            }

            //now parse header (parse byte array to text, split lines, extract length)
            int contentLength = ParseHeaderForContentLenght(headerData, headerLength);

            //prepare buffers for reading rest of data
            byte[] completeJsonData = new byte[contentLength];
            int completeJsonDataUsedAmount = 0;
            // Bytes read past the header belong to the body or to the next message. For example,
            // with 30 bytes read, headerLength 22 and contentLength 5 there are 8 extra bytes: 5
            // fill the body, and the 3 starting at offset 27 are kept for the next call.
            int bytesReceivedForJson = headerUsedAmount - headerLength;
            if (bytesReceivedForJson > 0)
            {
                //json start was already pulled into our string
                if (bytesReceivedForJson > contentLength)
                {
                    //we read some bytes of next message
                    Buffer.BlockCopy(headerData, headerLength, completeJsonData, 0, contentLength);
                    completeJsonDataUsedAmount = contentLength;

                    //now save beginning of next message for next read operation
                    remainingHeaderDataFromBefore = new ArraySegment<byte>(headerData, headerLength + contentLength, bytesReceivedForJson - contentLength);
                }
                else
                {
                    //read head is still simple with us, copy all bytes from header starting with json part
                    Buffer.BlockCopy(headerData, headerLength, completeJsonData, 0, bytesReceivedForJson);
                    completeJsonDataUsedAmount = bytesReceivedForJson;
                }
            }

            //read remaining json (or all if no bytes were received yet for json part...)
            while (completeJsonDataUsedAmount < completeJsonData.Length)
            {
                // Reads straight into the body buffer until exactly contentLength bytes are
                // present; a zero-length body skips this loop.
                int receivedBytesJsonNow = connection.Client.Receive(completeJsonData, completeJsonDataUsedAmount, completeJsonData.Length - completeJsonDataUsedAmount, System.Net.Sockets.SocketFlags.None);
                if (receivedBytesJsonNow == 0)
                {
                    //connection closed, and in the middle of json - not expected
                    SignalStop();
                    contentString = null;
                    return false;
                }
                else
                {
                    completeJsonDataUsedAmount += receivedBytesJsonNow;
                }
            }
            
            // The body is decoded as UTF-8, the same encoding used when sending.
            contentString = Encoding.UTF8.GetString(completeJsonData);
            return true;
        }

        /// <summary>
        /// Takes the header without its closing blank line, splits it into lines and returns the
        /// first "Content-Length: " value that parses as an int; lines before that one are only
        /// logged.
        /// </summary>
        private static int ParseHeaderForContentLenght(byte[] headerData, int lengthOfHeader)
        {
            int? contentLength = null;
            string headerString = Encoding.ASCII.GetString(headerData, 0, lengthOfHeader - endofHeader.Length);
            foreach (string line in headerString.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // int.TryParse rejects values outside the int range, so an oversized length counts
                // as missing and throws below.
                if (line.StartsWith(ContentLengthHeader) && int.TryParse(line.Substring(ContentLengthHeader.Length), out int parsedContentLength))
                {
                    contentLength = parsedContentLength;
                    break;
                }
                else
                {
                    Log.DebugFormat("Unexpected header line: {0}", line);
                }
            }

            if (!contentLength.HasValue)
            {
                throw new DebugConnectionException("invalid header: '" + headerString + '\'');
            }

            int contentLengthVal = contentLength.Value;
            // Negative values parse but cannot size a buffer, so they are rejected here.
            if (contentLengthVal < 0)
            {
                throw new DebugConnectionException($"invalid content length {contentLengthVal} in header: '{headerString}'");
            }

            return contentLengthVal;
        }

        private static bool IsSubArrayEqual<T>(T[] source, T[] subarrayToFind, int offsetInSource) where T : System.IEquatable<T>
        {
            // This check also bounds the loop below, so it never reads past the end of source.
            if (subarrayToFind.Length > source.Length - offsetInSource)
            {
                //array we are testing has fewer elements than reference array, so it is quite simple
                return false;
            }
            for (int i = 0; i < subarrayToFind.Length; i++)
            {
                // offsetInSource is a local copy, so advancing it does not affect the caller.
                if (!source[offsetInSource++].Equals(subarrayToFind[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private static int IndexOfSubArray<T>(T[] source, int validInSource, T[] subarrayToFind) where T : System.IEquatable<T>
        {
            //optimized version of IndexOf() from framework, limiting to validDataSource
            if (validInSource > source.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            // lastpos is one past the last start index where the pattern still fits within the
            // valid bytes. With 22 valid bytes and a 4-byte pattern, starts 0 to 18 are tried;
            // with fewer than 4 valid bytes, none are.
            for (int compare = 0, lastpos = validInSource - subarrayToFind.Length + 1; compare < lastpos; compare++)
            {
                if (IsSubArrayEqual<T>(source, subarrayToFind, compare))
                {
                    return compare;
                }
            }
            return -1;
        }

        private void ThreadStarted()
        {
            // Only the second thread to arrive raises Started, so it fires once both loops are
            // running.
            if (2 == Interlocked.Increment(ref threadsSuccessfullyStarted))
            {
                OnStarted();
            }
        }

        private void ThreadCaughtException(Exception ex)
        {
            // Only the log text differs; failures during a stop are expected, such as the socket
            // read failing after SignalStop closed it.
            if (stopping == 0)
            {
                Log.Info("DebugConnection problem, stopping", ex);
            }
            else
            {
                Log.Info("DebugConnection problem while stopping", ex);
            }

            SignalStop();
            // Raised whether or not a stop was already under way.
            OnDetectedError(ex);
        }

        private void ThreadDone()
        {
            // The last thread to exit does the cleanup, so Close runs once after both loops have
            // ended.
            if (0 == Interlocked.Decrement(ref runningThreads))
            {
                Close();
            }
        }

        private void OnStarted()
        {
            try
            {
                // Handler exceptions are caught and logged so they cannot kill the worker thread
                // that raised the event.
                Started?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Warn("Issue in event handler for Started", ex);
            }
        }

        private void OnReceivedNonResponse(ProtocolMessage msg)
        {
            try
            {
                // Runs on the receive thread, so a slow handler delays reading every later
                // message, responses included.
                ReceivedMessage?.Invoke(this, msg);
            }
            catch (Exception ex)
            {
                Log.Warn("Issue in event handler for msg", ex);
            }
        }

        private void OnDetectedError(Exception ex)
        {
            try
            {
                DetectedError?.Invoke(this, ex);
            }
            catch (Exception ex2)
            {
                Log.Error("Internal problem", ex2);
            }
        }

        /// <summary>  Causes send thread and recv thread abortion/exit - techically just a request for abortion </summary>
        private void SignalStop()
        {
            // Only the first caller flips stopping from 0 to 1, so the queue and the socket are
            // shut down once even when both threads and CancelConnection call this at the same
            // time.
            if (0 == Interlocked.CompareExchange(ref stopping, 1, 0))
            {
                try
                {
                    // Lets the send thread's consuming loop finish once the queued items are used
                    // up, and makes later Add calls throw.
                    sendQueue.CompleteAdding();
                }
                catch (Exception ex)
                {
                    //can be caused be a disposed sendQueue
                    Log.Info("Stop problem with CompleteAdding", ex);
                }
                try
                {
                    // Closing the socket makes a blocked Receive on the receive thread fail, which
                    // ends that loop.
                    connection.Client.Close();
                }
                catch (Exception ex)
                {
                    //can be caused be a closed connection
                    Log.Info("Stop found an already closed connection", ex);
                }
            }
        }

        private void Close()
        {
            try
            {
                // Closes the client itself, whereas SignalStop closed only its underlying socket.
                connection.Close();
            }
            catch (Exception ex)
            {
                Log.Debug("Shutdown issue with closing the connection", ex);
            }

            // Cancelling each pending promise makes callers awaiting SendAsync see a cancelled
            // task instead of waiting forever.
            while (waitingForResponses.Count > 0)
            {
                //remove all waiting promises for responses...
                int sequ = waitingForResponses.Keys.FirstOrDefault();
                if (waitingForResponses.TryRemove(sequ, out var promise))
                {
                    try
                    {
                        promise.SetCanceled();
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("Shutdown issue with canceling requests", ex);
                    }
                }
            }

            try
            {
                // The queue is disposed only after both threads have stopped using it; any later
                // Send then throws.
                sendQueue.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error("Issue in Close", ex);
            }

            try
            {
                this.Closed?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Error("Shutdown issue with Closed event", ex);
            }
        }

        //see https://microsoft.github.io/debug-adapter-protocol/overview#base-protocol
        private static readonly byte[] endofHeader = Encoding.ASCII.GetBytes("\r\n\r\n");
        /// <summary>
        /// Header lines are compared against this prefix, trailing space included.
        /// </summary>
        private const string ContentLengthHeader = "Content-Length: ";
        /// <summary>
        /// Written from caller threads and read by both worker threads.
        /// </summary>
        private volatile bool expectDisconnect;
    }

    /// <summary> Thrown to indicate we receive invalid data (not following the perceived spec) - means we give up on the current open connection without sending valueable error messages. (only used internally) </summary>
    [Serializable]
    internal class DebugConnectionException : Exception
    {
        public DebugConnectionException()
        {
        }

        public DebugConnectionException(string message) : base(message)
        {
        }

        public DebugConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that lets this [Serializable] exception be rebuilt from
        /// SerializationInfo.
        /// </summary>
        protected DebugConnectionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
