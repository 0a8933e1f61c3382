/*
 * Connects a client to a server over TCP and turns each public call into an encoded request, a
 * wait for a transport acknowledgement, and then a wait for a typed response. The constructor
 * reads settings from an XML file next to the assembly and starts a background receiver thread.
 * That thread reconnects after five seconds whenever something fails, splits incoming data into
 * acknowledgement frames and message frames, and either completes waiting callers or raises
 * session and chat notification events. Callers and the receiver share state through two
 * dictionaries, each behind its own lock: acknowledgement events keyed by frame ID, and pending
 * responses keyed by message ID. File contents move over FTP, while the TCP channel carries only
 * the requests that describe them.
 */
using System;
using System.Net;

using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Xml.XPath;
using System.Xml;
using System.Reflection;
using System.Runtime.CompilerServices;

using Zaldaro.BasicServicesModel;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.SurveyServices.BinaryProtocol.Messages;

using FtpWebRequest = OpenNETCF.Net.Ftp.FtpWebRequest;

namespace Zaldaro.BasicServices.Proxy.Socket
{
    public partial class ZaldaroSocketServiceProxy : ISessionProxy, IChatProxy, IFileTransferProxy, IProxyInformation
    {
        /// <summary>
        /// Sets the starting size of the receive buffer and the chunk size used to copy file data.
        /// The receive buffer grows by this amount each time it fills.
        /// </summary>
        const int MREBufferLength = 1024;
        /// <summary>
        /// Pause before the receiver thread retries after a failed connect, a negative read count
        /// or any receive error.
        /// </summary>
        private const int ReconnectionAttemptDelayMsec = 5000;

        /// <summary>
        /// Device identifier passed into every outgoing frame. The constructor replaces it with the
        /// configured DeviceID or with the random default.
        /// </summary>
        protected uint _DeviceID = 1;
        uint _DefaultDeviceID;

        string _ServerAddress;
        int _ServerPort;
        int _AckTimeout;
        int _ResponseTimeout;

        TcpClient _TcpClient;

        object _MREIDLocker = new object();
        /// <summary>
        /// Last frame ID handed out by GetNextMreID; guarded by _MREIDLocker.
        /// </summary>
        short _MreID;

        Thread _ReceiverThread;

        MREStream _MREInStream;

        /// <summary>
        /// Acknowledgement events keyed by frame ID. A sender registers its entry before writing,
        /// so an acknowledgement that arrives early still finds it, and WaitAck removes the entry
        /// afterwards.
        /// </summary>
        Dictionary<short, ManualResetEvent> _WaitingAcks = new Dictionary<short, ManualResetEvent>();
        object _WaitingAcksLocker = new object();
        /// <summary>
        /// Calls still waiting for a response, keyed by the MsgID of the request. The receiver
        /// completes an entry when a response with a matching ReferenceMsgID arrives.
        /// </summary>
        Dictionary<ushort, Response> _PendingResponse = new Dictionary<ushort, Response>();
        object _PendingMessagesLocker = new object();

        string _FtpAddress;
        string _FtpUsername;
        string _FtpPassword;

        NetworkStream _NetworkStream;
        /// <summary>
        /// Cached result of the first successful address lookup. Connect reuses it, so the name is
        /// resolved at most once per instance.
        /// </summary>
        IPAddress _ServerIPAddress;
        /// <summary>
        /// Serialises writes to the network stream so that frames from concurrent callers are not
        /// interleaved.
        /// </summary>
        object _StreamLocker = new object();
        /// <summary>
        /// Held by EnsureConnected so that the receiver thread and callers never connect at the
        /// same time.
        /// </summary>
        object _ConnectionLocker = new object();

        SessionNotificationDelegate _SessionNotification;
        ChatNotificationDelegate _ChatNotification;

        /// <summary>
        /// One-shot rendezvous between a calling thread and the receiver. Either Arrived overload
        /// stores a result and sets the event, and Wait then returns the message or rethrows the
        /// exception. If both overloads are called, Wait prefers the exception.
        /// </summary>
        class Response
        {
            ManualResetEvent _Event;

            ZaldaroMessage _ResponseMessage;
            Exception _ResponseException;

            ZaldaroMessage _SourceMsg;
            public ZaldaroMessage SourceMsg { get { return _SourceMsg; } }

            public Response(ZaldaroMessage SourceMsg)
            {
                _Event = new ManualResetEvent(false);
                _SourceMsg = SourceMsg;
            }

