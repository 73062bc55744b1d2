/*
 * Runs one networked round of hero picking, where each peer shows its own panel, option list and
 * countdown. A click highlights a hero, and Confirm sends only its name to the server, which looks
 * it up in its own list and records it against the sender's client id. When the number of
 * confirmations reaches the number of connected clients, the server spawns one owned NetworkPlayer
 * per seat. Three frames later it broadcasts the picks sorted by client id. Each client then waits
 * up to ten seconds for those players to sync, binds them to UI anchors and clones the chosen
 * heroes under them. If the countdown ends first, each client asks the server to pick a random
 * hero for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 英雄选择管理器 - 点击高亮，确认式选择，支持超时随机
/// 责任：
/// 1. 后台能力 - 计时器、玩家选择管理、RPC同步
/// 2. UI交互 - 点击高亮、确认/取消、随机指定
/// </summary>
public class HeroSelectionManager : NetworkBehaviour
{
    /// <summary>
    /// Per-player result broadcast once the round ends. The same NetworkSerialize method both
    /// writes and reads, so the order of its three SerializeValue calls is the wire layout.
    /// </summary>
    public struct PlayerHeroInfo : INetworkSerializable
    {
        public ulong playerId;
        public string heroName;
        public int seatId; // 0=未分配, 其余从1开始

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref playerId);
            serializer.SerializeValue(ref heroName);
            serializer.SerializeValue(ref seatId);
        }
    }
    /// <summary>
    /// These four UI references are overwritten by ShowSelectionUI from the HeroSelectPanel
    /// controller at the start of every round. Until then they are null, and several methods skip
    /// their work when they find them null.
    /// </summary>
    [Header("Hero Selection UI")]
    private Transform heroListParent; // 英雄列表容器
    private Button confirmButton;     // 确认按钮
    private Button cancelButton;      // 取消按钮

    [Header("Timer UI")]
    private Text timerText;           // 计时器文本

    [Header("Settings")]
    public float selectionTime = 30f; // 选择时间

    [Header("Role Spawn Settings")]
    public Transform targetRoleSpawnPoint;
    [Header("Network Player")]
    public GameObject networkPlayerPrefab;

    // 内部状态
    private float _currentTime;
    /// <summary>
    /// True from StartHeroSelection until the timeout or FinishSelection. It gates clicks and keeps
    /// the countdown loop running.
    /// </summary>
    private bool _isSelecting;
    private bool _allSelected; // 服务器：本轮已全部确认，之后的确认不再受理
    /// <summary>
    /// This is the local highlight only, and the server's confirmed choice lives in
    /// _playerSelections. _selectedIndex is the clicked child's sibling index, with -1 meaning
    /// nothing is highlighted.
    /// </summary>
    private CharacterData _selectedHero;
    private int _selectedIndex = -1;
    /// <summary>
    /// Rebuilt each round from heroListParent's children. On the server it is also the pool that
    /// random picks are drawn from.
    /// </summary>
    private List<CharacterData> _heroOptions = new List<CharacterData>();
    /// <summary>
    /// Server-side tables keyed by the RPC sender's client id. The count of _playerConfirmed is
    /// what gets compared against the number of connected clients.
    /// </summary>
    private Dictionary<ulong, CharacterData> _playerSelections = new Dictionary<ulong, CharacterData>();
    private Dictionary<ulong, bool> _playerConfirmed = new Dictionary<ulong, bool>();
    // 座位号分配：clientId -> seatId
    private Dictionary<ulong, int> _clientIdToSeatId = new Dictionary<ulong, int>();
    /// <summary>
    /// Stays 0 until NotifyAllHeroesSelectedClientRpc finds the local client in the broadcast list.
    /// </summary>
    private int _localPlayerSeatId = 0;
    /// <summary>
    /// Kept so that a restart can stop the previous countdown before starting a new one.
    /// </summary>
    private Coroutine _timerCoroutine;
    public static HeroSelectionManager Instance { get; private set; }

    /// <summary>
    /// Raised only where CheckAllPlayersSelected runs, which is inside server RPCs. It fires before
    /// any network player is spawned.
    /// </summary>
    public event Action OnAllPlayersSelected;

    /// <summary>
    /// The first instance wins: any later copy destroys its whole GameObject and returns before
    /// claiming Instance.
    /// </summary>
    private void Awake()
    {
        Debug.Log($"[HeroSelectionManager] Awake, Instance={Instance}");
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public override void OnDestroy()
    {
        // The singleton is cleared only when this object is the registered one, so a destroyed
        // duplicate does not wipe the live instance.
        if (Instance == this)
        {
            Instance = null;
        }
        base.OnDestroy();
    }

    // ============================================================
    // 开始选择
    // ============================================================
    public override void OnNetworkSpawn()
    {
        // Spawning only logs; the round starts only when StartHeroSelection is called.
        Debug.Log($"[HeroSelection] OnNetworkSpawn called, IsServer={IsServer}, IsHost={IsHost}");
    }

    public void StartHeroSelection()
    {
        // Stops a countdown that is already running, so two timers cannot both reach
        // OnSelectionTimeout.
        if (_isSelecting && _timerCoroutine != null)
        {
            StopCoroutine(_timerCoroutine);
            _timerCoroutine = null;
        }

        // Reads the role from NetworkManager.Singleton, and is false when there is no manager, so
        // no seats get assigned in that case.
        bool isServer = NetworkManager.Singleton != null && (NetworkManager.Singleton.IsServer || NetworkManager.Singleton.IsHost);
        Debug.Log($"[HeroSelection] StartHeroSelection, IsServerOrHost={isServer}");

        _isSelecting = true;
        _selectedHero = null;
        _selectedIndex = -1;
        _heroOptions.Clear();
        _playerSelections.Clear();
        _playerConfirmed.Clear();
        // Note that _clientIdToSeatId is not cleared here; AssignSeats clears and rebuilds it, and
        // only on a server.
        _allSelected = false;

        // 服务器端分配座位（用于后续生成网络玩家）
        if (isServer)
        {
            AssignSeats();
        }

        // ShowSelectionUI must run before CollectHeroOptions because it fills heroListParent. With
        // that still null, the option list would stay empty.
        ShowSelectionUI();
        CollectHeroOptions();
        _timerCoroutine = StartCoroutine(SelectionTimer());
    }
    /// <summary>
    /// 服务器端：按clientId排序分配座位号
    /// 规则：本地角色（Host）固定位置1，其余按clientId升序分配
    /// </summary>
    private void AssignSeats()
    {
        // Seats are taken from whoever is connected at this moment, so a client that joins later
        // has no seat for this round.
        if (NetworkManager.Singleton == null) return;

        var clientIds = new List<ulong>(NetworkManager.Singleton.ConnectedClients.Keys);
        if (clientIds.Count == 0) return;

        // 确保本地玩家（Host）分配到座位1，其余按clientId升序分配
        clientIds.Sort((a, b) =>
        {
            bool aIsLocal = a == NetworkManager.Singleton.LocalClientId;
            bool bIsLocal = b == NetworkManager.Singleton.LocalClientId;
            if (aIsLocal && !bIsLocal) return -1;
            if (!aIsLocal && bIsLocal) return 1;
            return a.CompareTo(b);
        });

        _clientIdToSeatId.Clear();
        for (int i = 0; i < clientIds.Count; i++)
        {
            // Seats are 1-based, and 0 is reserved to mean "unassigned". In the example above,
            // clients 0, 1 and 2 get seats 1, 2 and 3.
            _clientIdToSeatId[clientIds[i]] = i + 1;
            Debug.Log($"[HeroSelection] Assigned seat {i+1} to client {clientIds[i]}");
        }
    }

    /// <summary>
    /// 根据 CharacterData 的名称在 heroListParent 中查找英雄实例
    /// </summary>
    private CharacterData FindHeroDataByName(string heroName)
    {
        // Used by the server to turn a name received over RPC back into its own CharacterData. If
        // two children share a name, the first one wins, and no match returns null.
        if (heroListParent == null) return null;

        for (int i = 0; i < heroListParent.childCount; i++)
        {
            var charInteraction = heroListParent.GetChild(i).GetComponent<CharacterUnitInteraction>();
            if (charInteraction != null && charInteraction.combatUnit != null && charInteraction.combatUnit.data != null)
            {
                if (charInteraction.combatUnit.data.characterName == heroName)
                {
                    return charInteraction.combatUnit.data;
                }
            }
        }
        return null;
    }

    private void CollectHeroOptions()
    {
        // Cleared before filling, so calling this again never leaves duplicate entries.
        _heroOptions.Clear();

        if (heroListParent == null) return;

        // 直接遍历 heroListParent 大厅中的所有角色模型
        for (int i = 0; i < heroListParent.childCount; i++)
        {
            var charInteraction = heroListParent.GetChild(i).GetComponent<CharacterUnitInteraction>();

            // CharacterData 位于 CombatUnit 中
            if (charInteraction != null && charInteraction.combatUnit != null && charInteraction.combatUnit.data != null)
            {
                // 加入可选择的英雄数据列表
                _heroOptions.Add(charInteraction.combatUnit.data);
            }
        }

        Debug.Log($"[HeroSelection] Found {_heroOptions.Count} hero options");
    }

    // ============================================================
    // 点击英雄 → 高亮 + 启用确认按钮 (UI 交互)
    // ============================================================
    /// <summary>
    /// 处理英雄点击事件
    /// </summary>
    public void OnHeroClicked(CharacterUnitInteraction clickedUnit)
    {
        // Clicks are ignored outside a round and for units that have no CharacterData.
        if (!_isSelecting || clickedUnit == null || clickedUnit.combatUnit == null)
            return;

        CharacterData heroData = clickedUnit.combatUnit.data;
        if (heroData == null) return;

        // 如果已经选中了该英雄，再次点击则取消选择
        if (_selectedHero == heroData)
        {
            OnClickCancel();
            return;
        }

        // 1. 记录选中的英雄信息
        _selectedHero = heroData;
        // A sibling index equals the child index i used in the loop below, which is why comparing
        // the two picks out the clicked child.
        _selectedIndex = clickedUnit.transform.GetSiblingIndex();

        // 2. 遍历所有英雄，处理边框高亮（其他英雄取消高亮）
        for (int i = 0; i < heroListParent.childCount; i++)
        {
            var outline = heroListParent.GetChild(i).GetComponent<Outline>();
            if (outline != null)
            {
                // 如果是当前点击的英雄，开启边框；否则关闭
                outline.enabled = (i == _selectedIndex);
            }
        }

        // 3. 启用确认按钮，允许玩家确认选择
        if (confirmButton != null)
        {
            confirmButton.interactable = true;
        }

    }

    /// <summary>
    /// 通过 CharacterData 名称查找英雄实例
    /// </summary>
    public CharacterUnitInteraction FindHeroInteractionByName(string heroName)
    {
        // Returns the component rather than the data, so BindNetworkPlayersWhenReady can clone the
        // whole hero GameObject.
        if (heroListParent == null) return null;

        for (int i = 0; i < heroListParent.childCount; i++)
        {
            var charInteraction = heroListParent.GetChild(i).GetComponent<CharacterUnitInteraction>();
            if (charInteraction != null && charInteraction.combatUnit != null && charInteraction.combatUnit.data != null)
            {
                if (charInteraction.combatUnit.data.characterName == heroName)
                    return charInteraction;
            }
        }
        return null;
    }

    // ============================================================
    // 显示选择面板
    // ============================================================
    private void ShowSelectionUI()
    {
        Debug.Log($"[HeroSelection] ShowSelectionUI: PanelManager={PanelManager.Instance != null}");
        // If PanelManager is missing, or the panel has no controller, the UI references keep
        // whatever values they held before.
        PanelManager.Instance?.Open("HeroSelectPanel");

        // 从面板获取控制器并绑定UI引用
        var panelInstance = PanelManager.Instance?.GetInstance("HeroSelectPanel");
        if (panelInstance != null)
        {
            var controller = panelInstance.GetComponent<HeroSelectPanelController>();
            if (controller != null)
            {
                heroListParent = controller.heroListParent;
                confirmButton = controller.confirmButton;
                cancelButton = controller.cancelButton;
                timerText = controller.timerText;

            }
        }

        // 初始化计时器
        if (timerText != null)
        {
            // Shows the full time at once, before the countdown's first frame runs.
            timerText.text = Mathf.CeilToInt(selectionTime).ToString();
        }

        // 初始禁用确认/取消按钮
        if (confirmButton != null)
        {
            confirmButton.interactable = false;
        }
        if (cancelButton != null)
        {
            cancelButton.interactable = false;
        }

        // 绑定按钮事件
        if (confirmButton != null)
        {
            // Listeners are removed before adding, because this runs every round; without that
            // step a second round would call OnClickConfirm twice per click.
            confirmButton.onClick.RemoveAllListeners();
            confirmButton.onClick.AddListener(OnClickConfirm);
        }

        if (cancelButton != null)
        {
            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(OnClickCancel);
        }
    }

    // ============================================================
    // 确认 / 取消按钮事件
    // ============================================================
    public void OnClickConfirm()
    {
        // Only the name crosses the network. The server resolves it with FindHeroDataByName, and a
        // name with no match there is dropped without any reply, so the buttons stay disabled.
        if (_selectedHero == null) return;

        // 发送 RPC 确认选择
        ConfirmSelectionServerRpc(_selectedHero.characterName);

        // 确认后禁用按钮，防止重复操作
        if (confirmButton != null)
            confirmButton.interactable = false;
        if (cancelButton != null)
            cancelButton.interactable = false;
    }

    public void OnClickCancel()
    {
        // Clears both the data and the index, so the next click on any hero highlights it rather
        // than toggling it off.
        _selectedHero = null;
        _selectedIndex = -1;

        // 移除所有英雄高亮
        for (int i = 0; i < heroListParent.childCount; i++)
        {
            var outline = heroListParent.GetChild(i).GetComponent<Outline>();
            if (outline != null)
            {
                outline.enabled = false;
            }
        }

        // 关闭属性面板（如果打开的话）
        CharacterTooltipController.EnsureInstance();
        if (CharacterTooltipController.Instance != null)
        {
            CharacterTooltipController.Instance.ClosePanel();
        }

        // 取消后禁用确认/取消按钮
        if (confirmButton != null)
            confirmButton.interactable = false;
        if (cancelButton != null)
            cancelButton.interactable = false;
    }

    /// <summary>供外部统一启用/禁用确认和取消按钮</summary>
    public void UpdateConfirmCancelButtons(bool enabled)
    {
        if (confirmButton != null)
            confirmButton.interactable = enabled;
        if (cancelButton != null)
            cancelButton.interactable = enabled;
    }

    // ============================================================
    // RPC: 确认英雄选择
    // ============================================================
    [ServerRpc(RequireOwnership = false)]
    private void ConfirmSelectionServerRpc(string heroName, ServerRpcParams rpcParams = default)
    {
        // 安全检查
        if (!NetworkManager.Singleton.IsListening) return;
        // Once everyone has confirmed, the round is settled: a late confirmation changes nothing.
        if (_allSelected) return;

        // The id comes from the RPC's sender, so each client can only set its own entry, whatever
        // it sends.
        ulong playerId = rpcParams.Receive.SenderClientId;

        // Server 根据名称重新查找英雄
        CharacterData character = FindHeroDataByName(heroName);
        if (character == null) return;

        // A later confirmation from the same player overwrites the earlier hero. Since the tables
        // are keyed by id, it never raises the confirmed count.
        _playerSelections[playerId] = character;
        _playerConfirmed[playerId] = true;

        Debug.Log($"[HeroSelection] Player {playerId} selected hero: {heroName}");

        // 通知客户端确认成功
        NotifySelectionConfirmedClientRpc(playerId);

        // 检查是否所有人都确认了
        CheckAllPlayersSelected();
    }

    /// <summary>
    /// 通知客户端确认选择成功
    /// </summary>
    [ClientRpc]
    private void NotifySelectionConfirmedClientRpc(ulong playerId)
    {
        Debug.Log($"[HeroSelection] Player {playerId} confirmed selection");
    }

    // ============================================================
    // 检查所有玩家是否完成选择
    // ============================================================
    private void CheckAllPlayersSelected()
    {
        // For example, with three connected clients the round completes on the third distinct
        // confirmation. Because the check is ">=", a drop in the connected count can also complete
        // it.
        int totalPlayers = NetworkManager.Singleton.ConnectedClients.Count;
        Debug.Log($"[HeroSelection] CheckAllPlayersSelected: confirmed={_playerConfirmed.Count}/{totalPlayers}, IsServer={IsServer}, IsHost={IsHost}");

        if (_playerConfirmed.Count >= totalPlayers)
        {
            // Set before anything else so that confirmations arriving after this point return
            // early in ConfirmSelectionServerRpc.
            _allSelected = true;
            Debug.Log("[HeroSelection] All players confirmed! Calling NotifyAllPlayersSelected...");
            OnAllPlayersSelected?.Invoke();
            NotifyAllPlayersSelected();
        }
    }

    // ============================================================
    // 通知所有玩家选择完成
    // ============================================================
    private void NotifyAllPlayersSelected()
    {
        Debug.Log($"[HeroSelection] NotifyAllPlayersSelected: IsServer={IsServer}, prefab={networkPlayerPrefab?.name ?? "NULL"}, selections={_playerSelections.Count}, seatMap={_clientIdToSeatId.Count}");

        // 服务器端生成网络玩家
        if (IsServer)
        {
            // Players are spawned and their seat values written before the delayed broadcast, so
            // the seats sent to clients already exist on the server.
            SpawnNetworkPlayers();
        }
        else
        {
            Debug.LogWarning("[HeroSelection] NotifyAllPlayersSelected called on client, skipping spawn!");
        }

        // 本地客户端发送英雄信息（延迟3帧，让NetworkBehaviour和服务器对象完全就绪）
        StartCoroutine(SendHeroInfoDelayed());
    }
    /// <summary>
    /// Runs on the server. It broadcasts the results and the completion notice only after the wait
    /// below.
    /// </summary>
    private IEnumerator SendHeroInfoDelayed()
    {
        // yield 3次，让 NetworkObject 在客户端完成注册
        yield return null;
        yield return null;
        yield return null;

        // 发送各玩家角色信息给客户端用于绑定，按 clientId 升序排列
        var heroInfos = new PlayerHeroInfo[_playerSelections.Count];
        var playerIds = new List<ulong>(_playerSelections.Keys);
        playerIds.Sort(); // 按 clientId 升序
        int idx = 0;
        foreach (ulong playerId in playerIds)
        {
            var heroData = _playerSelections[playerId];
            // On the server this normally resolves through _clientIdToSeatId; a player missing
            // from that map gets seat 0.
            int seatId = GetPlayerSeatId(playerId);
            heroInfos[idx] = new PlayerHeroInfo
            {
                playerId = playerId,
                heroName = heroData.characterName,
                seatId = seatId
            };
            Debug.Log($"[HeroSelection] Server heroInfo[{idx}]: playerId={playerId}, hero={heroInfos[idx].heroName}, seatId={seatId}");
            idx++;
        }

        // ClientRpcs also execute on a host, so the host binds its UI through this same path.
        NotifyAllHeroesSelectedClientRpc(heroInfos);

        // 发送英雄选择完成通知（用于牌堆和回合系统）
        NotifyHeroSelectionCompletedClientRpc();

        // 专用服务器不执行 ClientRpc，直接触发
        if (IsServer && !IsHost && GameStartManager.Instance != null)
        {
            GameStartManager.Instance.OnHeroSelectionCompleted();
        }
    }

    // ============================================================
    // 服务器端生成所有网络玩家
    // ============================================================
    private void SpawnNetworkPlayers()
    {
        Debug.Log($"[HeroSelection] SpawnNetworkPlayers entered: IsServer={IsServer}, prefab={(networkPlayerPrefab != null ? networkPlayerPrefab.name : "NULL")}, players={_clientIdToSeatId.Count}");
        // Clients return at once; only the server may spawn network objects.
        if (!IsServer) return;

        if (networkPlayerPrefab == null)
        {
            Debug.LogError("[HeroSelection] networkPlayerPrefab is not assigned! Please assign it in the Inspector.");
            return;
        }

        // An empty map means AssignSeats did not run or found no connected clients at round start.
        if (_clientIdToSeatId.Count == 0)
        {
            Debug.LogError("[HeroSelection] _clientIdToSeatId is empty! Seats were not assigned.");
            return;
        }

        // There is one object per seated client. A seated client with no recorded pick still gets
        // an object, but only its seat is set.
        foreach (var kvp in _clientIdToSeatId)
        {
            ulong clientId = kvp.Key;
            int seatId = kvp.Value;

            GameObject npGO = Instantiate(networkPlayerPrefab);
            NetworkObject no = npGO.GetComponent<NetworkObject>();
            NetworkPlayer np = npGO.GetComponent<NetworkPlayer>();

            Debug.Log($"[HeroSelection] Instantiated: name={npGO.name}, scene={npGO.scene.name}, no={no != null}, np={np != null}");

            if (no == null || np == null)
            {
                Debug.LogError($"[HeroSelection] networkPlayerPrefab missing NetworkObject or NetworkPlayer component!");
                Destroy(npGO);
                continue;
            }

            no.DontDestroyWithOwner = true;  // 防止客户端销毁时，服务器也销毁

            // 生成并分配所有权给对应客户端
            try
            {
                // SpawnWithOwnership hands ownership to the seat's client. If it throws, the local
                // instance is destroyed and the loop moves on to the next seat.
                no.SpawnWithOwnership(clientId);
                Debug.Log($"[HeroSelection] Spawned OK: client={clientId}, seatId={seatId}, netObjId={no.NetworkObjectId}, IsSpawned={no.IsSpawned}");
            }
            catch (Exception e)
            {
                Debug.LogError($"[HeroSelection] Spawn FAILED: {e.Message}\n{e.StackTrace}");
                Destroy(npGO);
                continue;
            }

            // 设置座位号和角色
            np.networkSeatId.Value = seatId;

            if (_playerSelections.TryGetValue(clientId, out var heroData))
            {
                np.InitializeFromCharacterData(heroData);
            }

            Debug.Log($"[HeroSelection] Set seatId={seatId}, np.networkSeatId.Value={np.networkSeatId.Value}");
        }

        // 验证生成结果
        int spawnedCount = 0;
        // Counts all spawned NetworkPlayers, for the log only.
        foreach (var no in NetworkManager.Singleton.SpawnManager.SpawnedObjectsList)
        {
            if (no.GetComponent<NetworkPlayer>() != null)
            {
                spawnedCount++;
            }
        }
        Debug.Log($"[HeroSelection] After spawn: {spawnedCount} NetworkPlayers in SpawnedObjectsList");
    }

    /// <summary>
    /// 客户端收到所有英雄选择结果后，绑定网络玩家到 UI
    /// </summary>
    [ClientRpc]
    private void NotifyAllHeroesSelectedClientRpc(PlayerHeroInfo[] heroInfos)
    {
        // If the network has already shut down when this arrives, nothing is bound.
        if (!NetworkManager.Singleton.IsListening) return;

        Debug.Log($"[HeroSelection] NotifyAllHeroesSelectedClientRpc: {heroInfos.Length} heroes, IsServer={IsServer}, IsClient={IsClient}, IsHost={IsHost}");

        // 输出已同步到本地的 NetworkObject
        var allObjects = NetworkManager.Singleton.SpawnManager.SpawnedObjectsList;
        Debug.Log($"[HeroSelection] SpawnedObjects count: {allObjects.Count}, ConnectedClientId={NetworkManager.Singleton.LocalClientId}");
        foreach (var no in allObjects)
        {
            var np = no.GetComponent<NetworkPlayer>();
            Debug.Log($"[HeroSelection]   SpawnedObject: {no.name}, NetworkPlayer={np != null}, seatId={np?.networkSeatId.Value ?? -1}, owner={no.OwnerClientId}");
        }
        foreach (var h in heroInfos)
        {
            var found = NetworkPlayer.GetBySeatId(h.seatId);
            Debug.Log($"[HeroSelection]   GetBySeatId({h.seatId}): {(found != null ? "FOUND" : "NOT FOUND")}");
        }

        // 延迟检查 NetworkObject 是否已同步
        StartCoroutine(CheckSpawnDelayed(heroInfos));

        // 计算本地玩家的座位号
        ulong localClientId = NetworkManager.Singleton.LocalClientId;
        int localSeat = 0;
        // For example, local client id 1 finds its entry and takes seat 2. If the local id is not
        // in the list, localSeat stays 0.
        for (int i = 0; i < heroInfos.Length; i++)
        {
            Debug.Log($"[HeroSelection] Client heroInfo[{i}]: playerId={heroInfos[i].playerId}, hero={heroInfos[i].heroName}, seatId={heroInfos[i].seatId}, localClientId={localClientId}");
            if (heroInfos[i].playerId == localClientId)
            {
                localSeat = heroInfos[i].seatId;
                break;
            }
        }
        // Cached so that GetPlayerSeatId answers for the local client first from this value.
        _localPlayerSeatId = localSeat;

        // 延迟绑定，等待网络同步完成
        StartCoroutine(BindNetworkPlayersWhenReady(heroInfos, localClientId));
    }

    /// <summary>
    /// 等待所有 NetworkPlayer 网络对象就绪后再绑定
    /// </summary>
    private IEnumerator BindNetworkPlayersWhenReady(PlayerHeroInfo[] heroInfos, ulong localClientId)
    {
        // The timeout is the sum of frame deltaTimes, and the seat map is rebuilt from scratch on
        // every pass of the loop.
        float timeout = 10f;
        float elapsed = 0f;
        Dictionary<int, NetworkPlayer> seatToNetworkPlayer = new Dictionary<int, NetworkPlayer>();

        Debug.Log($"[HeroSelection] BindNetworkPlayersWhenReady: waiting for {heroInfos.Length} NetworkPlayers");

        while (elapsed < timeout)
        {
            seatToNetworkPlayer.Clear();

            // 从所有已同步的对象中收集 NetworkPlayer
            foreach (var no in NetworkManager.Singleton.SpawnManager.SpawnedObjectsList)
            {
                var np = no.GetComponent<NetworkPlayer>();
                // Objects whose seat is still 0 are skipped, so a player whose seat has not
                // arrived yet is never keyed under seat 0.
                if (np != null && np.networkSeatId.Value > 0)
                {
                    seatToNetworkPlayer[np.networkSeatId.Value] = np;
                }
            }

            // 同时从静态缓存查找（处理 Host 模式下 SpawnedObjectsList 可能延迟的情况）
            foreach (var h in heroInfos)
            {
                // The static lookup only fills seats still missing after the spawned-object scan.
                if (!seatToNetworkPlayer.ContainsKey(h.seatId))
                {
                    var np = NetworkPlayer.GetBySeatId(h.seatId);
                    if (np != null)
                    {
                        seatToNetworkPlayer[h.seatId] = np;
                    }
                }
            }

            Debug.Log($"[HeroSelection] Found {seatToNetworkPlayer.Count} NetworkPlayers so far (need {heroInfos.Length}), elapsed={elapsed:F1}s");

            // 检查是否所有需要的玩家都已找到
            bool allFound = true;
            foreach (var h in heroInfos)
            {
                if (!seatToNetworkPlayer.ContainsKey(h.seatId))
                {
                    allFound = false;
                    break;
                }
            }

            // The loop exits early once every broadcast seat is found. After the timeout it
            // continues with whatever was found, and aborts only if nothing at all was found.
            if (allFound) break;

            elapsed += Time.deltaTime;
            yield return null;
        }

        if (seatToNetworkPlayer.Count == 0)
        {
            Debug.LogError("[HeroSelection] No NetworkPlayer objects found after timeout! Check that networkPlayerPrefab is assigned and has NetworkObject+NetworkPlayer components.");
            yield break;
        }

        // 绑定每个 PlayerUIAnchor
        var characterToUnitMap = new Dictionary<int, CombatUnit>();
        CombatUnit localCombatUnit = null;

        // 查找所有场景中的 PlayerUIAnchor - 改用按座位ID查找而不是依赖顺序
        PlayerUIAnchor[] allAnchors = FindObjectsByType<PlayerUIAnchor>(FindObjectsSortMode.None);
        // If two anchors share a seatId, the one found last is kept.
        Dictionary<int, PlayerUIAnchor> anchorBySeatId = new Dictionary<int, PlayerUIAnchor>();
        foreach (var anchor in allAnchors)
        {
            anchorBySeatId[anchor.seatId] = anchor;
            Debug.Log($"[HeroSelection] Found PlayerUIAnchor: seatId={anchor.seatId}, name={anchor.gameObject.name}");
        }

        for (int i = 0; i < heroInfos.Length; i++)
        {
            var info = heroInfos[i];
            bool isLocalPlayer = (info.playerId == localClientId);

            if (!seatToNetworkPlayer.TryGetValue(info.seatId, out var networkPlayer))
            {
                Debug.LogWarning($"[HeroSelection] NetworkPlayer not found for seatId={info.seatId}");
                continue;
            }

            // 校准布局：本地玩家无论座位号如何都放在下方 P1(1)；
            // 远端玩家映射到上方 P3(3)。
            int anchorSeatId = isLocalPlayer ? 1 : 3;

            // 根据座位号查找对应的锚点，而不是依赖顺序
            if (!anchorBySeatId.TryGetValue(anchorSeatId, out var anchor))
            {
                Debug.LogWarning($"[HeroSelection] PlayerUIAnchor not found for anchorSeatId={anchorSeatId}, isLocal={isLocalPlayer}");
                continue;
            }

            // The anchor is bound before the hero is looked up, so if the source hero is missing
            // below, the anchor stays bound with no hero under it.
            anchor.BindToPlayer(networkPlayer);

            // 查找对应的英雄数据
            var interaction = FindHeroInteractionByName(info.heroName);
            if (interaction == null)
            {
                Debug.LogWarning($"[HeroSelection] Source hero not found: {info.heroName}");
                continue;
            }

            // 实例化副本
            GameObject heroCopy = Instantiate(interaction.gameObject, anchor.transform);
            heroCopy.name = $"Hero_{info.heroName}_Seat{info.seatId}";
            
            // 重置 RectTransform，让角色撑满面板
            RectTransform rect = heroCopy.GetComponent<RectTransform>();
            if (rect != null)
            {
                // Stretches the clone to fill the anchor by making the anchors span 0 to 1 and
                // setting all offsets to zero.
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.sizeDelta = Vector2.zero;
                rect.anchoredPosition = Vector2.zero;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
            }

            // 将 Side 也移到 heroCopy 下，使其随英雄动画移动
            var sideTrans = anchor.transform.Find("Side");
            if (sideTrans != null)
            {
                sideTrans.SetParent(heroCopy.transform);
                
                // 重置 Side 的 RectTransform
                var sideRect = sideTrans.GetComponent<RectTransform>();
                if (sideRect != null)
                {
                    sideRect.anchorMin = Vector2.zero;
                    sideRect.anchorMax = Vector2.one;
                    sideRect.sizeDelta = Vector2.zero;
                    sideRect.anchoredPosition = Vector2.zero;
                    sideRect.offsetMin = Vector2.zero;
                    sideRect.offsetMax = Vector2.zero;
                }
                
                // 放到最前，使其渲染在其他子元素之下
                sideTrans.SetAsFirstSibling();
            }

            Debug.Log($"[HeroSelection] Hero instantiated: {heroCopy.name} under {anchor.gameObject.name}");

            CombatUnit combatUnit = heroCopy.GetComponent<CombatUnit>();
            if (combatUnit != null)
            {
                // The seat is copied onto the clone before binding, and the map below is keyed by
                // this value.
                combatUnit.seatId = info.seatId;
                Debug.Log($"[HeroSelection] CombatUnit init: hero={info.heroName}, seatId={info.seatId}, isLocal={isLocalPlayer}, npSeatId={networkPlayer.networkSeatId.Value}");
                
                // 在绑定到 NetworkPlayer 之前先初始化满状态
                combatUnit.InitializeFullStatus();

                // 绑定到网络玩家
                combatUnit.BindNetworkPlayer(networkPlayer);

                // Units with seat 0 stay out of the map. The local unit's own seat is included in
                // it.
                if (combatUnit.seatId > 0)
                {
                    characterToUnitMap[combatUnit.seatId] = combatUnit;
                }

                if (isLocalPlayer)
                {
                    localCombatUnit = combatUnit;
                    // 绑定本地英雄数据到 ActionPanel
                    if (ActionPanelController.Instance != null)
                    {
                        ActionPanelController.Instance.BindCombatUnit(combatUnit);
                    }
                    // 绑定本地英雄数据到 StatusPanel
                    if (StatusPanelController.Instance != null)
                    {
                        // The data comes from the source lobby unit, while the health and shield
                        // come from the NetworkPlayer's synced values: its maxHealth and
                        // currentShield.
                        var data = interaction.combatUnit?.data;
                        Debug.Log($"[HeroSelection] StatusPanel init: heroData={data?.characterName ?? "NULL"}, StatusPanel={StatusPanelController.Instance != null}");
                        if (data != null)
                        {
                            int hp = networkPlayer.maxHealth.Value;
                            int sh = networkPlayer.currentShield.Value;
                            StatusPanelController.Instance.BindCombatUnit(combatUnit);
                            StatusPanelController.Instance.InitializeFromHero(data, hp, sh);
                        }
                    }
                }
            }
        }

        // 建立其他玩家 CombatUnit 到 PlayerPanel 的映射
        if (localCombatUnit != null)
        {
            // Runs only if the local player's unit was created, and receives every bound unit
            // keyed by seat.
            localCombatUnit.BindOtherPlayerPanels(characterToUnitMap);
        }
    }

    /// <summary>
    /// 延迟检查 NetworkObject 生成是否成功
    /// </summary>
    private IEnumerator CheckSpawnDelayed(PlayerHeroInfo[] heroInfos)
    {
        // 等待更多帧确保对象同步
        for (int i = 0; i < 50; i++)
        {
            yield return null;
        }

        var allObjects = NetworkManager.Singleton.SpawnManager.SpawnedObjectsList;
        int playerCount = 0;
        foreach (var no in allObjects)
        {
            if (no.GetComponent<NetworkPlayer>() != null) playerCount++;
        }
        Debug.Log($"[HeroSelection] CheckSpawnDelayed (50 frames later): SpawnedObjects={allObjects.Count}, NetworkPlayers={playerCount}");

        foreach (var h in heroInfos)
        {
            var np = NetworkPlayer.GetBySeatId(h.seatId);
            Debug.Log($"[HeroSelection]   GetBySeatId({h.seatId}): {(np != null ? "FOUND" : "NOT FOUND")}");
        }
    }

    /// <summary>
    /// 计算每个座位应该使用的PlayerPanel映射
    /// </summary>
    private Dictionary<int, string> CalculateSeatToAnchorMapping(
        int mySeatId, List<int> allSeatIds, int playerCount)
    {
        // The local seat always maps to "P1", and the other seats are sorted before they are
        // assigned. Player counts other than 2, 3 or 4 map only the local seat.
        var mapping = new Dictionary<int, string>();

        // 职责 1：本地玩家永远映射到 P1
        mapping[mySeatId] = "P1";

        List<int> otherSeatIds = new List<int>();
        foreach (int seatId in allSeatIds)
        {
            if (seatId != mySeatId) otherSeatIds.Add(seatId);
        }

        otherSeatIds.Sort();

        // 职责 2：按人数分配
        if (playerCount == 2)
        {
            if (otherSeatIds.Count > 0) mapping[otherSeatIds[0]] = "P3";
        }
        else if (playerCount == 3)
        {
            if (otherSeatIds.Count > 0) mapping[otherSeatIds[0]] = "P2";
            if (otherSeatIds.Count > 1) mapping[otherSeatIds[1]] = "P3";
        }
        else if (playerCount == 4)
        {
            // The seat two places round a 4-seat table goes to "P3". For example, seat 1 gives
            // ((0+2)%4)+1 = 3, and seat 2 gives 4, leaving seats 1 and 3 to become "P2" and "P4".
            int oppositeSeat = ((mySeatId - 1 + 2) % 4) + 1;
            List<int> remaining = new List<int>();

            foreach (int seatId in otherSeatIds)
            {
                if (seatId == oppositeSeat)
                    mapping[seatId] = "P3";
                else
                    remaining.Add(seatId);
            }

            if (remaining.Count > 0) mapping[remaining[0]] = "P2";
            if (remaining.Count > 1) mapping[remaining[1]] = "P4";
        }

        return mapping;
    }

    /// <summary>
    /// Containers are found by hierarchy path, and GameObject.Find returns only active objects, so
    /// missing or inactive ones are skipped.
    /// </summary>
    private void DestroyExtraPlayerObjects()
    {
        // 只摧毁P2和P4的父级容器，保留P1和P3
        var playersContainerP2 = GameObject.Find("GameCanvas/Players/P2");
        var playersContainerP4 = GameObject.Find("GameCanvas/Players/P4");

        if (playersContainerP2 != null)
        {
            Debug.Log("[HeroSelection] Destroying P2");
            Destroy(playersContainerP2);
        }

        if (playersContainerP4 != null)
        {
            Debug.Log("[HeroSelection] Destroying P4");
            Destroy(playersContainerP4);
        }
    }

    // ============================================================
    // NetworkPlayer 座位映射查询
    // ============================================================
    /// <summary>根据 clientId 查找座位号（优先用缓存，Host/Client 双端兼容）</summary>
    public int GetPlayerSeatId(ulong clientId)
    {
        // The lookup order is: the local cached seat, then the server's map, then the
        // NetworkPlayer found for the client, and finally 0.
        if (NetworkManager.Singleton == null) return 0;

        // 本地玩家优先使用已记录的座位号
        if (clientId == NetworkManager.Singleton.LocalClientId && _localPlayerSeatId > 0)
        {
            return _localPlayerSeatId;
        }

        // 优先从服务器分配的 clientId→seatId 映射查询
        if (_clientIdToSeatId.TryGetValue(clientId, out var seatId))
        {
            return seatId;
        }

        // 回退：从 NetworkPlayer 对象查询
        var np = NetworkPlayer.FindByClientId(clientId);
        if (np != null)
        {
            // This reads the seatId that NetworkPlayer exposes, which is used only when neither
            // cache knows the client.
            return np.seatId;
        }

        return 0;
    }

    /// <summary>通知客户端英雄选择完成，可以初始化牌堆和回合系统</summary>
    [ClientRpc]
    private void NotifyHeroSelectionCompletedClientRpc()
    {
        Debug.Log("[HeroSelection] Hero selection completed");

        // 通知 GameStartManager 英雄选择完成（没有 GameStartManager 时跳过）
        if (GameStartManager.Instance != null)
        {
            // This runs on each client, the host included. A dedicated server gets the same call
            // directly in SendHeroInfoDelayed.
            GameStartManager.Instance.OnHeroSelectionCompleted();
        }
    }

    // ============================================================
    // 超时随机指定
    // ============================================================
    [ServerRpc(RequireOwnership = false)]
    public void RequestRandomHeroServerRpc(ServerRpcParams rpcParams = default)
    {
        // The sender's id decides whose entry gets filled.
        ulong playerId = rpcParams.Receive.SenderClientId;

        // A player who has already confirmed keeps their hero, and the request does nothing.
        if (_playerConfirmed.ContainsKey(playerId) && _playerConfirmed[playerId])
        {
            return;
        }

        // The server draws from its own option list, so a request is dropped when that list is
        // empty.
        if (_heroOptions.Count == 0)
        {
            return;
        }

        // The upper bound of the integer Range is exclusive. For example, with 4 options the index
        // is between 0 and 3.
        int randomIndex = UnityEngine.Random.Range(0, _heroOptions.Count);
        CharacterData randomHero = _heroOptions[randomIndex];

        _playerSelections[playerId] = randomHero;
        _playerConfirmed[playerId] = true;

        Debug.Log($"[HeroSelection] Player {playerId} timed out, assigned random hero: {randomHero.characterName}");

        // From here on, a random pick takes the same path as a manual confirmation.
        NotifySelectionConfirmedClientRpc(playerId);
        CheckAllPlayersSelected();
    }

    // ============================================================
    // 倒计时系统
    // ============================================================
    private IEnumerator SelectionTimer()
    {
        // The countdown is frame-based: it yields first and then subtracts deltaTime, so the full
        // time shows for one frame.
        _currentTime = selectionTime;

        // The loop ends when time runs out, or early when _isSelecting is cleared by
        // FinishSelection or a timeout.
        while (_currentTime > 0 && _isSelecting)
        {
            if (timerText != null)
            {
                timerText.text = Mathf.CeilToInt(_currentTime).ToString();
            }
            yield return null;
            _currentTime -= Time.deltaTime;
        }

        // Timing out only if still selecting means FinishSelection, called before the end,
        // suppresses the random pick.
        if (_isSelecting)
        {
            OnSelectionTimeout();
        }
    }

    private void OnSelectionTimeout()
    {
        // Cleared first, so clicks after the timeout are ignored.
        _isSelecting = false;

        if (timerText != null)
        {
            timerText.text = "0";
        }

        PanelManager.Instance?.Close("HeroSelectPanel");

        // Every player (host or joined client) asks for a random hero, highlighted or not; the ServerRpc
        // reads the asking client's id as sender and refuses one who already confirmed. The dedicated
        // server has no player and asks nothing.
        if (IsClient)
        {
            RequestRandomHeroServerRpc();
        }
    }

    // ============================================================
    // Finish Selection — 关闭选择面板，打开回合显示面板
    // ============================================================
    public void FinishSelection()
    {
        // Clearing the flag lets the countdown loop exit on its next frame without firing the
        // timeout.
        _isSelecting = false;
        PanelManager.Instance?.Close("HeroSelectPanel");
        PanelManager.Instance?.Open("TurnDisplayPanel");
    }

    public CharacterData GetSelectedHero()
    {
        return _selectedHero;
    }

    public List<CharacterData> GetHeroOptions()
    {
        // Returns the live list itself, so changes made by a caller show up in the server's random
        // pool.
        return _heroOptions;
    }

    [ContextMenu("Start Timer")]
    public void StartTimer()
    {
        if (_isSelecting)
        {
            // Does nothing unless a selection is in progress. The running countdown is stopped first,
            // so only one timer counts down.
            if (_timerCoroutine != null) StopCoroutine(_timerCoroutine);
            _timerCoroutine = StartCoroutine(SelectionTimer());
        }
    }

    // 调试方法
    [ContextMenu("Start Hero Selection")]
    public void DebugStartHeroSelection()
    {
        // Editor shortcut that starts a full round, seat assignment included when run on a server.
        StartHeroSelection();
    }
}
