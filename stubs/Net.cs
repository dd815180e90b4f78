// Stands in for Microsoft.Xna.Framework.Net, the Xbox 360's network sessions between consoles.
// The peers are two copies of this game on one machine: a session is one TCP connection on
// 127.0.0.1 (never any other address) and the port from the DANCE_NET_PORT setting (default
// 47470). The host listens; Find connects and asks for the host's gamertag; Join sends ours.
// On the wire each frame is a type byte and a length-prefixed byte array; TCP keeps every
// packet reliable and in order whatever SendDataOptions asks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Hosting opens a listener for a single peer, and joining reuses the connection that Find
    /// opened. Each connection gets a background thread that reads frames into a concurrent queue.
    /// Only Update, run on the caller's thread, takes frames off that queue: it answers gamertag
    /// queries, puts data packets in the local gamer's inbox, adds the remote gamer, and raises
    /// GamerJoined, GamerLeft and SessionEnded. Until Update is called, nothing is delivered and no
    /// event is raised. A failed read turns into a closing frame, which ends the session once a
    /// gamer has joined.
    /// </summary>
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked,
    }

    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3,
    }

    /// <summary>
    /// This class is empty in this stub, and any value passed to Create or Find is ignored. In XNA,
    /// NetworkSessionProperties holds integer properties that sessions are created and searched by.
    /// </summary>
    public class NetworkSessionProperties
    {
    }

    public class NetworkException : Exception
    {
        public NetworkException(string szMessage, Exception inner)
            : base(szMessage, inner)
        {
        }
    }

    public class NetworkNotAvailableException : NetworkException
    {
        public NetworkNotAvailableException(Exception inner)
            : base("The loopback network is not available.", inner)
        {
        }
    }

    public class NetworkSessionJoinException : NetworkException
    {
        public NetworkSessionJoinException(Exception inner)
            : base("The session could not be joined.", inner)
        {
        }
    }

    public class GamerPrivilegeException : Exception
    {
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    /// <summary>
    /// Here the event carries no gamer, unlike XNA's GamerLeftEventArgs, which names the gamer who
    /// left.
    /// </summary>
    public class GamerLeftEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Here the event carries no reason, unlike XNA's, which gives the session's end reason.
    /// </summary>
    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        /// <summary>
        /// The packet so far; the writer is left empty for the next one.
        /// </summary>
        internal byte[] Take()
        {
            MemoryStream stream = (MemoryStream)OutStream;
            Flush();
            byte[] bytes = stream.ToArray();
            stream.SetLength(0);
            return bytes;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
        }

        internal void Refill(byte[] bytes)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
        }
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(string szGamertag)
        {
            Gamertag = szGamertag;
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        NetworkSession m_Session;
        internal Queue<byte[]> m_Inbox = new Queue<byte[]>();

        internal LocalNetworkGamer(NetworkSession session, string szGamertag)
            : base(szGamertag)
        {
            m_Session = session;
        }

        public bool IsDataAvailable
        {
            get { return m_Inbox.Count > 0; }
        }

        /// <summary>
        /// Throws when the connection to the recipient is gone.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            // The recipient and the options are ignored: the packet goes down the one connection
            // to the peer. XNA addresses it to the given recipient, or to all gamers when that is
            // null.
            m_Session.WriteFrame(NetworkSession.FrameData, data.Take());
        }

        /// <summary>
        /// Moves the oldest received packet into the reader; returns its length, 0 when none.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            sender = null;
            if (m_Inbox.Count == 0)
            {
                return 0;
            }
            // The sender is reported as the first remote gamer, whoever actually sent the packet.
            sender = m_Session.RemoteGamers[0];
            byte[] bytes = m_Inbox.Dequeue();
            data.Refill(bytes);
            return bytes.Length;
        }
    }

    public class AvailableNetworkSession
    {
        internal TcpClient m_Connection;

        internal AvailableNetworkSession(string szHostGamertag, TcpClient connection)
        {
            HostGamertag = szHostGamertag;
            m_Connection = connection;
        }

        public string HostGamertag { get; private set; }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        // Closes the connections of the found sessions that were not joined.
        public void Dispose()
        {
            foreach (AvailableNetworkSession availableSession in this)
            {
                if (availableSession.m_Connection != null)
                {
                    availableSession.m_Connection.Close();
                }
            }
        }
    }

    public sealed class NetworkSession : IDisposable
    {
        internal const byte FrameQuery = 0, FrameGamertag = 1, FrameData = 2, FrameClosed = 255;
        const int g_iReplyTimeoutMS = 3000;

        TcpListener m_Listener;
        TcpClient m_Connection;
        ConcurrentQueue<KeyValuePair<byte, byte[]>> m_Received = new ConcurrentQueue<KeyValuePair<byte, byte[]>>();
        List<NetworkGamer> m_RemoteGamers = new List<NetworkGamer>();
        List<NetworkGamer> m_JoinsToRaise = new List<NetworkGamer>();
        LocalNetworkGamer m_LocalGamer;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        NetworkSession(string szLocalGamertag)
        {
            m_LocalGamer = new LocalNetworkGamer(this, szLocalGamertag);
            LocalGamers = new ReadOnlyCollection<LocalNetworkGamer>(new LocalNetworkGamer[] { m_LocalGamer });
            RemoteGamers = new ReadOnlyCollection<NetworkGamer>(m_RemoteGamers);
            m_JoinsToRaise.Add(m_LocalGamer);
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public ReadOnlyCollection<NetworkGamer> RemoteGamers { get; private set; }
        /// <summary>
        /// Both flags are stored but read by nothing in this stub, whereas in XNA they govern host
        /// migration and joining a game in progress.
        /// </summary>
        public bool AllowHostMigration { get; set; }
        public bool AllowJoinInProgress { get; set; }

        static int Port
        {
            get
            {
                int iPort;
                return int.TryParse(Environment.GetEnvironmentVariable("DANCE_NET_PORT"), out iPort) ? iPort : 47470;
            }
        }

        /// <summary>
        /// The session type and gamer limits are ignored here, unlike in XNA, which enforces
        /// maxGamers. The host listens with a backlog of one and accepts a new peer only while it
        /// has no connection.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            return Host(Gamer.SignedInGamers[0].Gamertag);
        }

        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            foreach (SignedInGamer gamer in localGamers)
            {
                return Host(gamer.Gamertag);
            }
            throw new ArgumentException("No local gamer.");
        }

        /// <summary>
        /// Listens on the port; fails when another copy is hosting there already.
        /// </summary>
        static NetworkSession Host(string szGamertag)
        {
            NetworkSession session = new NetworkSession(szGamertag);
            session.m_Listener = new TcpListener(IPAddress.Loopback, Port);
            try
            {
                session.m_Listener.Start(1);
            }
            catch (SocketException e)
            {
                throw new NetworkException("Could not host on the loopback port.", e);
            }
            return session;
        }

        /// <summary>
        /// Asks the copy hosting on the port, if any, for its gamertag.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            TcpClient connection = new TcpClient();
            try
            {
                connection.Connect(IPAddress.Loopback, Port);
                connection.NoDelay = true;
                connection.ReceiveTimeout = g_iReplyTimeoutMS;
                WriteFrame(connection, FrameQuery, new byte[0]);
                KeyValuePair<byte, byte[]> reply = ReadFrame(connection);
                found.Add(new AvailableNetworkSession(System.Text.Encoding.UTF8.GetString(reply.Value), connection));
            }
            catch (SocketException e) when (e.SocketErrorCode != SocketError.ConnectionRefused)
            {
                connection.Close();
                throw new NetworkNotAvailableException(e);
            }
            catch (Exception)
            {
                // Nobody hosting, or a host too busy to answer.
                connection.Close();
            }
            return new AvailableNetworkSessionCollection(found);
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            NetworkSession session = new NetworkSession(Gamer.SignedInGamers[0].Gamertag);
            try
            {
                session.m_Connection = availableSession.m_Connection;
                availableSession.m_Connection = null;
                session.m_Connection.ReceiveTimeout = 0;
                session.WriteFrame(FrameGamertag, System.Text.Encoding.UTF8.GetBytes(session.m_LocalGamer.Gamertag));
            }
            catch (Exception e)
            {
                throw new NetworkSessionJoinException(e);
            }
            session.AddRemoteGamer(availableSession.HostGamertag);
            session.StartReading();
            return session;
        }

        void AddRemoteGamer(string szGamertag)
        {
            NetworkGamer gamer = new NetworkGamer(szGamertag);
            m_RemoteGamers.Add(gamer);
            m_JoinsToRaise.Add(gamer);
        }

        /// <summary>
        /// Takes in a waiting connection, answers queries, delivers packets and raises the events.
        /// </summary>
        public void Update()
        {
            if (m_Listener != null && m_Connection == null && m_Listener.Pending())
            {
                m_Connection = m_Listener.AcceptTcpClient();
                m_Connection.NoDelay = true;
                StartReading();
            }
            KeyValuePair<byte, byte[]> frame;
            while (m_Received.TryDequeue(out frame))
            {
                switch (frame.Key)
                {
                    case FrameQuery:
                        TryWriteFrame(FrameGamertag, System.Text.Encoding.UTF8.GetBytes(m_LocalGamer.Gamertag));
                        break;
                    case FrameGamertag:
                        AddRemoteGamer(System.Text.Encoding.UTF8.GetString(frame.Value));
                        break;
                    case FrameData:
                        m_LocalGamer.m_Inbox.Enqueue(frame.Value);
                        break;
                    default:
                        m_Connection.Close();
                        m_Connection = null;
                        // A finder that never joined leaves no trace; a gamer that joined ends the session.
                        if (m_RemoteGamers.Count > 0)
                        {
                            m_RemoteGamers.Clear();
                            m_Listener?.Stop();
                            m_Listener = null;
                            GamerLeft?.Invoke(this, new GamerLeftEventArgs());
                            SessionEnded?.Invoke(this, new NetworkSessionEndedEventArgs());
                        }
                        break;
                }
            }
            foreach (NetworkGamer gamer in m_JoinsToRaise.ToArray())
            {
                m_JoinsToRaise.Remove(gamer);
                GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer));
            }
        }

        void StartReading()
        {
            TcpClient connection = m_Connection;
            Thread reader = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        m_Received.Enqueue(ReadFrame(connection));
                    }
                }
                catch (Exception)
                {
                    m_Received.Enqueue(new KeyValuePair<byte, byte[]>(FrameClosed, null));
                }
            });
            reader.IsBackground = true;
            reader.Start();
        }

        internal void WriteFrame(byte type, byte[] bytes)
        {
            if (m_Connection == null)
            {
                throw new IOException("Not connected.");
            }
            WriteFrame(m_Connection, type, bytes);
        }

        void TryWriteFrame(byte type, byte[] bytes)
        {
            try
            {
                WriteFrame(type, bytes);
            }
            catch (Exception)
            {
                // The closing frame from the reader follows.
            }
        }

        static void WriteFrame(TcpClient connection, byte type, byte[] bytes)
        {
            byte[] frame = new byte[5 + bytes.Length];
            frame[0] = type;
            BitConverter.TryWriteBytes(new Span<byte>(frame, 1, 4), bytes.Length);
            bytes.CopyTo(frame, 5);
            connection.GetStream().Write(frame, 0, frame.Length);
        }

        static KeyValuePair<byte, byte[]> ReadFrame(TcpClient connection)
        {
            BinaryReader reader = new BinaryReader(connection.GetStream());
            byte type = reader.ReadByte();
            int iLength = reader.ReadInt32();
            byte[] bytes = reader.ReadBytes(iLength);
            if (bytes.Length < iLength)
            {
                throw new EndOfStreamException();
            }
            return new KeyValuePair<byte, byte[]>(type, bytes);
        }

        public void Dispose()
        {
            if (m_Listener != null)
            {
                m_Listener.Stop();
                m_Listener = null;
            }
            if (m_Connection != null)
            {
                m_Connection.Close();
                m_Connection = null;
            }
        }
    }
}