            /// <summary>
            /// Blocks for at most millisecondsTimeout. A missed deadline throws TimeoutException
            /// naming the request type; otherwise a stored exception is rethrown on the waiting
            /// thread before any message is returned.
            /// </summary>
            public ZaldaroMessage Wait(int millisecondsTimeout)
            {
                if (!_Event.WaitOne(millisecondsTimeout, false))
                    throw new TimeoutException("Timeout waiting response for message " + _SourceMsg.GetType().Name );

                if (_ResponseException != null)
                    throw _ResponseException;

                return _ResponseMessage;
            }

            public void Arrived(Exception ex)
            {
                _ResponseException = ex;
                _Event.Set();
            }

            public void Arrived(ZaldaroMessage ResponseMessage)
            {
                _ResponseMessage = ResponseMessage;
                _Event.Set();
            }

        }

        /// <summary>
        /// Stream wrapper that forwards reads, writes, seeking and length calls to the wrapped
        /// stream.
        /// </summary>
        class StreamWithTrace : Stream
        {
            Stream _st;

            public StreamWithTrace(Stream st)
            {
                _st = st;
            }

            public override bool CanRead
            {
                get { return _st.CanRead; }
            }

            public override bool CanSeek
            {
                get { return _st.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return _st.CanWrite; }
            }

            public override void Flush()
            {
                _st.Flush();
            }

            public override long Length
            {
                get { return _st.Length; }
            }

            public override long Position
            {
                get { return _st.Position; }
                set { _st.Position = value; }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return _st.Read(buffer, offset, count);
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return _st.Seek(offset, origin);
            }

            public override void SetLength(long value)
            {
                _st.SetLength(value);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                for (int i = 0; i < count; i++)
                {
                }

                _st.Write(buffer, offset, count);
            }
        }

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used.
        /// </summary>
        static ZaldaroSocketServiceProxy()
        {
            Initializer.Initialize();
        }

        public ZaldaroSocketServiceProxy()
        {
            // The fallback device ID is drawn from 0 up to Int32.MaxValue - 1 by a clock-seeded
            // generator, so it differs between constructions.
            Random r = new Random((int)DateTime.Now.Ticks);
            _DefaultDeviceID = (uint)r.Next(0, Int32.MaxValue);
        
            // GetConfigFile is virtual and is called during construction, so an override in a
            // derived class runs before that class's own constructor body.
            string ConfigFile = GetConfigFile();

            var config = LoadConfig(ConfigFile);

            // A missing key throws KeyNotFoundException, and a non-numeric port or timeout throws
            // FormatException. Either way construction fails and no receiver thread starts.
            _ServerAddress = config["ServerAddress"];
            _ServerPort = Int32.Parse(config["ServerPort"]);
            _AckTimeout = Int32.Parse(config["AckTimeout"]);
            _ResponseTimeout = Int32.Parse(config["ResponseTimeout"]);

            _FtpAddress = config["FtpAddress"];
            _FtpUsername = config["FtpUsername"];
            _FtpPassword = config["FtpPassword"];

            // Both FTP values pass through Crypto.DecodeFrom64 once here, and the results are used
            // for every FTP request.
            _FtpUsername = Crypto.DecodeFrom64(_FtpUsername);
            _FtpPassword = Crypto.DecodeFrom64(_FtpPassword);
            
            // A DeviceID that is missing, negative or not a number falls back to the random
            // default instead of failing construction.
            try
            {
                if (config.ContainsKey("DeviceID"))
                    _DeviceID = uint.Parse(config["DeviceID"]);
                else
                    _DeviceID = _DefaultDeviceID;
            }
            catch
            {
                _DeviceID = _DefaultDeviceID;
            }

            // The background flag lets the process exit while this thread is still blocked in a
            // read. The thread starts last, so every setting is in place before its first connect.
            _ReceiverThread = new Thread(MREReceiveThread);
            _ReceiverThread.IsBackground = true;

            _ReceiverThread.Start();
        }

        /// <summary>
        /// Builds the settings path by appending ".config" to the assembly's own file name. For
        /// example, a CodeBase ending in Proxy.dll gives Proxy.dll.config in the same directory.
        /// </summary>
        public virtual string GetConfigFile()
        {
            string ThisAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            string ThisAssemblyName = Path.GetFileName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            string ConfigFile = Path.Combine(ThisAssemblyPath, ThisAssemblyName) + ".config";
            return ConfigFile;
        }

        /// <summary>
        /// Collects key/value pairs from every appSettings element, in document order.
        /// </summary>
        private Dictionary<string, string> LoadConfig(string ConfigFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(ConfigFile);

            XmlNodeList appsettings = doc.GetElementsByTagName("appSettings");
            Dictionary<string, string> config = new Dictionary<string, string>();

            foreach (XmlNode settings in appsettings)
            {
                foreach (XmlNode n in settings.ChildNodes)
                {
                    // Nodes without key or value attributes throw here and are skipped. A repeated
                    // key makes Add throw too, so the first occurrence of a key wins.
                    try
                    {
                        if (n is XmlComment) continue;
                        config.Add(n.Attributes["key"].Value, n.Attributes["value"].Value);
                    }
                    catch
                    {
                    }
                }
            }

            return config;
        }

