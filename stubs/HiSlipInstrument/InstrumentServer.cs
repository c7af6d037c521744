// Stand-in for a HiSLIP instrument, which is a device: a plain test double that lets the
// library, its tests and the example run without one. It listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace HiSlipInstrument
{
    /// <summary>
    /// Accepts HiSLIP connections on 127.0.0.1 and binds each pair of channels to a Session.
    /// One lock serializes the whole instrument.
    /// </summary>
    public class InstrumentServer : IDisposable
    {
        internal readonly object Sync = new object();
        internal readonly ulong MaximumMessageSize;

        // the instrument's settings: one set, whichever session sets or reads them
        internal double Frequency;
        internal string TriggerSource, DisplayText;

        private readonly TcpListener listener;
        private readonly Dictionary<ushort, Session> sessions = new Dictionary<ushort, Session>();
        private readonly List<Socket> sockets = new List<Socket>();
        private ushort lastSessionId;

        public InstrumentServer(int port, ulong maximumMessageSize = 1048576)
        {
            MaximumMessageSize = maximumMessageSize;
            Reset();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A trigger is a finished measurement: every session's OPERation event register gets bit 4.
        /// </summary>
        internal void Trigger()
        {
            foreach (var session in sessions.Values)
            {
                session.Triggered();
            }
        }

        /// <summary>
        /// The *RST values of the settings.
        /// </summary>
        internal void Reset()
        {
            Frequency = 1E6;
            TriggerSource = "IMM";
            DisplayText = "";
        }

        public void Dispose()
        {
            listener.Stop();
            lock (Sync)
            {
                // an instrument that is ended resets its connections
                foreach (var socket in sockets.ToArray())
                {
                    socket.LingerState = new LingerOption(true, 0);
                    Close(socket);
                }
                sessions.Clear();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    lock (Sync)
                    {
                        sockets.Add(socket);
                    }
                    new Thread(() => Serve(socket)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        private void Serve(Socket socket)
        {
            Session session = null;
            try
            {
                while (true)
                {
                    var message = Message.Receive(socket);
                    lock (Sync)
                    {
                        if (session == null)
                        {
                            session = Open(socket, message);
                        }
                        else
                        {
                            session.Handle(socket, message);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // the peer closed the connection, or the server stopped
            }
            finally
            {
                lock (Sync)
                {
                    Close(socket);
                    // a peer that closes either channel ends its session
                    if (session != null && sessions.Remove(session.Id))
                    {
                        Close(session.SyncChannel);
                        Close(session.AsyncChannel);
                    }
                }
            }
        }

        private void Close(Socket socket)
        {
            if (socket != null && sockets.Remove(socket))
            {
                socket.Close();
            }
        }

        /// <summary>
        /// The first message of a connection makes it the sync channel of a new session or the
        /// async channel of an existing one.
        /// </summary>
        private Session Open(Socket socket, Message message)
        {
            switch (message.Type)
            {
                case Message.Initialize:
                    var session = new Session(this, ++lastSessionId, socket);
                    sessions.Add(session.Id, session);
                    // protocol version 1.0 in the high 16 bits, the session ID in the low 16 bits
                    Message.Send(socket, Message.InitializeResponse, 0, (0x0100u << 16) | session.Id, null);
                    return session;
                case Message.AsyncInitialize:
                    session = sessions[(ushort)message.Parameter];
                    session.AsyncChannel = socket;
                    Message.Send(socket, Message.AsyncInitializeResponse, 0, 0, null);
                    return session;
                default:
                    throw new InvalidOperationException("Invalid initialization sequence");
            }
        }
    }

    /// <summary>
    /// A HiSLIP message: 'H','S', type, control code, 32-bit parameter and 64-bit payload length,
    /// big-endian, then the payload.
    /// </summary>
    internal class Message
    {
        public const byte Initialize = 0, InitializeResponse = 1, Data = 6, DataEnd = 7,
            DeviceClearComplete = 8, DeviceClearAcknowledge = 9, Trigger = 12,
            AsyncMaximumMessageSize = 15, AsyncMaximumMessageSizeResponse = 16, AsyncInitialize = 17,
            AsyncInitializeResponse = 18, AsyncDeviceClear = 19, AsyncServiceRequest = 20,
            AsyncStatusQuery = 21, AsyncStatusResponse = 22, AsyncDeviceClearAcknowledge = 23;

        public byte Type;
        public byte ControlCode;
        public uint Parameter;
        public byte[] Payload;

        public static Message Receive(Socket socket)
        {
            byte[] header = ReceiveExactly(socket, 16);
            if (header[0] != 'H' || header[1] != 'S')
            {
                throw new InvalidOperationException("Poorly formed message header");
            }

            return new Message
            {
                Type = header[2],
                ControlCode = header[3],
                Parameter = (uint)ReadBigEndian(header, 4, 4),
                Payload = ReceiveExactly(socket, (int)ReadBigEndian(header, 8, 8)),
            };
        }

        public static void Send(Socket socket, byte type, byte controlCode, uint parameter, byte[] payload)
        {
            var bytes = new List<byte> { (byte)'H', (byte)'S', type, controlCode };
            bytes.AddRange(WriteBigEndian(parameter, 4));
            bytes.AddRange(WriteBigEndian((ulong)(payload?.Length ?? 0), 8));
            bytes.AddRange(payload ?? new byte[0]);
            socket.Send(bytes.ToArray());
        }

        public static ulong ReadBigEndian(byte[] bytes, int offset, int count)
        {
            ulong value = 0;
            for (int i = offset; i < offset + count; i++)
            {
                value = (value << 8) | bytes[i];
            }
            return value;
        }

        public static byte[] WriteBigEndian(ulong value, int count)
        {
            var bytes = new byte[count];
            for (int i = count - 1; i >= 0; i--, value >>= 8)
            {
                bytes[i] = (byte)value;
            }
            return bytes;
        }

        private static byte[] ReceiveExactly(Socket socket, int count)
        {
            var buffer = new byte[count];
            for (int received = 0; received < count;)
            {
                int n = socket.Receive(buffer, received, count - received, SocketFlags.None);
                if (n == 0)
                {
                    throw new SocketException((int)SocketError.Shutdown);
                }
                received += n;
            }
            return buffer;
        }
    }
}
