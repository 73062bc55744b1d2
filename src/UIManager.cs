/*
 * Drives the lobby screen: it makes sure a persistent NetworkManager exists, wires the buttons,
 * starts a host or client after any running session has fully shut down, and forwards room actions
 * to RoomManager. Room list and game-start events are subscribed only once RoomRpcHandler reports
 * ready, either through its event or at once if RoomManager already holds a handler. When
 * GameScene loads on a non-host, hero selection starts. On a server-only instance nothing is wired
 * at all.
 */
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Unity.Collections;

public class UIManager : MonoBehaviour
{
    [Header("Connection")]
    public Button StartHostBtn;
    public Button StartClientBtn;
    public TMP_InputField IPInputField;
    public TMP_InputField PortInputField;

    [Header("Room")]
    public InputField RoomNameInput;
    public Button CreateBtn;
    public Button RefreshBtn;
    public Button StartGameBtn;
    public Button LeaveRoomBtn;
    public Button MatchmakingBtn;
    public Button ExitGameBtn;
    public Transform RoomListParent;
    public GameObject RoomItemPrefab;
    private NetworkManager _netManager;

    public string defaultServerIP = "203.0.113.10";
    public int defaultServerPort = 7777;
    public bool autoConnect = true; 

    private void Start()
    {
        // 在游戏结束后返回房间场景时，NetworkManager 可能残留并已被手动 DontDestroyOnLoad。
        // 若已经处于服务端运行态，强行初始化成 Client/Host 会阻止当前 Host 关闭，超时前刷新房间也会卡住。
        if (NetworkManager.Singleton != null &&
            NetworkManager.Singleton.IsServer &&
            !NetworkManager.Singleton.IsHost)
        {
            // Returning here leaves _netManager null and no button wired, which OnDestroy
            // tolerates by checking for null.
            return;
        }

        _netManager = NetworkManager.Singleton;
        if (_netManager == null)
        {
            GameObject netObj = new GameObject("NetworkManager");
            _netManager = netObj.AddComponent<NetworkManager>();
            netObj.AddComponent<UnityTransport>();
            DontDestroyOnLoad(netObj);
            Debug.Log("[UIManager] 创建 NetworkManager");
        }

        _netManager.NetworkConfig.ForceSamePrefabs = false;
        if (StartHostBtn != null) StartHostBtn.onClick.AddListener(OnClickStartHost);
        if (StartClientBtn != null) StartClientBtn.onClick.AddListener(OnClickStartClient);
        if (CreateBtn != null)
        {
            CreateBtn.onClick.AddListener(OnClickCreateRoom);
        }
        else
        {
            Debug.LogWarning("[UIManager] CreateBtn 未分配！");
        }
        if (RefreshBtn != null) RefreshBtn.onClick.AddListener(OnClickRefreshRoomList);
        if (StartGameBtn != null) StartGameBtn.onClick.AddListener(OnClickStartGameBtn);
        if (LeaveRoomBtn != null) LeaveRoomBtn.onClick.AddListener(OnClickLeaveRoom);
        if (MatchmakingBtn != null)
            MatchmakingBtn.onClick.AddListener(OnClickStartMatchmaking);
        if (ExitGameBtn != null) ExitGameBtn.onClick.AddListener(OnClickExitGame);
        _netManager.OnClientConnectedCallback += OnClientConnected;
        _netManager.OnClientDisconnectCallback += OnClientDisconnected;

        RoomRpcHandler.OnHandlerReady += OnRpcHandlerReady;

        // If the handler was spawned before this Start ran, its ready event has already fired, so
        // the setup is invoked directly.
        if (RoomManager.Instance?.RpcHandler != null)
        {
            OnRpcHandlerReady();
        }
    }

    private void OnRpcHandlerReady()
    {
        // Unsubscribing first means the event cannot call this again after Start invoked it
        // directly, which would double the room subscriptions below.
        RoomRpcHandler.OnHandlerReady -= OnRpcHandlerReady;
        Debug.Log("[UIManager] RpcHandler 已就绪");

        if (RoomManager.Instance != null)
        {
            RoomManager.Instance.OnRoomListUpdated += RefreshRoomList;
            RoomManager.Instance.OnGameStart += OnGameStart;
        }

        UpdateStartButtonState();

        // 主动请求一次房间列表
        RoomManager.Instance?.RequestRoomList();
    }

    private void ConnectToServer(string ip, int port)
    {
        // Reuses the manager's transport or adds one if missing, then points it at the given
        // address before StartClient reads it.
        var ut = _netManager.GetComponent<UnityTransport>();
        if (ut == null)
        {
            ut = _netManager.gameObject.AddComponent<UnityTransport>();
        }
        ut.SetConnectionData(ip, (ushort)port);

        Debug.Log($"[UIManager] 连接到服务器 {ip}:{port}");

        // 直接启动 Client，Netcode 会自动连接并同步
        if (!_netManager.StartClient())
        {
            Debug.LogError("[UIManager] StartClient() 失败！");
            return;
        }
        Debug.Log("[UIManager] StartClient() 已启动，等待连接...");
    }