        #region ID Management

        /// <summary>
        /// Returns 1 on the first call. In the default unchecked context the value wraps from 32767
        /// to -32768 and keeps counting.
        /// </summary>
        protected short GetNextMreID()
        {
            lock (_MREIDLocker)
            {
                _MreID++;
                return _MreID;
            }
        }


        #endregion

        #region TCP/Receive Managemente

        /// <summary>
        /// Make sure sockets are connected ... Connect if neededed
        /// </summary>
        protected void EnsureConnected()
        {
            lock (_ConnectionLocker)
            {
                try
                {
                    // GetStream throws once the client is no longer connected, which sends control
                    // to Disconnect and then a fresh Connect. A live client returns at once.
                    if (_TcpClient != null && _TcpClient.GetStream() != null)
                        return;
                }
                catch
                {
                    Disconnect();
                }
             

                try
                {
                    Connect();
                }
                catch
                {
                    // A half-built connection is torn down before the error reaches the caller, so
                    // the next call starts again from a null client.
                    Disconnect();
                    throw;
                }
            }
        }

        private void Connect()
        {
            if (_ServerIPAddress == null)
            {
                bool HandledAsIPAddress = false;
                // A value that is not a literal address and does not end in ".com" makes
                // IPAddress.Parse fail silently, and the DNS path below runs instead.
                if (_ServerAddress.EndsWith(".com"))
                {
                    //è sicuramente un dns  non un IP ... saltiamo la conversione
                }
                else
                {
                    try
                    {
                        _ServerIPAddress = IPAddress.Parse(_ServerAddress);
                        HandledAsIPAddress = true;
                    }
                    catch { }
                }

                if (!HandledAsIPAddress)
                {
                    IPHostEntry dnsEntry = null;
                    try
                    {
                        dnsEntry = Dns.GetHostEntry(_ServerAddress);
                    }
                    catch (Exception ex)
                    {
                        throw new ZaldaroClientException(60001, "Cannot resolve server IP.", ex);
                    }
                    if (dnsEntry == null)
                        throw new ZaldaroClientException(60001, "Impossible to resolve server IP.");
                    // Only the first address returned by DNS is tried; an empty list throws
                    // IndexOutOfRangeException here.
                    _ServerIPAddress = dnsEntry.AddressList[0];
                }
            }

            _TcpClient = new TcpClient();
            _TcpClient.Connect(_ServerIPAddress, _ServerPort);

            _NetworkStream = _TcpClient.GetStream();

            // The receiver reads through _MREInStream, so it is replaced together with the socket
            // on every connection.
            _MREInStream = new MREStream(_NetworkStream);
        }

        private void Disconnect()
        {
            if (_TcpClient != null)
            {
                try
                {
                    _TcpClient.Close();
                }
                catch { }
            }

            // Nulling the client makes the next EnsureConnected call reconnect.
            _TcpClient = null;

            if (_MREInStream != null)
            {
                try
                {
                    _MREInStream.Close();
                }
                catch { }
            }

            _MREInStream = null;
        }

        /// <summary>
        /// Interprets one complete frame starting at StartIndex. The first byte selects the kind of
        /// frame, and any value other than the two tested ones is ignored.
        /// </summary>
        private void DecodeReceivedData(byte[] MREInBuffer, int StartIndex)
        {
            if (MREInBuffer[StartIndex] == 65)
            {
                // The reference frame ID is stored with its high byte first, so the bytes are
                // swapped before BitConverter reads them. On a little-endian host, 0x01 at offset
                // 13 and 0x02 at offset 14 give 0x0102, which is ID 258.
                byte[] b = new byte[2];

                b[1] = MREInBuffer[StartIndex + 13];
                b[0] = MREInBuffer[StartIndex + 14];
                short ReferenceMREID = BitConverter.ToInt16(b, 0);

                // GetAck returns the event the sender registered, or creates and stores one when
                // none is waiting, so an acknowledgement for an unknown ID does not throw.
                ManualResetEvent ev = GetAck(ReferenceMREID);

                ev.Set();
                return;
            }

            if (MREInBuffer[StartIndex] == 71)
            {
                // The payload length also comes high byte first, from offsets 14 and 15, and the
                // payload starts at offset 16. A frame at StartIndex 0 with length 0x0020 yields
                // bytes 16 to 47.
                int Length = BitConverter.ToUInt16(new byte[] { MREInBuffer[StartIndex + 15], MREInBuffer[StartIndex + 14] }, 0);
                MemoryStream payload = new MemoryStream(MREInBuffer, StartIndex + 16, Length);

                ZaldaroMessageDecoder decoder = new ZaldaroMessageDecoder(payload);
                decoder.Decode();

                // Only the first decoder error is reported. The exception propagates to the
                // receive loop, which drops the connection.
                if (decoder.Errors.Count > 0)
                    throw new Exception("Decoder errors : " + decoder.Errors[0].Message + " ...");

                // Handling moves to the thread pool so the receiver can go back to reading at
                // once. Messages from separate frames may therefore be handled concurrently and
                // out of arrival order.
                ThreadPool.QueueUserWorkItem( delegate(object state) {
                ManageReceivedMessages(decoder.LoggedMessages);
                });
            }
        }


