// Stand-in for the engine's networking layer (UNet, UnityEngine.Networking) and its legacy Network
// class: a plain implementation over TCP between processes. Frames are length-prefixed JSON.
// The server spawns registered prefabs on the clients that observe them and sends them the values
// of [SyncVar] fields and SyncLists (public fields of NetworkBehaviours) when they change; clients
// call SyncVar hooks and SyncList callbacks. Messages are MessageBase objects sent as JSON.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Network
    {
        public static int maxConnections { get; set; } = 32;
    }
}

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { public string hook; }
    /// <summary>
    /// These attributes have no effect here, so a marked method runs wherever it is called; in UNet
    /// the build step makes [Server] and [Client] methods return early with a warning when not on
    /// the server or client, and the Callback forms return without a warning.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientCallbackAttribute : Attribute { }

    public class MessageBase { }

    public class MsgType
    {
        public const short Highest = 47;
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        internal string body;
        public T ReadMessage<T>() where T : MessageBase, new() => Wire.Read<T>(body);
    }

    static class Wire
    {
        class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                type.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static string Write(object value) => JsonConvert.SerializeObject(value, settings);
        public static object Read(string json, Type type) => JsonConvert.DeserializeObject(json, type, settings);
        public static T Read<T>(string json) => (T)Read(json, typeof(T));

        public static void Send(TcpClient tcp, JObject frame)
        {
            byte[] body = Encoding.UTF8.GetBytes(frame.ToString(Formatting.None));
            byte[] length = BitConverter.GetBytes(body.Length);
            try
            {
                lock (tcp)
                {
                    var s = tcp.GetStream();
                    s.Write(length, 0, 4);
                    s.Write(body, 0, body.Length);
                }
            }
            catch (Exception) { }
        }

        /// <summary>Reads frames until the connection ends, then queues null.</summary>
        public static void Receive(TcpClient tcp, ConcurrentQueue<KeyValuePair<NetworkConnection, JObject>> queue, NetworkConnection conn)
        {
            try
            {
                var s = tcp.GetStream();
                var reader = new BinaryReader(s);
                while (true)
                {
                    int length = reader.ReadInt32();
                    byte[] body = reader.ReadBytes(length);
                    if (body.Length < length) break;
                    queue.Enqueue(new KeyValuePair<NetworkConnection, JObject>(conn, JObject.Parse(Encoding.UTF8.GetString(body))));
                }
            }
            catch (Exception) { }
            queue.Enqueue(new KeyValuePair<NetworkConnection, JObject>(conn, null));
        }
    }

    public class NetworkConnection
    {
        static int lastId;
        internal readonly TcpClient tcp;
        internal readonly HashSet<NetworkIdentity> visible = new HashSet<NetworkIdentity>();

        internal NetworkConnection(TcpClient tcp)
        {
            this.tcp = tcp;
            connectionId = Interlocked.Increment(ref lastId);
            address = (tcp.Client.RemoteEndPoint as IPEndPoint)?.Address.ToString();
        }

        public int connectionId { get; }
        public string address { get; }
        public bool isReady { get; internal set; }
        public bool isConnected => tcp.Connected;
        public List<PlayerController> playerControllers { get; } = new List<PlayerController>();

        internal void SendFrame(JObject frame) => Wire.Send(tcp, frame);

        public bool Send(short msgType, MessageBase msg)
        {
            if (!tcp.Connected) return false;
            SendFrame(new JObject { ["k"] = "m", ["t"] = msgType, ["b"] = Wire.Write(msg) });
            return true;
        }

        public void Disconnect() => tcp.Close();

        public override string ToString() => "[NetworkConnection " + connectionId + " " + address + "]";
    }

    public class PlayerController
    {
        public short playerControllerId;
        public GameObject gameObject;
    }

    public static class NetworkServer
    {
        static TcpListener listener;
        static readonly ConcurrentQueue<KeyValuePair<NetworkConnection, JObject>> incoming = new ConcurrentQueue<KeyValuePair<NetworkConnection, JObject>>();
        static readonly ConcurrentQueue<NetworkConnection> accepted = new ConcurrentQueue<NetworkConnection>();
        static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal static readonly List<NetworkIdentity> spawned = new List<NetworkIdentity>();
        static uint lastNetId;

        static NetworkServer()
        {
            EngineLoop.FrameStart += Receive;
            EngineLoop.FrameEnd += SendState;
        }

        public static bool active { get; private set; }
        public static List<NetworkConnection> connections { get; } = new List<NetworkConnection>();
        internal static NetworkManager manager;

        public static bool Listen(string address, int port)
        {
            try
            {
                listener = new TcpListener(IPAddress.Parse(address), port);
                listener.Start();
            }
            catch (Exception ex)
            {
                Debug.LogError("NetworkServer.Listen - " + ex.Message);
                return false;
            }
            active = true;
            var l = listener;
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient tcp;
                    try { tcp = l.AcceptTcpClient(); } catch (Exception) { return; }
                    tcp.NoDelay = true;
                    var conn = new NetworkConnection(tcp);
                    accepted.Enqueue(conn);
                    new Thread(() => Wire.Receive(tcp, incoming, conn)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            Debug.Log("NetworkServer listening on " + address + ":" + port);
            return true;
        }

        public static void Shutdown()
        {
            listener?.Stop();
            foreach (var c in connections.ToList()) c.Disconnect();
            connections.Clear();
            spawned.Clear();
            handlers.Clear();
            active = false;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;

        public static void Spawn(GameObject obj)
        {
            var id = obj.GetComponent<NetworkIdentity>();
            if (id == null || spawned.Contains(id)) return;
            id.netId = new NetworkInstanceId(++lastNetId);
            id.isServer = true;
            spawned.Add(id);
            foreach (var b in id.GetComponents<NetworkBehaviour>()) b.OnStartServer();
            id.RebuildObservers(true);
        }

        public static void Destroy(GameObject obj)
        {
            var id = obj.GetComponent<NetworkIdentity>();
            if (id != null)
            {
                spawned.Remove(id);
                foreach (var c in id.observerSet.ToList()) id.Hide(c);
            }
            Object.Destroy(obj);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            // A player without a NetworkIdentity makes the next line throw, whereas UNet's
            // AddPlayerForConnection logs an error and returns false.
            var id = player.GetComponent<NetworkIdentity>();
            id.connectionToClient = conn;
            conn.playerControllers.Add(new PlayerController { playerControllerId = playerControllerId, gameObject = player });
            Spawn(player);
            return true;
        }

        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            foreach (var pc in conn.playerControllers) if (pc.gameObject != null) Destroy(pc.gameObject);
            conn.playerControllers.Clear();
        }

        /// <summary>Connections, frames and disconnections that arrived, handled on the main thread.</summary>
        static void Receive()
        {
            while (accepted.TryDequeue(out NetworkConnection conn))
            {
                connections.Add(conn);
                manager?.OnServerConnect(conn);
            }
            while (incoming.TryDequeue(out var item))
            {
                NetworkConnection conn = item.Key;
                if (item.Value == null)
                {
                    if (!connections.Remove(conn)) continue;
                    foreach (var id in spawned) id.observerSet.Remove(conn);
                    manager?.OnServerDisconnect(conn);
                    continue;
                }
                switch ((string)item.Value["k"])
                {
                    case "addplayer":
                        conn.isReady = true;
                        manager?.OnServerAddPlayer(conn, (short)item.Value["c"]);
                        foreach (var id in spawned.ToList()) id.CheckObserver(conn);
                        break;
                    case "m":
                        short type = (short)item.Value["t"];
                        if (handlers.TryGetValue(type, out var h)) h(new NetworkMessage { msgType = type, conn = conn, body = (string)item.Value["b"] });
                        break;
                }
            }
        }

        /// <summary>Spawns objects for new observers and sends changed state, at the end of each frame.</summary>
        static void SendState()
        {
            // Changed state goes out once per frame for every changed field, with no send interval
            // or channel, unlike UNet, which sends a behaviour's dirty SyncVars at its send
            // interval.
            if (!active) return;
            foreach (var id in spawned.ToList())
            {
                if (id == null) { spawned.Remove(id); continue; }
                JObject changed = id.ChangedState();
                foreach (var conn in id.observerSet.ToList())
                {
                    if (!conn.visible.Contains(id)) id.Show(conn);
                    else if (changed.Count > 0) conn.SendFrame(new JObject { ["k"] = "sync", ["id"] = id.netId.Value, ["s"] = changed });
                }
            }
        }
    }

    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value) { Value = value; }
        public uint Value { get; }
        public override string ToString() => Value.ToString();
    }

    public class NetworkIdentity : MonoBehaviour
    {
        internal readonly HashSet<NetworkConnection> observerSet = new HashSet<NetworkConnection>();
        Dictionary<string, string> sentState = new Dictionary<string, string>();

        public NetworkInstanceId netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public bool hasAuthority => isLocalPlayer || isServer;
        public NetworkConnection connectionToClient { get; internal set; }
        public NetworkConnection connectionToServer { get; internal set; }
        public ReadOnlyCollection<NetworkConnection> observers => observerSet.ToList().AsReadOnly();

        /// <summary>Asks the behaviours for their observers (all ready connections unless one of them decides).</summary>
        public void RebuildObservers(bool initial)
        {
            if (!isServer) return;
            var set = new HashSet<NetworkConnection>();
            bool decided = false;
            foreach (var b in GetComponents<NetworkBehaviour>()) decided |= b.OnRebuildObservers(set, initial);
            if (!decided) set.UnionWith(NetworkServer.connections.Where(c => c.isReady && GetComponents<NetworkBehaviour>().All(b => b.OnCheckObserver(c))));
            foreach (var gone in observerSet.Where(c => !set.Contains(c)).ToList()) Hide(gone);
            observerSet.Clear();
            observerSet.UnionWith(set.Where(c => c != null && NetworkServer.connections.Contains(c)));
        }

        internal void CheckObserver(NetworkConnection conn)
        {
            if (GetComponents<NetworkBehaviour>().All(b => b.OnCheckObserver(conn))) observerSet.Add(conn);
        }

        internal IEnumerable<KeyValuePair<string, FieldInfo>> SyncFields()
        {
            var behaviours = GetComponents<NetworkBehaviour>();
            for (int i = 0; i < behaviours.Length; i++)
                foreach (var f in behaviours[i].GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.IsDefined(typeof(SyncVarAttribute), true) || typeof(SyncListBase).IsAssignableFrom(f.FieldType))
                        yield return new KeyValuePair<string, FieldInfo>(i + "." + f.Name, f);
        }

        JObject State()
        {
            var state = new JObject();
            var behaviours = GetComponents<NetworkBehaviour>();
            foreach (var kv in SyncFields())
            {
                object value = kv.Value.GetValue(behaviours[int.Parse(kv.Key.Split('.')[0])]);
                state[kv.Key] = Wire.Write(value is SyncListBase list ? list.Items : value);
            }
            return state;
        }

        internal JObject ChangedState()
        {
            var changed = new JObject();
            foreach (var p in State().Properties())
                if (!sentState.TryGetValue(p.Name, out string old) || old != (string)p.Value)
                {
                    changed[p.Name] = p.Value;
                    sentState[p.Name] = (string)p.Value;
                }
            return changed;
        }

        internal void Show(NetworkConnection conn)
        {
            conn.visible.Add(this);
            conn.SendFrame(new JObject
            {
                ["k"] = "spawn", ["id"] = netId.Value, ["asset"] = NetworkManager.AssetName(gameObject),
                ["own"] = connectionToClient == conn, ["s"] = State()
            });
        }

        internal void Hide(NetworkConnection conn)
        {
            observerSet.Remove(conn);
            if (conn.visible.Remove(this)) conn.SendFrame(new JObject { ["k"] = "destroy", ["id"] = netId.Value });
        }

        /// <summary>On a client: takes the server's values, calling hooks and list callbacks.</summary>
        internal void Apply(JObject state)
        {
            var behaviours = GetComponents<NetworkBehaviour>();
            foreach (var kv in SyncFields())
            {
                if (state[kv.Key] == null) continue;
                var owner = behaviours[int.Parse(kv.Key.Split('.')[0])];
                FieldInfo f = kv.Value;
                if (f.GetValue(owner) is SyncListBase list)
                {
                    list.Replace((string)state[kv.Key]);
                    continue;
                }
                object value = Wire.Read((string)state[kv.Key], f.FieldType);
                string hook = f.GetCustomAttribute<SyncVarAttribute>()?.hook;
                MethodInfo m = hook == null ? null : owner.GetType().GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Hooks are also called for the state in a spawn frame, because that state goes
                // through Apply too; UNet sets initial spawn values without calling hooks.
                if (m != null) m.Invoke(owner, new[] { value }); else f.SetValue(owner, value);
            }
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity => GetComponent<NetworkIdentity>();
        public bool isServer => identity != null && identity.isServer;
        public bool isClient => identity != null && identity.isClient;
        public bool isLocalPlayer => identity != null && identity.isLocalPlayer;
        public bool hasAuthority => identity != null && identity.hasAuthority;
        public NetworkInstanceId netId => identity.netId;
        public NetworkConnection connectionToClient => identity?.connectionToClient;
        public NetworkConnection connectionToServer => identity?.connectionToServer;

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual bool OnCheckObserver(NetworkConnection conn) => true;
        public virtual bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initialize) => false;
        /// <summary>
        /// Does nothing here: changes are found by comparing each synced field's JSON with what was
        /// last sent, whereas in UNet the dirty bit marks which SyncVars go out.
        /// </summary>
        public void SetDirtyBit(uint dirtyBit) { }
    }

    public abstract class SyncListBase
    {
        internal abstract IList Items { get; }
        internal abstract void Replace(string json);
    }

    public class SyncList<T> : SyncListBase, IList<T>
    {
        public enum Operation { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVE, OP_REMOVEAT, OP_SET, OP_DIRTY }
        public delegate void SyncListChanged(Operation op, int itemIndex);
        public SyncListChanged Callback;
        readonly List<T> items = new List<T>();

        internal override IList Items => items;

        /// <summary>
        /// The client gets the whole list as JSON. When the old items are an unchanged prefix of
        /// the new list, it reports OP_ADD for each new item; otherwise it reports a single
        /// OP_DIRTY at index 0. For example, old [a,b] and new [a,b,c] give OP_ADD 2, while new [b]
        /// gives OP_DIRTY 0. UNet sends each operation and calls Callback with the operation made
        /// on the server.
        /// </summary>
        internal override void Replace(string json)
        {
            var incoming = Wire.Read<List<T>>(json) ?? new List<T>();
            bool appended = incoming.Count >= items.Count && items.Select(i => Wire.Write(i)).SequenceEqual(incoming.Take(items.Count).Select(i => Wire.Write(i)));
            int old = items.Count;
            items.Clear();
            items.AddRange(incoming);
            if (!appended) Callback?.Invoke(Operation.OP_DIRTY, 0);
            else for (int i = old; i < items.Count; i++) Callback?.Invoke(Operation.OP_ADD, i);
        }

        void Changed(Operation op, int index) => Callback?.Invoke(op, index);

        public T this[int index] { get => items[index]; set { items[index] = value; Changed(Operation.OP_SET, index); } }
        public int Count => items.Count;
        public bool IsReadOnly => false;
        public void Add(T item) { items.Add(item); Changed(Operation.OP_ADD, items.Count - 1); }
        public void Clear() { items.Clear(); Changed(Operation.OP_CLEAR, 0); }
        public bool Contains(T item) => items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        public int IndexOf(T item) => items.IndexOf(item);
        public void Insert(int index, T item) { items.Insert(index, item); Changed(Operation.OP_INSERT, index); }
        public bool Remove(T item)
        {
            int i = items.IndexOf(item);
            if (i < 0) return false;
            items.RemoveAt(i);
            Changed(Operation.OP_REMOVE, i);
            return true;
        }
        public void RemoveAt(int index) { items.RemoveAt(index); Changed(Operation.OP_REMOVEAT, index); }
    }

    public class SyncListString : SyncList<string> { }

    public class SyncListStruct<T> : SyncList<T> where T : struct { }

    public class NetworkClient
    {
        readonly ConcurrentQueue<KeyValuePair<NetworkConnection, JObject>> incoming = new ConcurrentQueue<KeyValuePair<NetworkConnection, JObject>>();
        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        readonly Dictionary<uint, NetworkIdentity> objects = new Dictionary<uint, NetworkIdentity>();
        volatile bool connected, failed;
        bool notifiedConnect;
        internal NetworkManager manager;

        public NetworkClient()
        {
            EngineLoop.FrameStart += Receive;
        }

        public NetworkConnection connection { get; private set; }
        public bool isConnected => connected && connection != null && connection.isConnected;

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;

        public void Connect(string address, int port)
        {
            var tcp = new TcpClient { NoDelay = true };
            new Thread(() =>
            {
                try
                {
                    tcp.Connect(address, port);
                    connection = new NetworkConnection(tcp);
                    connected = true;
                    Wire.Receive(tcp, incoming, connection);
                }
                catch (Exception) { failed = true; }
            }) { IsBackground = true }.Start();
        }

        public bool Send(short msgType, MessageBase msg) => connection != null && connection.Send(msgType, msg);

        public void Disconnect()
        {
            connection?.Disconnect();
            connected = false;
        }

        public void Shutdown()
        {
            Disconnect();
            EngineLoop.FrameStart -= Receive;
            foreach (var id in objects.Values) if (id != null) Object.Destroy(id.gameObject);
            objects.Clear();
        }

        void Receive()
        {
            if (failed)
            {
                failed = false;
                manager?.OnClientDisconnect(connection);
                return;
            }
            if (connected && !notifiedConnect)
            {
                notifiedConnect = true;
                manager?.OnClientConnect(connection);
            }
            while (incoming.TryDequeue(out var item))
            {
                JObject frame = item.Value;
                if (frame == null)
                {
                    connected = false;
                    manager?.OnClientDisconnect(item.Key);
                    continue;
                }
                uint id = (uint?)frame["id"] ?? 0;
                switch ((string)frame["k"])
                {
                    case "m":
                        short type = (short)frame["t"];
                        if (handlers.TryGetValue(type, out var h)) h(new NetworkMessage { msgType = type, conn = item.Key, body = (string)frame["b"] });
                        break;
                    case "spawn":
                        GameObject prefab = manager?.FindPrefab((string)frame["asset"]);
                        if (prefab == null) { Debug.LogError("NetworkClient - no registered prefab " + frame["asset"]); break; }
                        // The copy keeps the prefab's own position and rotation; UNet's spawn
                        // message carries the server object's position, and the client places the
                        // object there.
                        GameObject go = Object.Instantiate(prefab);
                        var identity = go.GetComponent<NetworkIdentity>();
                        identity.netId = new NetworkInstanceId(id);
                        identity.isClient = true;
                        identity.isLocalPlayer = (bool)frame["own"];
                        identity.connectionToServer = connection;
                        objects[id] = identity;
                        identity.Apply((JObject)frame["s"]);
                        foreach (var b in go.GetComponents<NetworkBehaviour>()) b.OnStartClient();
                        if (identity.isLocalPlayer) foreach (var b in go.GetComponents<NetworkBehaviour>()) b.OnStartLocalPlayer();
                        break;
                    case "sync":
                        if (objects.TryGetValue(id, out var target) && target != null) target.Apply((JObject)frame["s"]);
                        break;
                    case "destroy":
                        if (objects.TryGetValue(id, out var gone) && gone != null) Object.Destroy(gone.gameObject);
                        objects.Remove(id);
                        break;
                }
            }
        }
    }

    public static class ClientScene
    {
        /// <summary>
        /// Only marks the connection on this side and sends nothing; the server treats a connection
        /// as ready when its addplayer frame arrives. UNet's ClientScene.Ready sends a ready
        /// message, and the server starts spawning objects for that client when it arrives.
        /// </summary>
        public static bool Ready(NetworkConnection conn) { conn.isReady = true; return true; }

        public static bool AddPlayer(NetworkConnection conn, short playerControllerId)
        {
            conn.SendFrame(new JObject { ["k"] = "addplayer", ["c"] = playerControllerId });
            return true;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        /// <summary>
        /// Not read anywhere here, so connections beyond this number are still accepted; UNet's
        /// NetworkManager limits the server to it.
        /// </summary>
        public int maxConnections = 4;
        public GameObject playerPrefab;
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        public bool autoCreatePlayer = true;
        public NetworkClient client;

        public static NetworkManager singleton { get; private set; }
        public bool isNetworkActive => NetworkServer.active || client != null;

        void Awake() => singleton = this;

        /// <summary>
        /// Prefabs are matched by name with "(Clone)" removed, and FindPrefab takes the first
        /// registered prefab with that name; UNet matches prefabs by the NetworkIdentity's assetId.
        /// </summary>
        internal static string AssetName(GameObject go) => go.name.Replace("(Clone)", "");

        internal GameObject FindPrefab(string asset) =>
            new[] { playerPrefab }.Concat(spawnPrefabs).FirstOrDefault(p => p != null && p.name == asset);

        public bool StartServer()
        {
            NetworkServer.manager = this;
            if (!NetworkServer.Listen(networkAddress == "localhost" ? "127.0.0.1" : networkAddress, networkPort)) return false;
            OnStartServer();
            return true;
        }

        public NetworkClient StartClient()
        {
            client = new NetworkClient { manager = this };
            OnStartClient(client);
            client.Connect(networkAddress == "localhost" ? "127.0.0.1" : networkAddress, networkPort);
            return client;
        }

        public void StopServer()
        {
            NetworkServer.Shutdown();
            OnStopServer();
        }

        public void StopClient()
        {
            OnStopClient();
            client?.Shutdown();
            client = null;
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopClient() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) => NetworkServer.DestroyPlayersForConnection(conn);

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            GameObject player = Instantiate(playerPrefab);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            if (autoCreatePlayer) ClientScene.AddPlayer(conn, 0);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();
    }
}