    /// <summary>
    /// Removes every subscription made in Start and OnRpcHandlerReady. Removing a handler that was
    /// never added is a no-op for C# events, so this also works when Start returned early.
    /// </summary>
    private void OnDestroy()
    {
        RoomRpcHandler.OnHandlerReady -= OnRpcHandlerReady;
        if (_netManager != null)
        {
            _netManager.OnClientConnectedCallback -= OnClientConnected;
            _netManager.OnClientDisconnectCallback -= OnClientDisconnected;
        }

        if (RoomManager.Instance != null)
        {
            RoomManager.Instance.OnRoomListUpdated -= RefreshRoomList;
            RoomManager.Instance.OnGameStart -= OnGameStart;
        }
    }
    private void OnClientConnected(ulong clientId)
    {
        Debug.Log($"[UIManager] 已连接到服务器, clientId={clientId}");
    }
    private void OnClientDisconnected(ulong clientId)
    {
        Debug.LogWarning($"[UIManager] 断开连接: clientId={clientId}");
    }

    private void OnClickStartHost()
    {
        // 先关闭任何已有的 Client/Host 连接
        if (_netManager.IsClient || _netManager.IsHost || _netManager.IsServer)
        {
            _netManager.Shutdown();
        }

        var ut = _netManager.GetComponent<UnityTransport>();
        if (ut == null)
        {
            ut = _netManager.gameObject.AddComponent<UnityTransport>();
        }
        ut.SetConnectionData("0.0.0.0", 7777);
        // The transport is configured before waiting. If no session was running, the coroutine's
        // first check passes and StartHost runs in this same frame.
        StartCoroutine(AfterShutdown(() => _netManager.StartHost()));
    }

    /// <summary>Shutdown 在帧末才完成，期间 StartHost/StartClient 会被拒绝：等关闭完成再启动</summary>
    private IEnumerator AfterShutdown(System.Action start)
    {
        while (_netManager.ShutdownInProgress) yield return null;
        start();
    }

    private void OnClickStartClient()
    {
        // A second click while connected is ignored instead of dropping the live connection.
        if (_netManager.IsClient && _netManager.IsConnectedClient)
        {
            Debug.Log("[UIManager] 已连接服务器，忽略重复点击");
            return;
        }

        string ip = IPInputField?.text?.Trim();
        int port = 7777;
        // An empty or non-numeric port keeps the default 7777. An empty IP becomes the loopback
        // address, so with no input the client connects to a host on this machine.
        if (PortInputField != null && int.TryParse(PortInputField.text.Trim(), out int parsedPort))
        {
            port = parsedPort;
        }

        if (string.IsNullOrEmpty(ip))
        {
            ip = "127.0.0.1";
        }

        // 先关闭任何已有的 Client/Host 连接
        if (_netManager.IsClient || _netManager.IsHost || _netManager.IsServer)
        {
            _netManager.Shutdown();
        }

        // The lambda captures ip and port, so the values read now are used after shutdown
        // finishes.
        StartCoroutine(AfterShutdown(() => ConnectToServer(ip, port)));
    }

    private void OnClickCreateRoom()
    {
        string roomName = RoomNameInput?.text?.Trim();

        Debug.Log($"[UIManager] OnClickCreateRoom: roomName='{roomName}', RoomManager={RoomManager.Instance != null}, RpcHandler={RoomManager.Instance?.RpcHandler != null}");

        // A name that is empty or only whitespace, after Trim, is ignored without a message.
        if (string.IsNullOrEmpty(roomName))
        {
            return;
        }

        if (RoomManager.Instance == null)
        {
            Debug.LogWarning("[UIManager] RoomManager.Instance is null!");
            return;
        }

        // Room creation needs the networked handler. Until the server has spawned it, the click is
        // dropped with a warning rather than queued.
        if (RoomManager.Instance.RpcHandler == null)
        {
            Debug.LogWarning("[UIManager] RpcHandler 未就绪，等待服务器 Spawn RoomRpcHandler...");
            return;
        }

        // 检查 RpcHandler 状态
        var handler = RoomManager.Instance.RpcHandler;
        Debug.Log($"[UIManager] RpcHandler.IsSpawned={handler.IsSpawned}, NetworkObjectId={handler.NetworkObjectId}, OwnerClientId={handler.OwnerClientId}");
        Debug.Log($"[UIManager] IsClient={_netManager.IsClient}, IsHost={_netManager.IsHost}, IsServer={_netManager.IsServer}, IsConnectedClient={_netManager.IsConnectedClient}, LocalClientId={_netManager.LocalClientId}");

        RoomManager.Instance.CreateRoom(roomName);
    }

    private void OnClickStartGameBtn()
    {
        RoomManager.Instance?.StartGame();
    }

    private void OnClickRefreshRoomList()
    {
        RoomManager.Instance?.RequestRoomList();
    }