        /// <summary>
        /// Routes each decoded message: responses complete a waiting call, notifications go to
        /// ManageNotification, and any other message is ignored.
        /// </summary>
        private void ManageReceivedMessages(ZaldaroMessage[] Messages)
        {
            foreach (ZaldaroMessage Message in Messages)
            {
                if (Message is ZaldaroResponse)
                {
                    ZaldaroResponse ar = (ZaldaroResponse)Message;

                    Response r;
                    lock (_PendingMessagesLocker)
                    {
                        // A response whose request is no longer pending, for example because its
                        // caller already timed out, is dropped.
                        if (!_PendingResponse.TryGetValue(ar.ReferenceMsgID, out r))
                            continue;
                    }

                    // The Response is completed outside the lock. An exception response makes the
                    // caller's Wait rethrow the carried exception.
                    if (Message is ExceptionResponse || Message is ZaldaroExceptionResponse)
                    {
                        ExceptionResponse er = (ExceptionResponse)Message;
                        r.Arrived(er.Exception);
                    }
                    else
                    {
                        r.Arrived(Message);
                    }
                }
                else if (Message is ZaldaroNotification)
                {
                    ManageNotification((ZaldaroNotification)Message);
                }
            }
        }

        /// <summary>
        /// Translates protocol notifications into the model's notification types and raises the
        /// matching event. It returns false for types it does not handle, so an override can call
        /// the base and handle the rest.
        /// </summary>
        protected virtual bool ManageNotification(ZaldaroNotification notif)
        {
            if (notif is ChatMsgNotification)
            {
                ChatMsgNotification ChatMsg = (ChatMsgNotification)notif;

                ChatMessageNotification chatNotification = GetChatMessageNotification(ChatMsg);

                // With no subscriber, the notification is still consumed and true is returned.
                if (_ChatNotification != null)
                    _ChatNotification(chatNotification);

                return true;
            }

            if (notif is UserOnlineNotification)
            {
                UserOnlineNotification UserOnlineNotification = (UserOnlineNotification)notif;

                UserStatusNotification userStatusNotification = new UserStatusNotification();
                userStatusNotification.SessionInformation = UserOnlineNotification.SessionInformation;
                userStatusNotification.Online = UserOnlineNotification.Logged;

                userStatusNotification.Timestamp = UserOnlineNotification.Timestamp;
                userStatusNotification.UTCTimestamp = UserOnlineNotification.UTCTimestamp;

                if (_SessionNotification != null)
                    _SessionNotification(userStatusNotification);

                return true;
            }

            if (notif is ChatClosedNotification)
            {
                ChatClosedNotification ChClosedNotification = (ChatClosedNotification)notif;

                ChatCloseNotification cn = new ChatCloseNotification();
                cn.ChatID = ChClosedNotification.ChatID;
                cn.Timestamp = ChClosedNotification.Timestamp;
                cn.UTCTimestamp = ChClosedNotification.UTCTimestamp;

                if (_ChatNotification != null)
                    _ChatNotification(cn);

                return true;
            }

            // The protocol type and the model type share the name UserChatStatusNotification, so
            // the protocol type is written with its full namespace.
            if (notif is Zaldaro.BasicServices.BinaryProtocol.Messages.UserChatStatusNotification)
            {
                Zaldaro.BasicServices.BinaryProtocol.Messages.UserChatStatusNotification ChStatusNotification = (Zaldaro.BasicServices.BinaryProtocol.Messages.UserChatStatusNotification)notif;

                UserChatStatusNotification cn = new UserChatStatusNotification();
                cn.ChatID = ChStatusNotification.ChatID;
                cn.Timestamp = ChStatusNotification.Timestamp;
                cn.UserLogin = ChStatusNotification.UserLogin;
                cn.Joined = ChStatusNotification.Joined;
                cn.UTCTimestamp = ChStatusNotification.UTCTimestamp;

                if (_ChatNotification != null)
                    _ChatNotification(cn);

                return true;
            }


            return false;
        }

