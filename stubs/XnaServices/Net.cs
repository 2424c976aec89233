// Stands in for Microsoft.Xna.Framework.Net of XNA 4.0, which MonoGame lacks. Only local sessions
// work: every gamer plays on this machine, and packets go from one local gamer to the others
// without a network. Online session types have no server here and fail with NetworkException.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked,
    }

    public enum NetworkSessionState
    {
        Lobby,
        Playing,
    }

    [Flags]
    public enum SendDataOptions
    {
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = Reliable | InOrder,
    }

    public sealed class NetworkSession : IDisposable
    {
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        private readonly GamerCollection<LocalNetworkGamer> localGamerCollection;
        private readonly GamerCollection<NetworkGamer> allGamerCollection;
        private EventHandler<GamerJoinedEventArgs> gamerJoined;
        private bool gameStartPending;
        private bool gameEndPending;
        private byte nextId = 1;

        /// <summary>
        /// GamerLeft and SessionEnded are declared but never raised in this stub, while XNA raises
        /// them when a gamer leaves or the session ends.
        /// </summary>
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        private NetworkSession(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            localGamerCollection = new GamerCollection<LocalNetworkGamer>(localGamers);
            allGamerCollection = new GamerCollection<NetworkGamer>(allGamers);
            SessionType = sessionType;
            MaxGamers = maxGamers;
            PrivateGamerSlots = privateGamerSlots;
            SessionProperties = sessionProperties ?? new NetworkSessionProperties();
            // As in XNA, the signed-in gamers join at creation; the first one hosts.
            for (int i = 0; i < Gamer.SignedInGamers.Count && i < maxLocalGamers; i++)
                AddLocalGamer(Gamer.SignedInGamers[i]);
        }

        /// <summary>
        /// GamerJoined is also raised for every gamer already in the session when a handler is added.
        /// </summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined
        {
            add
            {
                gamerJoined += value;
                foreach (NetworkGamer gamer in allGamers.ToArray())
                    value(this, new GamerJoinedEventArgs(gamer));
            }
            remove
            {
                gamerJoined -= value;
            }
        }

        public GamerCollection<LocalNetworkGamer> LocalGamers
        {
            get { return localGamerCollection; }
        }

        public GamerCollection<NetworkGamer> AllGamers
        {
            get { return allGamerCollection; }
        }

        public NetworkGamer Host
        {
            get { return localGamers.Count > 0 ? localGamers[0] : null; }
        }

        public bool IsHost
        {
            get { return true; }
        }

        public bool IsDisposed { get; private set; }

        public bool IsEveryoneReady
        {
            get { return allGamers.TrueForAll(g => g.IsReady); }
        }

        public int MaxGamers { get; set; }

        public int PrivateGamerSlots { get; set; }

        /// <summary>
        /// These two flags are only stored in this stub. In XNA they decide whether the host can
        /// migrate and whether gamers can join a game in progress.
        /// </summary>
        public bool AllowHostMigration { get; set; }

        public bool AllowJoinInProgress { get; set; }

        public NetworkSessionProperties SessionProperties { get; private set; }

        public NetworkSessionState SessionState { get; private set; }

        public NetworkSessionType SessionType { get; private set; }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, AsyncCallback callback, object asyncState)
        {
            return BeginCreate(sessionType, maxLocalGamers, maxGamers, 0, null, callback, asyncState);
        }

        /// <summary>
        /// Creates a local session at once; the result is already completed.
        /// </summary>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            if (sessionType != NetworkSessionType.Local)
                throw new NetworkException("No network service is available; only local sessions can be created.");
            NetworkSession session = new NetworkSession(sessionType, maxLocalGamers, maxGamers, privateGamerSlots, sessionProperties);
            return new CompletedAsyncResult(session, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)((CompletedAsyncResult)result).Result;
        }

        public void AddLocalGamer(SignedInGamer signedInGamer)
        {
            LocalNetworkGamer gamer = new LocalNetworkGamer(this, nextId++, signedInGamer);
            localGamers.Add(gamer);
            allGamers.Add(gamer);
            if (gamerJoined != null)
                gamerJoined(this, new GamerJoinedEventArgs(gamer));
        }

        public NetworkGamer FindGamerById(byte gamerId)
        {
            return allGamers.Find(g => g.Id == gamerId);
        }

        public void StartGame()
        {
            SessionState = NetworkSessionState.Playing;
            gameStartPending = true;
        }

        public void EndGame()
        {
            SessionState = NetworkSessionState.Lobby;
            gameEndPending = true;
        }

        /// <summary>
        /// Raises GameStarted and GameEnded for StartGame and EndGame calls since the last update.
        /// </summary>
        public void Update()
        {
            if (gameStartPending)
            {
                gameStartPending = false;
                if (GameStarted != null)
                    GameStarted(this, new GameStartedEventArgs());
            }
            if (gameEndPending)
            {
                gameEndPending = false;
                if (GameEnded != null)
                    GameEnded(this, new GameEndedEventArgs());
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        internal void Deliver(byte[] data, LocalNetworkGamer sender, NetworkGamer recipient)
        {
            foreach (LocalNetworkGamer gamer in localGamers)
                if (recipient == null || recipient == gamer)
                    gamer.Packets.Enqueue(new KeyValuePair<byte[], NetworkGamer>(data, sender));
        }
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(NetworkSession session, byte id)
        {
            Session = session;
            Id = id;
        }

        internal NetworkSession Session { get; private set; }

        public byte Id { get; private set; }

        public bool IsLocal
        {
            get { return this is LocalNetworkGamer; }
        }

        public bool IsHost
        {
            get { return Session.Host == this; }
        }

        public bool IsReady { get; set; }
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        internal readonly Queue<KeyValuePair<byte[], NetworkGamer>> Packets = new Queue<KeyValuePair<byte[], NetworkGamer>>();

        internal LocalNetworkGamer(NetworkSession session, byte id, SignedInGamer signedInGamer)
            : base(session, id)
        {
            SignedInGamer = signedInGamer;
            Gamertag = signedInGamer.Gamertag;
        }

        public SignedInGamer SignedInGamer { get; private set; }

        public bool IsDataAvailable
        {
            get { return Packets.Count > 0; }
        }

        /// <summary>
        /// Sends the writer's contents to every local gamer, this one included, and empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            // options is ignored in this stub. Every packet is queued at once and in order,
            // whereas XNA uses it to choose reliable and ordered delivery.
            Session.Deliver(data.TakeBytes(), this, null);
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            Session.Deliver(data.TakeBytes(), this, recipient);
        }

        /// <summary>
        /// Puts the next packet into the reader, read from the start.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<byte[], NetworkGamer> packet = Packets.Dequeue();
            data.Fill(packet.Key);
            sender = packet.Value;
            return packet.Key.Length;
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        public void Write(Vector4 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
            Write(value.W);
        }

        internal byte[] TakeBytes()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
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

        public int Position
        {
            get { return (int)BaseStream.Position; }
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public Vector2 ReadVector2()
        {
            return new Vector2(ReadSingle(), ReadSingle());
        }

        public Vector4 ReadVector4()
        {
            return new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        internal void Fill(byte[] bytes)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
        }
    }

    public class NetworkSessionProperties
    {
        private readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public NetworkGamer Gamer { get; private set; }
    }

    public class GameStartedEventArgs : EventArgs
    {
    }

    public class GameEndedEventArgs : EventArgs
    {
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }

    public class NetworkException : Exception
    {
        public NetworkException(string message)
            : base(message)
        {
        }
    }
}