    private void OnClickStartMatchmaking()
    {
        RoomManager.Instance?.StartMatchmaking();
    }

    private void OnClickLeaveRoom()
    {
        // Clearing the local cache before RefreshRoomList empties the list at once instead of
        // showing old rooms until the next update.
        RoomManager.Instance?.LeaveRoom();
        RoomManager.Instance?.ClearLocalRoomList();
        RefreshRoomList();
    }

    private void OnClickExitGame()
    {
        if (_netManager != null)
        {
            _netManager.Shutdown();
        }
        Application.Quit();
    }

    private void OnClickJoinRoom(int roomIndex)
    {
        if (RoomManager.Instance == null)
        {
            return;
        }

        List<RoomInfoSnapshot> rooms = RoomManager.Instance.GetRoomList();
        // The index was captured when the button was built and is looked up again in the current
        // list, so it is range-checked in case the list has shrunk since then.
        if (roomIndex < 0 || roomIndex >= rooms.Count)
        {
            return;
        }

        RoomInfoSnapshot info = rooms[roomIndex];
        RoomManager.Instance.JoinRoom(info.RoomId.ToString());
    }

    private void OnGameStart(List<NetworkPlayerData> players, string roomId)
    {
        Debug.Log($"[UIManager] 游戏开始, roomId={roomId}");

        // 监听场景加载
        SceneManager.sceneLoaded += OnGameSceneLoaded;
    }

    private void OnGameSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != "GameScene") return;

        // 取消订阅
        SceneManager.sceneLoaded -= OnGameSceneLoaded;

        // 服务端（Host）已经自动初始化，不需要再调用 StartHeroSelection
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost)
        {
            return;
        }

        Debug.Log("[UIManager] GameScene loaded, starting hero selection");

        // On a client, hero selection starts only if its manager already exists when the
        // scene-loaded callback fires.
        if (HeroSelectionManager.Instance != null)
        {
            HeroSelectionManager.Instance.StartHeroSelection();
        }
    }

    private void UpdateStartButtonState()
    {
        if (StartGameBtn == null || RoomManager.Instance == null) return;

        bool isCreator = RoomManager.Instance.IsCurrentPlayerCreator();
        int playerCount = RoomManager.Instance.GetLocalRoomPlayerCount();
        // The game can start only at exactly 2 or 4 players. With 3, the button stays disabled
        // and, for the creator, shows the waiting text with 3 over the room maximum.
        bool isFull = playerCount == 2 || playerCount == 4;

        StartGameBtn.interactable = isCreator && isFull;

        // 动态更新按钮文字
        var btnText = StartGameBtn.GetComponentInChildren<TMP_Text>();
        if (btnText != null)
        {
            if (!isCreator)
                btnText.text = "等待房主开始...";
            else if (!isFull)
                btnText.text = $"等待玩家加入... ({playerCount}/{RoomManager.Instance.maxPlayersPerRoom})";
            else
                btnText.text = "开始游戏";
        }
    }

    public void RefreshRoomList()
    {
        Debug.Log($"[UIManager] RefreshRoomList called, cache count={RoomManager.Instance?.LocalRoomCache?.Count ?? -1}");
        if (RoomListParent == null || RoomManager.Instance == null) return;

        // Destroy takes effect at the end of the frame, so old items are gone before the next
        // render but are still children during this call.
        foreach (Transform child in RoomListParent)
        {
            Destroy(child.gameObject);
        }

        // 直接用局部缓存的快照生成列表（不依赖 NetworkList）
        List<RoomInfoSnapshot> rooms = RoomManager.Instance.GetRoomList();

        for (int i = 0; i < rooms.Count; i++)
        {
            var info = rooms[i];
            GameObject itemObj = Instantiate(RoomItemPrefab, RoomListParent);

            // The prefab is expected to hold children named RoomName and jointRoom; a missing
            // child just skips that part of the item.
            TextMeshProUGUI textField = itemObj.transform.Find("RoomName")?.GetComponent<TextMeshProUGUI>();
            if (textField != null)
            {
                textField.text = $"Room: {info.RoomId} | Players: {info.CurrentPlayers}/{RoomManager.Instance.maxPlayersPerRoom}";
            }

            Button joinButton = itemObj.transform.Find("jointRoom")?.GetComponent<Button>();
            if (joinButton != null)
            {
                // Full rooms get a disabled join button: with a maximum of 4, a room showing 4
                // players cannot be clicked.
                joinButton.interactable = info.CurrentPlayers < RoomManager.Instance.maxPlayersPerRoom;
                // Copying i gives each lambda its own index, because the loop variable itself is
                // shared by all iterations of a for loop.
                int roomIndex = i;
                joinButton.onClick.RemoveAllListeners();
                joinButton.onClick.AddListener(() => OnClickJoinRoom(roomIndex));
            }
        }

        // The start button is refreshed here too, since the player count it reads may have changed
        // along with the room list.
        UpdateStartButtonState();
    }

}