        /// <summary>
        /// Copies the fields shared by live chat notifications and stored unread messages, so both
        /// paths produce the same model type.
        /// </summary>
        private static ChatMessageNotification GetChatMessageNotification(ChatMsgNotification Notify)
        {
            ChatMessageNotification chatNotification = new ChatMessageNotification();
            chatNotification.MsgID = Notify.MsgID;
            chatNotification.Msg = Notify.Msg;
            chatNotification.ChatID = Notify.ChatID;
            chatNotification.Attendants = Notify.Attendants;
            chatNotification.Timestamp = Notify.Timestamp;
            chatNotification.UTCTimestamp = Notify.UTCTimestamp;
            return chatNotification;
        }
        #endregion

        #region Application level protocol

        /// <summary>
        /// Receiver loop that never returns. It connects, reads into a buffer that grows as needed
        /// and decodes each completed frame. On any failure it drops the connection and retries
        /// after ReconnectionAttemptDelayMsec.
        /// </summary>
        private void MREReceiveThread()
        {
            byte[] MREInBuffer = new byte[MREBufferLength];
            int StartIndex = 0;

            while (true)
            {
                try
                {
                    // A failure here means the server could not be reached; the loop sleeps and
                    // tries again instead of ending.
                    EnsureConnected();
                }
                catch
                {
                    Thread.Sleep(ReconnectionAttemptDelayMsec);
                    continue;
                }
                try
                {
                    // Each read appends after the bytes already gathered for the current frame.
                    int Length = _MREInStream.Read(MREInBuffer, StartIndex, MREInBuffer.Length - StartIndex);
                    // A negative count is treated as a closed connection.
                    if (Length < 0)
                    {
                        Disconnect();
                        Thread.Sleep(ReconnectionAttemptDelayMsec);
                        continue;
                    }

                    // Once a frame is complete, the buffer is decoded from index 0 and the next
                    // frame overwrites it.
                    if (_MREInStream.EndReaded)
                    {
                        StartIndex = 0;
                        DecodeReceivedData(MREInBuffer, 0);
                    }
                    else
                    {
                        StartIndex += Length;

                        // Growth keeps room for the next read. With the initial 1024-byte buffer,
                        // an incomplete frame that fills it gives StartIndex 1024 and a new
                        // 2048-byte buffer holding the same bytes. The buffer never shrinks.
                        if (StartIndex >= MREInBuffer.Length)
                        {
                            byte[] NewBuffer = new byte[StartIndex + MREBufferLength];
                            Array.Copy(MREInBuffer, NewBuffer, MREInBuffer.Length);
                            MREInBuffer = NewBuffer;
                        }
                    }
                    continue;
                }
                catch (Exception ex) when (!(ex is ThreadAbortException)) // an abort ends the thread: no connection to renew
                {
                    // Any partial frame is discarded, because a new connection starts a new byte
                    // stream.
                    StartIndex = 0;
                    Disconnect();
                    Thread.Sleep(ReconnectionAttemptDelayMsec);
                }
            }
        }
        #endregion

        #region Synchronous calls to async events

        /// <summary>
        /// Returns the event for a frame ID, creating and storing it on first use. Senders register
        /// before writing and the receiver looks up on arrival, so whichever side comes first
        /// creates the entry.
        /// </summary>
        protected ManualResetEvent GetAck(short MreID)
        {
            ManualResetEvent Event;

            lock (_WaitingAcksLocker)
            {
                if (!_WaitingAcks.TryGetValue(MreID, out Event))
                {
                    Event = new ManualResetEvent(false);
                    _WaitingAcks[MreID] = Event;
                }
            }

            return Event;
        }

        /// <summary>
        /// Waits for the receiver to set the acknowledgement event and turns a timeout into
        /// ZaldaroCommunicationTimeoutException. The entry is removed in every case, so IDs can be
        /// reused after wrap-around.
        /// </summary>
        protected void WaitAck(ManualResetEvent Event, short MreID, int millisecondsTimeout)
        {
            try
            {
                if (!Event.WaitOne(millisecondsTimeout, false))
                    throw new ZaldaroCommunicationTimeoutException(new TimeoutException("Timeout receiving ACK for MRE with ID " + MreID));
            }
            finally
            {
                lock (_WaitingAcksLocker)
                {
                    _WaitingAcks.Remove(MreID);
                }
            }
        }


        /// <summary>
        /// Normalises any exception for callers. Zaldaro exceptions are mapped by code, a
        /// TimeoutException becomes a communication timeout, and anything else becomes a
        /// ZaldaroException with code -1 and the original message.
        /// </summary>
        protected ZaldaroException GetZaldaroException(Exception ex)
        {
            ZaldaroException mEx;
            if (ex is ZaldaroException)
                mEx = GetTypedZaldaroException((ZaldaroException)ex);
            else
                if (ex is TimeoutException)
                    mEx = new ZaldaroCommunicationTimeoutException(ex);
                else
                    mEx = new ZaldaroException(-1, ex.Message);

            return mEx;
        }

