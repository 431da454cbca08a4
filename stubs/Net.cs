/*
 * Stand-in for Microsoft.Xna.Framework.Net, the Xbox LIVE networking layer. Nothing leaves this
 * process: packets are byte buffers. Sessions are found and joined only within this same process:
 * a created session goes into a static registry of open sessions, Find searches that registry and
 * Join adds the gamer to the session found. Sending copies the packet into every other gamer's
 * queue of the session, and receiving fills a PacketReader from the oldest packet of one's own
 * queue; delivery is always reliable and in order. Nothing leaves the machine.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream())
        {
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        /// <summary>Copies the packet written so far and empties the writer, as sending does.</summary>
        internal byte[] TakeData()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream())
        {
        }

        /// <summary>Replaces the content with a received packet and reads it from its start.</summary>
        internal void Fill(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    public enum NetworkSessionType
    {
        PlayerMatch
    }

    /// <summary>Everything in this process arrives reliably and in order, whichever option is asked for.</summary>
    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = Reliable | InOrder
    }

    public class NetworkException : Exception
    {
        public NetworkException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Eight optional numbers a game sets on the sessions it creates; Find matches every number
    /// the search sets.
    /// </summary>
    public class NetworkSessionProperties
    {
        private readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        internal bool Matches(NetworkSessionProperties search)
        {
            if (search == null)
            {
                return true;
            }
            for (int i = 0; i < values.Length; i++)
            {
                if (search.values[i].HasValue && search.values[i] != values[i])
                {
                    return false;
                }
            }
            return true;
        }

        internal NetworkSessionProperties Copy()
        {
            NetworkSessionProperties copy = new NetworkSessionProperties();
            Array.Copy(values, copy.values, values.Length);
            return copy;
        }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : NetworkGamer
    {
        internal GamerCollection(IList<T> gamers) : base(gamers)
        {
        }
    }

    public class NetworkGamer
    {
        internal NetworkGamer()
        {
        }
    }

    /// <summary>A gamer of this process in a session: sends to the others and receives from them.</summary>
    public class LocalNetworkGamer : NetworkGamer
    {
        private struct Packet
        {
            public byte[] Data;
            public NetworkGamer Sender;
        }

        private readonly Queue<Packet> incoming = new Queue<Packet>();
        private readonly NetworkSession session;

        internal LocalNetworkGamer(NetworkSession session)
        {
            this.session = session;
        }

        public bool IsDataAvailable
        {
            get
            {
                lock (NetworkSession.RegistryLock)
                {
                    return incoming.Count > 0;
                }
            }
        }

        /// <summary>Sends the packet to every other gamer in the session and empties the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] bytes = data.TakeData();
            lock (NetworkSession.RegistryLock)
            {
                if (session.Hub == null)
                {
                    throw new NetworkException("The session has been left.");
                }
                foreach (LocalNetworkGamer member in session.Hub.Members)
                {
                    if (member != this)
                    {
                        Packet packet = new Packet();
                        packet.Data = (byte[])bytes.Clone();
                        packet.Sender = this;
                        member.incoming.Enqueue(packet);
                    }
                }
            }
        }

        /// <summary>Fills the reader with the oldest packet received; answers its size (0 when none).</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            Packet packet;
            lock (NetworkSession.RegistryLock)
            {
                if (incoming.Count == 0)
                {
                    sender = null;
                    data.Fill(new byte[0]);
                    return 0;
                }
                packet = incoming.Dequeue();
            }
            data.Fill(packet.Data);
            sender = packet.Sender;
            return packet.Data.Length;
        }
    }

    /// <summary>A session found by NetworkSession.Find, to be passed to Join.</summary>
    public class AvailableNetworkSession
    {
        internal readonly NetworkSession.SessionHub Hub;

        internal AvailableNetworkSession(NetworkSession.SessionHub hub)
        {
            Hub = hub;
        }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions) : base(sessions)
        {
        }
    }

    /// <summary>
    /// One gamer's view of a session. The gamer lists are brought up to date by Update; the host
    /// leaving ends the session for everyone.
    /// </summary>
    public class NetworkSession : IDisposable
    {
        internal static readonly object RegistryLock = new object();
        private static readonly List<SessionHub> openSessions = new List<SessionHub>();

        /// <summary>The shared state of one session, which every member's NetworkSession points to.</summary>
        internal class SessionHub
        {
            public NetworkSessionType Type;
            public NetworkSessionProperties Properties;
            public int MaxGamers;
            public bool Open = true;
            public readonly List<LocalNetworkGamer> Members = new List<LocalNetworkGamer>();
        }

        internal SessionHub Hub;
        private readonly bool isHost;
        private LocalNetworkGamer localGamer;
        private GamerCollection<LocalNetworkGamer> localGamers;
        private GamerCollection<NetworkGamer> remoteGamers;

        private NetworkSession(SessionHub hub, bool isHost)
        {
            Hub = hub;
            this.isHost = isHost;
            localGamer = new LocalNetworkGamer(this);
            hub.Members.Add(localGamer);
            localGamers = new GamerCollection<LocalNetworkGamer>(new LocalNetworkGamer[] { localGamer });
            refreshGamers();
        }

        /// <summary>Hosts a session open to the others of this process, with one local gamer in it.</summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            requireGamer(localGamers);
            SessionHub hub = new SessionHub();
            hub.Type = sessionType;
            hub.Properties = sessionProperties == null ? new NetworkSessionProperties() : sessionProperties.Copy();
            // Private slots are kept for invited gamers and nobody is invited here, so only the
            // public slots can be joined.
            hub.MaxGamers = maxGamers - privateGamerSlots;
            lock (RegistryLock)
            {
                openSessions.Add(hub);
                return new NetworkSession(hub, true);
            }
        }

        /// <summary>The open sessions of this type, with a free slot, whose properties match the search.</summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType,
            IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            requireGamer(localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            lock (RegistryLock)
            {
                foreach (SessionHub hub in openSessions)
                {
                    if (hub.Type == sessionType && hub.Members.Count < hub.MaxGamers && hub.Properties.Matches(searchProperties))
                    {
                        found.Add(new AvailableNetworkSession(hub));
                    }
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>Joins a session found by Find, with one local gamer.</summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            lock (RegistryLock)
            {
                SessionHub hub = availableSession.Hub;
                if (!hub.Open || hub.Members.Count >= hub.MaxGamers)
                {
                    throw new NetworkException("The session is full or no longer exists.");
                }
                return new NetworkSession(hub, false);
            }
        }

        private static void requireGamer(IEnumerable<SignedInGamer> gamers)
        {
            foreach (SignedInGamer gamer in gamers)
            {
                if (gamer != null)
                {
                    return;
                }
            }
            throw new ArgumentException("A session needs a signed-in local gamer.");
        }

        public bool IsHost { get { return isHost; } }

        public GamerCollection<LocalNetworkGamer> LocalGamers { get { return localGamers; } }

        public GamerCollection<NetworkGamer> RemoteGamers { get { return remoteGamers; } }

        /// <summary>Takes in the gamers that joined or left since the last call.</summary>
        public void Update()
        {
            lock (RegistryLock)
            {
                refreshGamers();
            }
        }

        private void refreshGamers()
        {
            List<NetworkGamer> remote = new List<NetworkGamer>();
            if (Hub != null)
            {
                foreach (LocalNetworkGamer member in Hub.Members)
                {
                    if (member != localGamer)
                    {
                        remote.Add(member);
                    }
                }
            }
            remoteGamers = new GamerCollection<NetworkGamer>(remote);
        }

        /// <summary>Leaves the session; when the host leaves, the session closes for all its gamers.</summary>
        public void Dispose()
        {
            lock (RegistryLock)
            {
                if (Hub == null)
                {
                    return;
                }
                if (isHost)
                {
                    Hub.Open = false;
                    Hub.Members.Clear();
                    openSessions.Remove(Hub);
                }
                else
                {
                    Hub.Members.Remove(localGamer);
                }
                Hub = null;
                refreshGamers();
            }
        }
    }
}
