// Stand-in for UNet (UnityEngine.Networking) in one process: a host that is server and local client at once.
// Commands and RPCs written by the weaver-style code go through a writer and are read back for the registered
// delegate; SyncVar hooks are called when a field changes; the lobby and discovery run in this process. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientCallbackAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook { get; set; }
    }

    public class MsgType
    {
        public const short Rpc = 2;
        public const short Command = 5;
    }

    public struct NetworkInstanceId
    {
        public uint Value;
        public NetworkInstanceId(uint value) { Value = value; }
        public override bool Equals(object o) { return o is NetworkInstanceId && ((NetworkInstanceId)o).Value == Value; }
        public override int GetHashCode() { return (int)Value; }
        public override string ToString() { return Value.ToString(); }
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(stream); }
        public void Write(short v) { w.Write(v); }
        public void Write(bool v) { w.Write(v); }
        public void Write(string v) { w.Write(v ?? ""); }
        public void Write(NetworkInstanceId v) { w.Write(v.Value); }
        /// <summary>
        /// Writes a fixed four bytes, unlike UNet, whose packed form is variable-length;
        /// ReadPackedUInt32 reads four bytes back, so the two agree.
        /// </summary>
        public void WritePackedUInt32(uint v) { w.Write(v); }
        public byte[] ToArray() { w.Flush(); return stream.ToArray(); }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] data) { r = new BinaryReader(new MemoryStream(data)); }
        public short ReadInt16() { return r.ReadInt16(); }
        public bool ReadBoolean() { return r.ReadBoolean(); }
        public string ReadString() { return r.ReadString(); }
        public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(r.ReadUInt32()); }
        public uint ReadPackedUInt32() { return r.ReadUInt32(); }
    }

    public class NetworkCRC
    {
        internal static readonly Dictionary<string, int> behaviours = new Dictionary<string, int>();
        public static void RegisterBehaviour(string name, int channel) { behaviours[name] = channel; }
    }

    public class NetworkConnection
    {
        public int connectionId;
        public readonly List<GameObject> playerControllers = new List<GameObject>();
        /// <summary>
        /// Only drops the connection from the server's list: no transport is closed and no
        /// disconnect callback runs, unlike UNet.
        /// </summary>
        public void Disconnect() { NetworkServer.connections.Remove(this); }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] internal bool spawned;
        [NonSerialized] internal bool localPlayer;
        [NonSerialized] internal NetworkInstanceId id;
        [NonSerialized] internal NetworkConnection owner;

        public NetworkInstanceId netId { get { return id; } }
        public bool isServer { get { return spawned && NetworkServer.active; } }
        public bool isLocalPlayer { get { return localPlayer; } }
        public NetworkConnection connectionToClient { get { return owner; } }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        static readonly Dictionary<int, KeyValuePair<Type, CmdDelegate>> delegates = new Dictionary<int, KeyValuePair<Type, CmdDelegate>>();

        NetworkIdentity identity { get { return GetComponentInParent<NetworkIdentity>(); } }
        public bool isServer { get { return identity != null && identity.isServer; } }
        public bool isLocalPlayer { get { return identity != null && identity.isLocalPlayer; } }
        public NetworkConnection connectionToClient { get { return identity == null ? null : identity.connectionToClient; } }

        [NonSerialized] uint dirtyBits;
        /// <summary>
        /// SetSyncVar sets these bits, but this stub never sends or clears them, whereas UNet
        /// serializes the changed fields and then resets the bits.
        /// </summary>
        protected uint syncVarDirtyBits { get { return dirtyBits; } }
        protected bool syncVarHookGuard { get; set; }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void PreStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (!EqualityComparer<T>.Default.Equals(value, fieldValue))
            {
                fieldValue = value;
                dirtyBits |= dirtyBit;
            }
        }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            delegates[cmdHash] = new KeyValuePair<Type, CmdDelegate>(invokeClass, func);
        }

        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            delegates[cmdHash] = new KeyValuePair<Type, CmdDelegate>(invokeClass, func);
        }

        /// <summary>
        /// Both calls run the registered handler at once, in this process, and ignore channelId and
        /// the name. A command reaches the server copy, and an RPC runs once on the single shared
        /// object, not on each client as in UNet.
        /// </summary>
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName) { Deliver(writer); }
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName) { Deliver(writer); }

        // the message travels as bytes: header, the hash of the call, the object's netId, the arguments
        static void Deliver(NetworkWriter writer)
        {
            NetworkReader reader = new NetworkReader(writer.ToArray());
            reader.ReadInt16();
            reader.ReadInt16();
            int hash = (int)reader.ReadPackedUInt32();
            NetworkInstanceId id = reader.ReadNetworkId();
            KeyValuePair<Type, CmdDelegate> target;
            if (!delegates.TryGetValue(hash, out target))
            {
                Debug.LogError("Unknown message hash " + hash);
                return;
            }
            NetworkIdentity identity = NetworkServer.Find(id);
            Component c = identity == null ? null : identity.GetComponent(target.Key);
            if (c == null)
            {
                Debug.LogError("No object " + id + " for " + target.Key.Name);
                return;
            }
            target.Value((NetworkBehaviour)c, reader);
        }
    }

    // SyncVar hooks of the source-form scripts: a changed field is handed to its hook, as a client would receive it.
    // The decompiled scripts call their hooks in their own Network… setters and are left to them.
    internal static class SyncVars
    {
        static readonly Dictionary<Type, List<KeyValuePair<FieldInfo, MethodInfo>>> fields = new Dictionary<Type, List<KeyValuePair<FieldInfo, MethodInfo>>>();
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<NetworkBehaviour, Dictionary<FieldInfo, object>> seen = new System.Runtime.CompilerServices.ConditionalWeakTable<NetworkBehaviour, Dictionary<FieldInfo, object>>();

        static List<KeyValuePair<FieldInfo, MethodInfo>> Hooks(Type type)
        {
            List<KeyValuePair<FieldInfo, MethodInfo>> list;
            if (fields.TryGetValue(type, out list))
            {
                return list;
            }
            list = new List<KeyValuePair<FieldInfo, MethodInfo>>();
            for (Type t = type; t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    SyncVarAttribute a = f.GetCustomAttribute<SyncVarAttribute>();
                    if (a == null || a.hook == null || t.GetProperty("Network" + f.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
                    {
                        continue;
                    }
                    MethodInfo m = t.GetMethod(a.hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { f.FieldType }, null);
                    if (m != null)
                    {
                        list.Add(new KeyValuePair<FieldInfo, MethodInfo>(f, m));
                    }
                }
            }
            fields[type] = list;
            return list;
        }

        // takes the current values as known (an object's initial state carries no hook calls)
        internal static void Know(NetworkBehaviour b)
        {
            Dictionary<FieldInfo, object> values = seen.GetOrCreateValue(b);
            foreach (KeyValuePair<FieldInfo, MethodInfo> h in Hooks(b.GetType()))
            {
                values[h.Key] = h.Key.GetValue(b);
            }
        }

        internal static void Poll(IEnumerable<GameObject> live)
        {
            foreach (NetworkBehaviour b in live.SelectMany(g => g.GetComponents<NetworkBehaviour>()).ToList())
            {
                List<KeyValuePair<FieldInfo, MethodInfo>> hooks = Hooks(b.GetType());
                Dictionary<FieldInfo, object> values;
                if (hooks.Count == 0 || b.destroyed || !seen.TryGetValue(b, out values))
                {
                    continue;
                }
                foreach (KeyValuePair<FieldInfo, MethodInfo> h in hooks)
                {
                    object now = h.Key.GetValue(b);
                    object was;
                    values.TryGetValue(h.Key, out was);
                    if (!Equals(now, was))
                    {
                        values[h.Key] = now;
                        try
                        {
                            h.Value.Invoke(b, new[] { now });
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogError(b.GetType().Name + "." + h.Value.Name + ": " + e.InnerException);
                        }
                        values[h.Key] = h.Key.GetValue(b);
                    }
                }
            }
        }
    }

    public class NetworkServer
    {
        static uint nextId = 1;
        static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        internal static readonly List<NetworkConnection> connections = new List<NetworkConnection>();
        internal static string address;

        public static bool active { get; internal set; }
        public static bool localClientActive { get; internal set; }

        internal static void Reset()
        {
            active = false;
            localClientActive = false;
            NetworkClient.active = false;
            spawned.Clear();
            connections.Clear();
            NetworkDiscovery.servers.Clear();
            nextId = 1;
        }

        internal static NetworkIdentity Find(NetworkInstanceId id)
        {
            NetworkIdentity i;
            return spawned.TryGetValue(id.Value, out i) && i != null ? i : null;
        }

        // spawns the scene's own networked objects once the server runs
        internal static void SpawnSceneObjects()
        {
            if (!active)
            {
                return;
            }
            foreach (NetworkIdentity i in Engine.Live().Where(g => g.transform.parent == null).Select(g => g.GetComponent<NetworkIdentity>()).Where(i => i != null && !i.spawned).ToList())
            {
                Spawn(i.gameObject);
            }
        }

        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>() ?? obj.AddComponent<NetworkIdentity>();
            if (identity.spawned)
            {
                return;
            }
            identity.spawned = true;
            identity.id = new NetworkInstanceId(nextId++);
            spawned[identity.id.Value] = identity;
            List<NetworkBehaviour> behaviours = obj.GetComponentsInChildren<NetworkBehaviour>(true).ToList();
            foreach (NetworkBehaviour b in behaviours)
            {
                Engine.Call(b, "OnStartServer", null);
            }
            foreach (NetworkBehaviour b in behaviours)
            {
                Engine.Call(b, "PreStartClient", null);
                Engine.Call(b, "OnStartClient", null);
            }
            foreach (NetworkBehaviour b in behaviours)
            {
                SyncVars.Know(b);
            }
        }

        // the connection's player object; the local client's player becomes the local player
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>() ?? player.AddComponent<NetworkIdentity>();
            identity.owner = conn;
            identity.localPlayer = conn != null && conn.connectionId == 0;
            conn.playerControllers.Add(player);
            Spawn(player);
            if (identity.localPlayer)
            {
                foreach (NetworkBehaviour b in player.GetComponentsInChildren<NetworkBehaviour>(true))
                {
                    Engine.Call(b, "OnStartLocalPlayer", null);
                    SyncVars.Know(b);
                }
            }
            return true;
        }

        public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            conn.playerControllers.Clear();
            return AddPlayerForConnection(conn, player, playerControllerId);
        }
    }

    public class NetworkClient
    {
        public static bool active { get; internal set; }
        public NetworkConnection connection { get; internal set; }
    }

    public class NetworkAnimator : NetworkBehaviour
    {
        Animator cached;
        public Animator animator { get { return cached ?? (cached = GetComponent<Animator>()); } set { cached = value; } }
        /// <summary>
        /// Sets the trigger on the local Animator only, whereas UNet's NetworkAnimator also sends
        /// it to the other clients.
        /// </summary>
        public void SetTrigger(string triggerName) { animator.SetTrigger(triggerName); }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public string networkAddress = "localhost";
        public GameObject playerPrefab;
        public NetworkClient client;

        public virtual void Awake()
        {
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        // starts the server and this process's client on it
        public virtual NetworkClient StartHost()
        {
            singleton = this;
            NetworkServer.active = true;
            NetworkServer.address = networkAddress;
            NetworkServer.localClientActive = true;
            NetworkClient.active = true;
            OnStartHost();
            NetworkServer.SpawnSceneObjects();
            NetworkConnection conn = new NetworkConnection { connectionId = 0 };
            NetworkServer.connections.Add(conn);
            client = new NetworkClient { connection = conn };
            OnServerConnect(conn);
            OnClientConnect(conn);
            return client;
        }

        // a client of a host at the address: in this process it joins the host that runs here, if it listens there
        public virtual NetworkClient StartClient()
        {
            // Joins only a host that is active in this process at the same address. Otherwise
            // nothing connects and the previous client (null at first) is returned, whereas UNet
            // returns a new client that tries to connect.
            if (NetworkServer.active && networkAddress == NetworkServer.address)
            {
                NetworkClient.active = true;
                NetworkConnection conn = new NetworkConnection { connectionId = NetworkServer.connections.Count };
                NetworkServer.connections.Add(conn);
                client = new NetworkClient { connection = conn };
                OnServerConnect(conn);
                if (NetworkServer.connections.Contains(conn))
                {
                    OnClientConnect(conn);
                }
            }
            return client;
        }

        public virtual void ServerChangeScene(string newSceneName)
        {
            // Loads the scene at once and calls OnServerSceneChanged and each connection's
            // OnClientSceneChanged in the same call, unlike UNet, which loads asynchronously and
            // waits for the clients.
            Engine.LoadScene(newSceneName);
            OnServerSceneChanged(newSceneName);
            foreach (NetworkConnection c in NetworkServer.connections.ToList())
            {
                OnClientSceneChanged(c);
            }
        }

        public virtual void OnStartHost() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        /// <summary>
        /// Adds the player straight away, whereas UNet's default first readies the client and sends
        /// an add-player request.
        /// </summary>
        public virtual void OnClientConnect(NetworkConnection conn) { OnServerAddPlayer(conn, 0); }
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (playerPrefab != null)
            {
                NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab, Vector3.zero, Quaternion.identity), playerControllerId);
            }
        }
        public virtual void OnServerSceneChanged(string sceneName) { }
        /// <summary>
        /// Empty here; in UNet the default readies the client and may add its player.
        /// </summary>
        public virtual void OnClientSceneChanged(NetworkConnection conn) { }
    }

    public class NetworkLobbyManager : NetworkManager
    {
        public NetworkLobbyPlayer lobbyPlayerPrefab;
        public GameObject gamePlayerPrefab;
        public int minPlayers = 1;
        [SerializeField] int maxPlayersValue = 4;
        public string lobbyScene = "Lobby";
        public string playScene = "Game";
        public NetworkLobbyPlayer[] lobbySlots = new NetworkLobbyPlayer[0];

        public int maxPlayers { get { return maxPlayersValue; } set { maxPlayersValue = value; } }

        // as in Unity, the lobby slots are maxPlayers places, empty (null) until a lobby player takes the first free one
        public override NetworkClient StartHost()
        {
            lobbySlots = new NetworkLobbyPlayer[maxPlayers];
            return base.StartHost();
        }

        public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            GameObject lobbyPlayer = OnLobbyServerCreateLobbyPlayer(conn, playerControllerId) ?? Instantiate(lobbyPlayerPrefab.gameObject, Vector3.zero, Quaternion.identity);
            NetworkLobbyPlayer slot = lobbyPlayer.GetComponent<NetworkLobbyPlayer>();
            slot.slot = (byte)Array.IndexOf(lobbySlots, null);
            lobbySlots[slot.slot] = slot;
            NetworkServer.AddPlayerForConnection(conn, lobbyPlayer, playerControllerId);
            DontDestroyOnLoad(lobbyPlayer);
            slot.OnClientEnterLobby();
            OnLobbyClientEnter();
        }

        // when every lobby player is ready, the game scene is loaded and each gets its game player
        public virtual void CheckReadyToBegin()
        {
            if (lobbySlots.Count(s => s != null) >= minPlayers && lobbySlots.All(s => s == null || s.readyToBegin))
            {
                OnLobbyServerPlayersReady();
            }
        }

        public override void OnServerSceneChanged(string sceneName)
        {
            if (sceneName != playScene)
            {
                return;
            }
            foreach (NetworkLobbyPlayer slot in lobbySlots.Where(s => s != null))
            {
                NetworkConnection conn = slot.connectionToClient;
                GameObject gamePlayer = OnLobbyServerCreateGamePlayer(conn, 0) ?? Instantiate(gamePlayerPrefab, Vector3.zero, Quaternion.identity);
                if (OnLobbyServerSceneLoadedForPlayer(slot.gameObject, gamePlayer))
                {
                    NetworkServer.ReplacePlayerForConnection(conn, gamePlayer, 0);
                }
            }
        }

        public virtual GameObject OnLobbyServerCreateLobbyPlayer(NetworkConnection conn, short playerControllerId) { return null; }
        public virtual GameObject OnLobbyServerCreateGamePlayer(NetworkConnection conn, short playerControllerId) { return null; }
        public virtual bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer) { return true; }
        public virtual void OnLobbyServerPlayersReady() { ServerChangeScene(playScene); }
        public virtual void OnLobbyClientEnter() { }
    }

    public class NetworkLobbyPlayer : NetworkBehaviour
    {
        public byte slot;
        public bool readyToBegin;

        public void SendReadyToBeginMessage()
        {
            // Sets the flag and checks readiness directly on the manager, instead of sending a
            // ready message to the server as in UNet.
            readyToBegin = true;
            OnClientReady(true);
            ((NetworkLobbyManager)NetworkManager.singleton).CheckReadyToBegin();
        }

        public virtual void OnClientEnterLobby() { }
        public virtual void OnClientReady(bool readyState) { }
    }

    // LAN discovery in one process: a broadcasting host is heard by the listening clients on the next frame
    public class NetworkDiscovery : MonoBehaviour
    {
        internal static readonly List<NetworkDiscovery> servers = new List<NetworkDiscovery>();
        readonly HashSet<NetworkDiscovery> heard = new HashSet<NetworkDiscovery>();
        public string broadcastData = "HELLO";
        public bool isServer { get; private set; }
        public bool isClient { get; private set; }

        /// <summary>
        /// No socket is opened; it always reports success.
        /// </summary>
        public bool Initialize() { return true; }

        public bool StartAsServer()
        {
            isServer = true;
            servers.Add(this);
            return true;
        }

        public bool StartAsClient()
        {
            isClient = true;
            return true;
        }

        public void StopBroadcast()
        {
            isServer = isClient = false;
            servers.Remove(this);
        }

        void Update()
        {
            if (!isClient)
            {
                return;
            }
            // Each server is heard only once per listening object, since heard is never cleared;
            // UNet's discovery rebroadcasts on an interval, so its OnReceivedBroadcast fires
            // repeatedly.
            foreach (NetworkDiscovery s in servers.Where(s => s.isServer && heard.Add(s)).ToList())
            {
                // The address passed is the host's NetworkServer.address, not the sender's network
                // address as in UNet.
                OnReceivedBroadcast(NetworkServer.address, s.broadcastData);
            }
        }

        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }
    }
}