        /// <summary>
        /// Picks a subclass from the error code. For example, 1500 gives ParameterException, 20050
        /// gives SaleForceAccessException, and 12000 matches no range and stays a plain
        /// ZaldaroException. Codes from 10000 to 11999 all give SessionException.
        /// </summary>
        protected virtual ZaldaroException GetTypedZaldaroException(ZaldaroException ex)
        {
            if (ex.Code == -2)
                return new NotLoggedException();

            if (ex.Code == -3)
                return new SessionTerminatedException();

            if (ex.Code >= 0 && ex.Code <= 999)
                return new ServerInternalErrorException(ex.Code, ex.Message, ex.DetailedMessage);

            if (ex.Code >= 1000 && ex.Code <= 1999)
                return new ParameterException(ex.Code, ex.Message, ex.DetailedMessage);

            if (ex.Code >= 10000 && ex.Code <= 10999)
                return new SessionException(ex.Code, ex.Message, ex.DetailedMessage);

            if (ex.Code >= 11000 && ex.Code <= 11999)
                return new SessionException(ex.Code, ex.Message, ex.DetailedMessage);

            if (ex.Code >= 20000 && ex.Code <= 20099)
                return new SaleForceAccessException(ex.Code, ex.Message, ex.DetailedMessage);

            if (ex.Code >= 20100 && ex.Code <= 20999)
                return new SaleForceOperationException(ex.Code, ex.Message, ex.DetailedMessage);

            return new ZaldaroException(ex.Code, ex.Message, ex.DetailedMessage);
        }

        /// <summary>
        /// Writes one message as a frame and waits for its transport acknowledgement only, not for
        /// a response.
        /// </summary>
        private void Sendmessage(ZaldaroMessage Message)
        {
            EnsureConnected();

            short MreID = GetNextMreID();
            // Registered before the write, so an acknowledgement that arrives before this thread
            // resumes is not lost.
            ManualResetEvent Ack = GetAck(MreID);

            try
            {
                lock (_StreamLocker)
                {
                    // The frame is encoded and flushed while the lock is held, so no other
                    // caller's bytes land inside it.
                    using (MREGenericStream mresw = new MREGenericStream(MreID, _DeviceID, true, _NetworkStream))
                    {
                        ZaldaroMessageEncoder.Encode(Message, mresw);
                        mresw.Flush();
                    }
                }
            }
            catch
            {
                // can't send ! cancel receive of ack ...
                lock (_WaitingAcksLocker)
                {
                    _WaitingAcks.Remove(MreID);
                }
                throw;
            }

            // Throws ZaldaroCommunicationTimeoutException if no acknowledgement arrives within
            // _AckTimeout milliseconds.
            WaitAck(Ack, MreID, _AckTimeout);
        }

        /// <summary>
        /// Sends a request and returns its response as T. The acknowledgement timeout and the
        /// response timeout apply one after the other, so the total wait can reach their sum.
        /// </summary>
        protected T Sendmessage<T>(ZaldaroMessage Message) where T : ZaldaroMessage
        {
            Response r = new Response(Message);

            lock (_PendingMessagesLocker)
            {
                // Registered before sending, so a response that arrives before the send returns
                // still finds its waiter. A second request with the same MsgID replaces this
                // entry.
                _PendingResponse[Message.MsgID] = r;
            }

            try
            {
                Sendmessage(Message);

                return WaitResponse<T>(r, _ResponseTimeout);

            }
            finally
            {
                // Removed on success, timeout and error alike, so a late response finds nothing
                // and is dropped.
                lock (_PendingMessagesLocker)
                {
                    _PendingResponse.Remove(Message.MsgID);
                }
            }
        }
        #endregion

        #region Session management
        public event SessionNotificationDelegate OnSessionNotification
        {
            // Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
            // calls do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _SessionNotification += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _SessionNotification -= value;
            }
        }

        /// <summary>
        /// Returns the session ID and user details carried by the login response.
        /// </summary>
        public LoginInfo PerformLogin(string Username, string Password, ServiceType RequestedServiceType, bool DisconnectExistingSession)
        {
            LoginResponse lr = Sendmessage<LoginResponse>(new LoginRequest(3, Username, Password, RequestedServiceType, DisconnectExistingSession));

            return new LoginInfo
            {
                SessionID = lr.ID,
                UserInformation = lr.UserInformation
            };
        }

        public void PerformLogout(ulong SessionID)
        {
            Sendmessage<EmptyResponse>(new LogoutRequest(SessionID));
        }

  

