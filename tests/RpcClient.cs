/*
 * Creates a loopback TCP pair in the test process and hands the server end to a BaseServiceProxy.
 * A background thread reads the client end and files each incoming frame either as an answer,
 * keyed by its time, or as a push. Call writes a framed request and blocks until the answer with
 * the same time arrives, while WaitPush and Pushed search the pushes. Filing and lookups both
 * happen under the instance lock, and the reader pulses waiters after every frame so they check
 * again.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ProtoBuf;
using zaldaro_enterprise;
using zaldaro_service;

namespace ZaldaroBackend.Tests
{
    /// <summary>
    /// A local client of the Enterprise RPC: a BaseServiceProxy on a real TCP connection, as
    /// TCPServerThread creates it, and the client side writing and reading length-prefixed ProtoCommands.
    /// </summary>
    sealed class RpcClient : IDisposable
    {
        /// <summary>
        /// Static, so request times stay distinct across every RpcClient in the process; the first
        /// Call sends time 1.
        /// </summary>
        static long _LastTime;

        readonly TcpClient _Client;
        readonly NetworkStream _Stream;
        readonly Thread _Reader;
        readonly Dictionary<long, ZaldaroCommand> _Responses = new Dictionary<long, ZaldaroCommand>();
        readonly List<ZaldaroCommand> _Pushes = new List<ZaldaroCommand>();

        public BaseServiceProxy Proxy { get; private set; }

        public RpcClient()
        {
            // Port 0 lets the OS pick a free port; Connect below completes through the listen
            // backlog before AcceptTcpClient takes the connection.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _Client = new TcpClient();
            _Client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            Proxy = new BaseServiceProxy(listener.AcceptTcpClient());
            Proxy.Start();
            // Stopping the listener only ends accepting; the accepted connection stays open.
            listener.Stop();
            _Stream = _Client.GetStream();
            _Reader = new Thread(Read) { IsBackground = true };
            _Reader.Start();
        }

        void Read()
        {
            try
            {
                while (true)
                {
                    // Reads a four-byte length followed by the ProtoCommand, the same framing that
                    // Call writes.
                    ProtoCommand command = Serializer.DeserializeWithLengthPrefix<ProtoCommand>(_Stream, PrefixStyle.Fixed32);
                    // A null command is taken as the end of the stream and ends the thread; a read
                    // error after Dispose closes the socket lands in the empty catch instead.
                    if (command == null)
                        return;
                    lock (this)
                    {
                        // A frame with a response is filed under its time, and a frame with only a
                        // request is a push; a frame with neither is dropped but still pulses.
                        if (command.response != null)
                            _Responses[command.time] = command.response;
                        else if (command.request != null)
                            _Pushes.Add(command.request);
                        Monitor.PulseAll(this);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Writes a command and returns the answer that comes back with the same time.</summary>
        public ZaldaroCommand Call(ZaldaroCommand request, int timeoutMs = 30000)
        {
            ProtoCommand command = new ProtoCommand { time = Interlocked.Increment(ref _LastTime), request = request };
            // Locking the stream keeps frames from concurrent callers from interleaving; it is a
            // separate lock from the instance lock the reader uses.
            lock (_Stream)
            {
                Serializer.SerializeWithLengthPrefix(_Stream, command, PrefixStyle.Fixed32);
            }
            ZaldaroCommand response = null;
            // The condition runs under the instance lock, so the dictionary is never read while
            // the reader thread writes it.
            Wait(() => _Responses.TryGetValue(command.time, out response), timeoutMs, "an answer");
            return response;
        }

        /// <summary>Waits for a command pushed by the RPC that matches, and takes it.</summary>
        public ZaldaroCommand WaitPush(Func<ZaldaroCommand, bool> match, int timeoutMs = 30000)
        {
            ZaldaroCommand push = null;
            Wait(() =>
            {
                push = _Pushes.Find(p => match(p));
                // Removing the match means two waits never return the same push; Pushed leaves
                // pushes in place.
                return push != null && _Pushes.Remove(push);
            }, timeoutMs, "a push");
            return push;
        }

        /// <summary>The commands pushed so far that match, without waiting.</summary>
        public List<ZaldaroCommand> Pushed(Func<ZaldaroCommand, bool> match)
        {
            lock (this)
            {
                return _Pushes.FindAll(p => match(p));
            }
        }

        void Wait(Func<bool> done, int timeoutMs, string what)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (this)
            {
                while (!done())
                {
                    // The remaining time is recomputed after each wake-up, so unrelated pulses do
                    // not extend the total: with 30000 ms and a push at 10 s, the next wait is
                    // about 20 s.
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException("The RPC sent no " + what + " in time.");
                    // Monitor.Wait releases the lock while waiting, which lets the reader file
                    // frames and pulse.
                    Monitor.Wait(this, left);
                }
            }
        }

        /// <summary>Logs in through the RPC (Field service) and returns the answer.</summary>
        public ZaldaroLogin Login(string username, string password)
        {
            return Call(new ZaldaroCommand { login = new ZaldaroLogin { username = username, password = password } }).login;
        }

        public void Dispose()
        {
            // Closing the socket ends the reader's blocking read, so the background thread exits.
            _Client.Close();
            Proxy.Stop();
        }
    }
}
