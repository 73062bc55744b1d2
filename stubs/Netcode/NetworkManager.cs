// Stand-in for Unity.Netcode's NetworkManager (with NetworkConfig, NetworkClient, NetworkSpawnManager, NetworkSceneManager):
// the session's server runs in this process, other players are simulated clients (ConnectSimulatedClient, DisconnectClient, RunAs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    public class NetworkConfig
    {
        public bool ForceSamePrefabs = true;
    }

    public class NetworkClient
    {
        public ulong ClientId;
    }

    public class NetworkSpawnManager
    {
        /// <summary>Spawned objects, enumerated in spawn order.</summary>
        public readonly HashSet<NetworkObject> SpawnedObjectsList = new HashSet<NetworkObject>();

        internal void Add(NetworkObject no) => SpawnedObjectsList.Add(no);

        internal void Remove(NetworkObject no)
        {
            if (!SpawnedObjectsList.Contains(no)) return;
            // Rebuilt rather than removed in place, so that later additions still enumerate after the survivors.
            List<NetworkObject> rest = SpawnedObjectsList.Where(o => !ReferenceEquals(o, no)).ToList();
            SpawnedObjectsList.Clear();
            foreach (NetworkObject o in rest) SpawnedObjectsList.Add(o);
        }
    }

    public enum SceneEventProgressStatus
    {
        None, Started, SceneNotLoaded, SceneEventInProgress, InvalidSceneName, SceneFailedVerification,
        InternalNetcodeError, SceneManagementNotEnabled, ServerOnlyAction
    }

    /// <summary>Server-driven scene loads; the loaded scene's NetworkObjects spawn as it loads.</summary>
    public class NetworkSceneManager
    {
        private readonly NetworkManager m_NetworkManager;

        internal NetworkSceneManager(NetworkManager networkManager) { m_NetworkManager = networkManager; }

        public SceneEventProgressStatus LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            if (!m_NetworkManager.IsServer)
            {
                Debug.LogWarning("[Netcode] Only the server can start a scene event");
                return SceneEventProgressStatus.ServerOnlyAction;
            }
            if (string.IsNullOrEmpty(sceneName)) return SceneEventProgressStatus.InvalidSceneName;
            // NetworkManager spawns the new scene's NetworkObjects from its sceneLoaded handler.
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
            if (loadSceneMode == LoadSceneMode.Single && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != sceneName)
                return SceneEventProgressStatus.InvalidSceneName;
            return SceneEventProgressStatus.Started;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        private const float ConnectTimeoutSeconds = 10f;

        public static NetworkManager Singleton { get; private set; }

        /// <summary>The client on whose behalf calls are being made (NetworkManager.RunAs), if any.</summary>
        internal static ulong? CurrentRpcSender;

        public NetworkConfig NetworkConfig = new NetworkConfig();

        public NetworkSpawnManager SpawnManager { get; } = new NetworkSpawnManager();

        private NetworkSceneManager m_SceneManager;
        public NetworkSceneManager SceneManager => m_SceneManager ??= new NetworkSceneManager(this);

        public ulong LocalClientId { get; internal set; }
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsListening { get; private set; }
        /// <summary>The stand-in's Shutdown finishes before it returns, so no shutdown is ever left in progress.</summary>
        public bool ShutdownInProgress => false;
        public bool IsConnectedClient { get; private set; }

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        // Ids only grow, so ascending id order is connection order.
        private readonly SortedDictionary<ulong, NetworkClient> m_Clients = new SortedDictionary<ulong, NetworkClient>();

        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients => m_Clients;
        public IReadOnlyList<NetworkClient> ConnectedClientsList => m_Clients.Values.ToList();
        public IReadOnlyList<ulong> ConnectedClientsIds => m_Clients.Keys.ToList();

        internal ulong NextNetworkObjectId = 1;
        private ulong m_NextClientId = 1;

        // A client connecting to an address that is not served here: it fails after the timeout.
        private bool m_Connecting;
        private float m_ConnectElapsed;
        private string m_ConnectTarget;

        private void Awake()
        {
            Singleton = this;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDestroy()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            Shutdown();
            if (ReferenceEquals(Singleton, this)) Singleton = null;
        }

        private void Update()
        {
            if (!m_Connecting) return;
            m_ConnectElapsed += Time.deltaTime;
            if (m_ConnectElapsed < ConnectTimeoutSeconds) return;
            m_Connecting = false;
            Debug.LogWarning($"[Netcode] Failed to connect to server {m_ConnectTarget}: no answer after {ConnectTimeoutSeconds} s.");
            OnClientDisconnectCallback?.Invoke(LocalClientId);
            Shutdown();
        }

        private bool IsRunning => IsServer || IsClient || IsListening || m_Connecting;

        public bool StartServer()
        {
            if (IsRunning) { Debug.LogWarning("[Netcode] Cannot start Server while an instance is already running"); return false; }
            ResetSession();
            IsServer = IsListening = true;
            LocalClientId = ServerClientId;
            Debug.Log("[Netcode] Server started");
            SpawnSceneObjects();
            return true;
        }

        public bool StartHost()
        {
            if (IsRunning) { Debug.LogWarning("[Netcode] Cannot start Host while an instance is already running"); return false; }
            ResetSession();
            IsServer = IsHost = IsClient = IsListening = IsConnectedClient = true;
            LocalClientId = ServerClientId;
            AddClient(ServerClientId);
            Debug.Log("[Netcode] Host started (client 0)");
            SpawnSceneObjects();
            OnClientConnectedCallback?.Invoke(ServerClientId);
            return true;
        }

        /// <summary>
        /// Joins the session at the transport's address. A loopback address is served here (the server starts
        /// here if it is not running yet) and this process becomes the next client; any other address is not
        /// reachable and the connection fails after the timeout.
        /// </summary>
        public bool StartClient()
        {
            if (IsClient || m_Connecting) { Debug.LogWarning("[Netcode] Cannot start Client while an instance is already running"); return false; }
            UnityTransport transport = GetComponent<UnityTransport>();
            if (transport == null) { Debug.LogError("[Netcode] No transport has been selected!"); return false; }
            UnityTransport.ConnectionAddressData data = transport.ConnectionData;

            if (!IsLoopback(data.Address))
            {
                if (IsServer) { Debug.LogWarning("[Netcode] Cannot start Client while an instance is already running"); return false; }
                ResetSession();
                IsClient = true;
                m_Connecting = true;
                m_ConnectElapsed = 0f;
                m_ConnectTarget = $"{data.Address}:{data.Port}";
                Debug.Log($"[Netcode] Client connecting to {m_ConnectTarget}");
                return true;
            }

            bool startServer = !IsServer;
            if (startServer)
            {
                ResetSession();
                IsServer = IsListening = true;
            }
            ulong id = m_NextClientId++;
            IsClient = IsConnectedClient = true;
            IsHost = false;
            LocalClientId = id;
            AddClient(id);
            Debug.Log($"[Netcode] Client {id} connected to the session served here ({data.Address}:{data.Port})");
            if (startServer) SpawnSceneObjects();
            OnClientConnectedCallback?.Invoke(id);
            return true;
        }

        /// <summary>Despawns every spawned object (destroying those spawned from code), drops all clients; safe to repeat.</summary>
        public void Shutdown(bool discardMessageQueue = false)
        {
            if (!IsRunning) return;
            foreach (NetworkObject no in SpawnManager.SpawnedObjectsList.ToList())
            {
                bool destroy = !no.IsSceneObject;
                no.DespawnInternal();
                if (destroy && no != null) Destroy(no.gameObject);
            }
            ResetSession();
            Debug.Log("[Netcode] Shut down");
        }

        // ---- Stand-in hooks: simulated clients of the session served here ----

        /// <summary>A simulated client joins the session (next client id); the connected callback fires.</summary>
        public ulong ConnectSimulatedClient()
        {
            if (!IsServer) throw new InvalidOperationException("No session is served in this process: start a host or a server first");
            ulong id = m_NextClientId++;
            AddClient(id);
            Debug.Log($"[Netcode] Client {id} connected");
            OnClientConnectedCallback?.Invoke(id);
            return id;
        }

        /// <summary>
        /// Drops a client: it leaves the connected clients, the disconnect callback fires, then the objects it
        /// owned are despawned and destroyed, or handed to the server if DontDestroyWithOwner.
        /// </summary>
        public void DisconnectClient(ulong clientId)
        {
            if (!IsServer) throw new NotServerException("Only server can disconnect remote clients. Please use `Shutdown()` instead.");
            if (!m_Clients.ContainsKey(clientId)) return;
            if (IsHost && clientId == ServerClientId)
            {
                Debug.LogWarning("[Netcode] The host's own client cannot be disconnected; use Shutdown()");
                return;
            }
            RemoveClient(clientId);
            if (clientId == LocalClientId) IsClient = IsConnectedClient = false;
            Debug.Log($"[Netcode] Client {clientId} disconnected");
            OnClientDisconnectCallback?.Invoke(clientId);
            foreach (NetworkObject no in SpawnManager.SpawnedObjectsList.ToList())
            {
                if (!no.IsSpawned || no.OwnerClientId != clientId) continue;
                if (no.DontDestroyWithOwner) no.OwnerClientId = ServerClientId;
                else { no.DespawnInternal(); Destroy(no.gameObject); }
            }
        }

        /// <summary>While action runs, ServerRpcParams.Receive.SenderClientId (when not set explicitly) reads clientId.</summary>
        public static void RunAs(ulong clientId, Action action)
        {
            ulong? previous = CurrentRpcSender;
            CurrentRpcSender = clientId;
            try { action(); }
            finally { CurrentRpcSender = previous; }
        }

        // ---- internals ----

        private void ResetSession()
        {
            m_Clients.Clear();
            IsServer = IsHost = IsClient = IsListening = IsConnectedClient = false;
            m_Connecting = false;
            LocalClientId = ServerClientId;
            m_NextClientId = 1;
        }

        private void AddClient(ulong id)
        {
            m_Clients[id] = new NetworkClient { ClientId = id };
        }

        private void RemoveClient(ulong id)
        {
            m_Clients.Remove(id);
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (IsServer && IsListening) SpawnSceneObjects();
        }

        /// <summary>
        /// Spawns (owned by the server) every NetworkObject placed in the loaded scenes that is not spawned yet,
        /// in creation order. Inactive objects are left out: a prefab template is held inactive out of play.
        /// </summary>
        private void SpawnSceneObjects()
        {
            foreach (GameObject go in Engine.AllObjects.ToList())
            {
                if (go == null || !go.activeInHierarchy) continue;
                NetworkObject no = go.GetComponent<NetworkObject>();
                if (no == null)
                {
                    if (go.GetComponent<NetworkBehaviour>() != null && FindNetworkObjectUp(go.transform) == null)
                        Debug.LogWarning($"[Netcode] {go.name} has a NetworkBehaviour but no NetworkObject: not spawned");
                    continue;
                }
                if (no.IsSpawned) continue;
                no.SpawnInternal(this, ServerClientId, true);
            }
        }

        internal static NetworkObject FindNetworkObjectUp(Transform t)
        {
            for (; t is not null; t = t.parent)
            {
                NetworkObject no = t.GetComponent<NetworkObject>();
                if (no is not null) return no;
            }
            return null;
        }

        private static bool IsLoopback(string address)
        {
            if (string.IsNullOrWhiteSpace(address)) return false;
            string a = address.Trim().Trim('[', ']');
            if (string.Equals(a, "localhost", StringComparison.OrdinalIgnoreCase)) return true;
            return IPAddress.TryParse(a, out IPAddress ip) && IPAddress.IsLoopback(ip);
        }
    }
}
