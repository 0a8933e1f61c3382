// Stands in for the Zaldaro server: the console program (listener and one thread per proxy
// connection) that the socket proxy (Zaldaro.SurveyServices.Proxy.Socket) talks to. Spec: STUB-SERVER.md (the team's shared notes).
// Usage: mono ZaldaroServer.exe [--data FILE] [--ftp-root DIR] [--port N]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Zaldaro.BasicServices.BinaryProtocol;
using Zaldaro.BasicServices.BinaryProtocol.Messages;
using Zaldaro.BasicServicesModel;

namespace ZaldaroServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZaldaroServer.data");
            string ftpRoot = null, port = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": dataFile = args[i + 1]; break;
                    case "--ftp-root": ftpRoot = args[i + 1]; break;
                    case "--port": port = args[i + 1]; break;
                    default: Console.Error.WriteLine("Usage: ZaldaroServer.exe [--data FILE] [--ftp-root DIR] [--port N]"); return 2;
                }
            }

            Settings settings = Settings.Load(dataFile);
            if (ftpRoot != null) settings.Set("ftp-root", ftpRoot);
            if (port != null) settings.Set("port", port);
            Directory.CreateDirectory(settings.FtpRoot);

            // one message table per process: the basic and survey messages of the two BinaryProtocol assemblies
            Zaldaro.BasicServices.BinaryProtocol.Initializer.Initialize();
            Zaldaro.SurveyServices.BinaryProtocol.Initializer.Initialize();

            var state = new State(settings);
            var listener = new TcpListener(IPAddress.Loopback, settings.Port);
            listener.Start();
            Log.Write("Zaldaro stub server listening on 127.0.0.1:{0}, FTP root {1}", settings.Port, settings.FtpRoot);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var connection = new Connection(client, state);
                new Thread(connection.Run) { IsBackground = true }.Start();
            }
        }
    }

    static class Log
    {
        static readonly object Locker = new object();

        public static void Write(string format, params object[] args)
        {
            lock (Locker)
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + string.Format(format, args));
            }
        }
    }

    /// <summary>One proxy connection: reads its packets, acknowledges each at once, answers its requests.</summary>
    class Connection
    {
        static int _Count;

        readonly TcpClient _Client;
        readonly NetworkStream _Stream;
        readonly State _State;
        readonly object _WriteLocker = new object();
        int _PacketId;
        uint _DeviceId;
        public readonly string Name;

        public Connection(TcpClient client, State state)
        {
            _Client = client;
            _Client.NoDelay = true; // the ack and the answer are separate small writes
            _Stream = client.GetStream();
            _State = state;
            Name = "#" + Interlocked.Increment(ref _Count);
        }

        public void Run()
        {
            Log.Write("{0} connected from {1}", Name, _Client.Client.RemoteEndPoint);
            var input = new BufferedStream(_Stream);
            try
            {
                while (true)
                {
                    ClientPacket packet;
                    try
                    {
                        packet = Framing.Read(input);
                    }
                    catch (InvalidDataException ex)
                    {
                        Log.Write("{0} dropped a packet: {1}", Name, ex.Message);
                        continue;
                    }
                    if (packet == null)
                        break;

                    _DeviceId = packet.DeviceId;
                    Write(Framing.Ack(NextPacketId(), _DeviceId, packet.PacketId));
                    foreach (ZaldaroMessage request in Decode(packet.Payload))
                        _State.Process(this, request);
                }
            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                Log.Write("{0} failed: {1}", Name, ex);
            }
            finally
            {
                Log.Write("{0} closed", Name);
                _State.Closed(this);
                _Client.Close();
            }
        }

        ZaldaroMessage[] Decode(byte[] payload)
        {
            var decoder = new ZaldaroMessageDecoder(new MemoryStream(payload));
            try
            {
                decoder.Decode();
                return decoder.LoggedMessages;
            }
            catch (Exception ex)
            {
                // the proxy sends one message per packet: answer it from its raw type, version, MsgID
                Exception cause = ex.InnerException ?? ex;
                Log.Write("{0} cannot decode message type {1}: {2}", Name, payload.Length > 0 ? payload[0] : 0, cause.Message);
                if (payload.Length >= 4)
                    Send(new ZaldaroExceptionResponse((ushort)(payload[2] | payload[3] << 8),
                        new ZaldaroException(1001, "Unknown or malformed request", cause.Message)));
                return new ZaldaroMessage[0];
            }
        }

        ushort NextPacketId()
        {
            return (ushort)Interlocked.Increment(ref _PacketId);
        }

        /// <summary>Sends one message in its own 0x47 packet.</summary>
        public void Send(ZaldaroMessage message)
        {
            byte[] frame;
            try
            {
                var payload = new MemoryStream();
                ZaldaroMessageEncoder.Encode(message, payload);
                frame = Framing.Messages(NextPacketId(), _DeviceId, payload.ToArray());
            }
            catch (Exception ex)
            {
                Log.Write("{0} cannot send {1}: {2}", Name, message.GetType().Name, ex.Message);
                var response = message as ZaldaroResponse;
                if (response != null && !(response is ZaldaroExceptionResponse))
                    Send(new ZaldaroExceptionResponse(response.ReferenceMsgID, new ZaldaroException(1, "The answer cannot be sent", ex.Message)));
                return;
            }
            Write(frame);
        }

        void Write(byte[] frame)
        {
            lock (_WriteLocker)
            {
                try
                {
                    _Stream.Write(frame, 0, frame.Length);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    // the connection is closing: its sessions end in Run
                }
            }
        }
    }
}