        public void SendSessionHeartbeat(ulong SessionID)
        {
            Sendmessage<EmptyResponse>(new KeepAliveRequest(SessionID));
        }

        public UserInfo[] GetUsersInfo(ulong SessionID)
        {
            UserInfoResponse ir = Sendmessage<UserInfoResponse>(new UsersInfoRequest(SessionID));
            return ir.UsersInfo;
        }

        public CompanyInfo GetCompanyInformation(ulong SessionID)
        {
            GetCompanyInfoResponse cir = Sendmessage<GetCompanyInfoResponse>(new GetCompanyInfoRequest(SessionID)); //The default CompanyInfoType is to be compatible with old server
            return cir.CompanyInformation;
        }

        public CompanyInfoEx GetCompanyInformationEx(ulong SessionID)
        {
            GetCompanyInfoResponse cir = Sendmessage<GetCompanyInfoResponse>(new GetCompanyInfoRequest(SessionID, (byte)CompanyInfoType.CompanyInfo_v2));
            return cir.CompanyInformation as CompanyInfoEx; //new OK ... but null for old server
        }


        /// <summary>
        /// Both quota values come from a single round trip.
        /// </summary>
        public void GetStorageInformation(ulong SessionID, out ulong TotalQuota, out ulong UsedQuota)
        {
            GetStorageInfoResponse resp = Sendmessage<GetStorageInfoResponse>(new GetStorageInfoRequest(SessionID));
            TotalQuota = resp.TotalQuota;
            UsedQuota = resp.UsedQuota;
        }

        public Zaldaro.BasicServicesModel.SDKMode GetSDKMode(ulong SessionID, string ip)
        {
            SDKModeResponse resp = Sendmessage<SDKModeResponse>(new SDKModeRequest(SessionID, ip));
            return resp.Mode;
        }

        #endregion

        #region BasicChat

        public event ChatNotificationDelegate OnChatNotification
        {
            // Locks on the instance like the session event, so handler lists change one at a time.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _ChatNotification += value;

            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _ChatNotification -= value;
            }
        }

        public ulong CreateChat(ulong SessionID, string[] Attendants)
        {
            CreateChatResponse ccr = Sendmessage<CreateChatResponse>(new CreateChatRequest(SessionID, Attendants));
            return ccr.ID;
        }

        public ulong Say(ulong SessionID, ulong ChatID, string Msg)
        {

            ChatMsgResponse r = Sendmessage<ChatMsgResponse>(new ChatMsgRequest(SessionID, ChatID, Msg));

            return r.ID;
        }

        public void MarkMsgAsRead(ulong SessionID, ulong MessageID)
        {
            Sendmessage<EmptyResponse>(new ChatMsgMarkAsReadRequest(SessionID, MessageID));
        }

        /// <summary>
        /// The count travels in the response's ID field. The cast keeps its low 32 bits in the
        /// default unchecked context.
        /// </summary>
        public uint GetUnreadChatMsgCount(ulong SessionID)
        {
            GetUnreadChatMsgCountResponse r = Sendmessage<GetUnreadChatMsgCountResponse>(new GetUnreadChatMsgCountRequest(SessionID));
            return (uint)r.ID;
        }

        /// <summary>
        /// An empty message list gives an empty array, and the order follows the response.
        /// </summary>
        public ChatMessageNotification[] GetUnreadChatMessages(ulong SessionID)
        {

            GetUnreadChatMessagesResponse resp = Sendmessage<GetUnreadChatMessagesResponse>(new GetUnreadChatMessagesRequest(SessionID));

            ChatMessageNotification[] result = new ChatMessageNotification[resp.Messages.Length];

            for (int i = 0; i < resp.Messages.Length; i++)
            {
                result[i] = GetChatMessageNotification(resp.Messages[i]);
            }

            return result;
        }

        public void LeaveChat(ulong SessionID, ulong ChatID)
        {

            Sendmessage<EmptyResponse>(new LeaveChatRequest(SessionID, ChatID));
        }

        #endregion

        #region FileTransfer

        /// <summary>
        /// Sends the bytes of every file in one FTP upload, one after another in array order. It
        /// then sends a request that names that upload, lists each file's name and length in the
        /// same order, and adds the destination inboxes.
        /// </summary>
        public void UploadFiles(ulong SessionID, ZaldaroFile[] Files, Inbox[] DestinationInboxes)
        {
            // The remote name combines the session ID and the UTC time to the second, such as 42_
            // followed by fourteen digits and _up.bin. Two uploads from one session within the
            // same second get the same name.
            string UploadDataDst = string.Format("{0}_{1}_up.bin", SessionID, DateTime.UtcNow.ToString("yyyyMMddHHmmss"));

            UploadFilesRequest ufreq = new UploadFilesRequest(SessionID, UploadDataDst);

            string FTPUri = string.Format("ftp://{0}/{1}", _FtpAddress, UploadDataDst);

            FtpWebRequest ftpreq = new FtpWebRequest(new Uri(FTPUri));
            ftpreq.Method = WebRequestMethods.Ftp.UploadFile;

            ftpreq.Credentials = new NetworkCredential(_FtpUsername, _FtpPassword);

            byte[] FileBuffer = new byte[MREBufferLength];
            int Count;

            // The control request is sent only after this using block has closed the FTP stream.
            using (Stream st = ftpreq.GetRequestStream())
            {
                foreach (ZaldaroFile f in Files)
                {
                    while ((Count = f.FileStream.Read(FileBuffer, 0, FileBuffer.Length)) > 0)
                        st.Write(FileBuffer, 0, Count);

                    ufreq.AddFile(f.Name, (ulong)f.FileStream.Length);
                }
            }

            foreach (var i in DestinationInboxes)
            {
                ufreq.AddInbox(i.ID);
            }

          
            Sendmessage<EmptyResponse>(ufreq);
        }

        /// <summary>
        /// Uploads a single file the same way as UploadFiles and describes it with a
        /// DumpUploadRequest carrying the dump type. No inboxes are added.
        /// </summary>
        public void UploadTechInfo(ulong SessionID, ZaldaroFile file, DumpType dumpType)
        {
            string UploadDataDst = string.Format("{0}_{1}_up.bin", SessionID, DateTime.UtcNow.ToString("yyyyMMddHHmmss"));

            DumpUploadRequest ufreq = new DumpUploadRequest(SessionID, UploadDataDst, "", dumpType);

            string FTPUri = string.Format("ftp://{0}/{1}", _FtpAddress, UploadDataDst);

            FtpWebRequest ftpreq = new FtpWebRequest(new Uri(FTPUri));
            ftpreq.Method = WebRequestMethods.Ftp.UploadFile;

            ftpreq.Credentials = new NetworkCredential(_FtpUsername, _FtpPassword);

            byte[] FileBuffer = new byte[MREBufferLength];
            int Count;

            using (Stream st = ftpreq.GetRequestStream())
            {
                while ((Count = file.FileStream.Read(FileBuffer, 0, FileBuffer.Length)) > 0)
                    st.Write(FileBuffer, 0, Count);

                ufreq.AddFile(file.Name, (ulong)file.FileStream.Length);
            }

            Sendmessage<EmptyResponse>(ufreq);
        }


        public ZaldaroFileInfo[] ListFiles(ulong SessionID, Inbox Inbox)
        {
            // The returned array is the one carried by the response, unchanged.
            ListFileResponse ldr = Sendmessage<ListFileResponse>(new ListFileRequest(3, SessionID, Inbox.ID));

            return ldr.Files;
        }

        /// <summary>
        /// Asks the server for the FTP name and size of the file, then opens the download. The
        /// returned file reads from the FTP response stream.
        /// </summary>
        public ZaldaroFile DownloadFile(ulong SessionID, ulong FileID)
        {
            DownloadFileResponse dr = Sendmessage<DownloadFileResponse>(new DownloadFileRequest(SessionID, FileID));

            string FTPUri = string.Format("ftp://{0}/{1}", _FtpAddress, dr.FtpFileName);

            FtpWebRequest ftpreq = new FtpWebRequest(new Uri(FTPUri));
            ftpreq.Credentials = new NetworkCredential(_FtpUsername, _FtpPassword);
            ftpreq.Method = WebRequestMethods.Ftp.DownloadFile;
         
            WebResponse ftpresp = ftpreq.GetResponse();

            return new FTPZaldaroFile(ftpresp, (long)dr.FileSize, dr.FileName);
        }
  
        #endregion

        public virtual string GetProxyType()
        {
            return "Socket Basic";
        }

        /// <summary>
        /// Keeps the WebResponse alongside its response stream, so the response object stays
        /// referenced as long as the file.
        /// </summary>
        private class FTPZaldaroFile : ZaldaroFile
        {
            WebResponse _WebResponse;

            public FTPZaldaroFile(WebResponse WebResponse, long length, string FileName)
                : base(WebResponse.GetResponseStream(), length, FileName)
            {
                _WebResponse = WebResponse;
            }
        }


        #region IProxyInformation Members

        /// <summary>
        /// Returns the configured address as written in the settings, not the resolved IP.
        /// </summary>
        public string GetServerName()
        {

            string s = string.Empty;

            try
            {
                s = _ServerAddress;
            }
            catch (Exception ex)
            {
                s = ex.Message;
            }

            return s;
        }
        #endregion
    }

}
