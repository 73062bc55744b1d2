/*
 * Runs the server-side turn cycle of a networked card game. StartGame fixes the seat order (the
 * local client first, then ascending client id), picks a random first seat and starts GameLoop.
 * GameLoop walks each living player who has not timed out through a prepare phase, a play phase
 * and, when needed, a discard phase. Phase and countdown live in NetworkVariables that server
 * coroutines decrease frame by frame, and every peer updates its panel and hand selection when
 * they change. During play, a function card is saved with SavePendingFunctionCard and then
 * TriggerOutOfTurnPhase opens one timed counter window per enemy, while WaitForPlayPhaseEnd
 * freezes the play timer. Game over is checked in Update and after each phase, and ends with a
 * stats broadcast and a server reset one frame later.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// 回合管理器 - 使用 Netcode NetworkBehaviour
/// 负责管理游戏流程、顺序、计时器
/// </summary>
public partial class TurnManager : NetworkBehaviour
{
    // ==================== 单例 ====================
    
    public static TurnManager Instance { get; private set; }
    /// <summary>
    /// Seat of the enemy whose counter window is open, or -1 when no window is active or the index
    /// has run past the queue. A 0 can come back if that client id is no longer in playerClientIds.
    /// </summary>
    public int CurrentCounterSeatId
    {
        get
        {
            if (!isCounterPhaseActive || counterQueueIndex >= counterQueue.Count) return -1;
            return GetSeatIdByClientId(counterQueue[counterQueueIndex]);
        }
    }
    /// <summary>
    /// Keeps a single registered instance. A second copy destroys its whole GameObject and returns
    /// before touching Instance, so the first one stays registered.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }
    
    /// <summary>
    /// Clears the static reference only when this object is the registered one, so destroying a
    /// rejected duplicate leaves the live instance in place.
    /// </summary>
    public override void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        base.OnDestroy();
    }

    // ==================== 私有字段 ====================
    private Coroutine gameLoopCoroutine;
    /// <summary>
    /// Server-side flag read by Update, GameLoop and every wait loop. EndGame clearing it makes
    /// those loops stop at their next check.
    /// </summary>
    private bool isGameRunning;
    /// <summary>
    /// Seconds a disconnected player may stay away before IsPlayerTimedOut starts skipping their
    /// turns and counter windows.
    /// </summary>
    private const float DISCONNECT_TIMEOUT = 60f;
    // 反制阶段状态
private bool isCounterPhaseActive = false;
/// <summary>
/// Saved by SavePendingFunctionCard and used by ExecutePendingFunctionCard when no counter arrives.
/// The card player's id is also used to restore the play phase for that player.
/// </summary>
private NetworkCardData pendingFunctionCard;
private ulong pendingFunctionCardPlayerId;
private int pendingFunctionCardTargetSeatId;
/// <summary>
/// Position in counterQueue of the enemy currently deciding. CounterPhaseCoroutine sets it and
/// CurrentCounterSeatId reads it.
/// </summary>
private int counterQueueIndex = 0;
/// <summary>
/// Set by OnCounterPlayed and reset only in SavePendingFunctionCard. Once it is true,
/// CounterPhaseCoroutine stops scanning the queue.
/// </summary>
private bool cardCountered = false;
private Coroutine counterPhaseCoroutine;
/// <summary>
/// Set by EndPlayPhaseEarly when a non-active player passes. It is cleared before each enemy's
/// window, so one pass closes only the window that is open.
/// </summary>
private bool counterSkipRequested;
/// <summary>
/// Client ids of living enemies of the card's player who have not timed out, in seat order starting
/// after that player's seat.
/// </summary>
private List<ulong> counterQueue = new List<ulong>();

    // ==================== 网络变量 ====================
    
    [Header("网络变量")]
    public NetworkVariable<TurnPhase> currentPhase = new NetworkVariable<TurnPhase>(TurnPhase.None);
    /// <summary>
    /// Incremented after each full pass over turnOrder in GameLoop.
    /// </summary>
    public NetworkVariable<int> currentRound = new NetworkVariable<int>(0);
    /// <summary>
    /// 1-based seat of the player whose turn is running. OnCardPlayed, OnCardDiscarded and
    /// EndPlayPhaseEarly compare the caller's seat against it.
    /// </summary>
    public NetworkVariable<int> activePlayerSeatId = new NetworkVariable<int>(0);
    /// <summary>
    /// Countdown in seconds, written by server coroutines each frame. Every peer mirrors it to the
    /// panel through OnTimeRemainingChanged.
    /// </summary>
    public NetworkVariable<float> phaseTimeRemaining = new NetworkVariable<float>(0f);
    
    // ==================== 玩家数据 ====================
    
    [Header("玩家列表")]
    private List<ulong> playerClientIds = new List<ulong>();
    
    // 回合顺序（按座位顺序）
    private List<ulong> turnOrder = new List<ulong>();
    
    // 玩家回合计数
    private Dictionary<int, int> playerTurnCounts = new Dictionary<int, int>();

    // 游戏开始帧号（排除 OnValueChanged 重放）
    private int gameStartFrame = -1;

    // 断线玩家追踪：clientId → 断线时间戳
    private Dictionary<ulong, float> disconnectedTimestamps = new Dictionary<ulong, float>();

    // ==================== Netcode 生命周期 ====================
    
    public override void OnNetworkSpawn()
    {
        // Only the server resets the replicated values and listens to connection events.
        if (IsServer)
        {
            currentPhase.Value = TurnPhase.Waiting;
            currentRound.Value = 0;
            activePlayerSeatId.Value = 0;
            phaseTimeRemaining.Value = 0f;

            // 监听玩家断线/重连
            NetworkManager.Singleton.OnClientDisconnectCallback += OnPlayerDisconnected;
            // The connect callback doubles as the reconnect hook. OnPlayerReconnected acts only
            // for ids still in disconnectedTimestamps, so first-time joins pass through unchanged.
            NetworkManager.Singleton.OnClientConnectedCallback += OnPlayerReconnected;
        }
        
        // Subscribed on every peer, server and clients alike, so each one updates its own UI from
        // replicated changes.
        currentPhase.OnValueChanged += OnPhaseChanged;
        phaseTimeRemaining.OnValueChanged += OnTimeRemainingChanged;
    }
    
    public override void OnNetworkDespawn()
    {
        // NetworkManager.Singleton may already be gone during shutdown, so the unsubscription is
        // guarded.
        if (NetworkManager.Singleton != null)
        {
            NetworkManager.Singleton.OnClientDisconnectCallback -= OnPlayerDisconnected;
            NetworkManager.Singleton.OnClientConnectedCallback -= OnPlayerReconnected;
        }
    }

    /// <summary>
    /// 玩家断线：游戏中记录离线时间，等待重连（超时则跳过）
    /// </summary>
    private void OnPlayerDisconnected(ulong clientId)
    {
        // Disconnects outside a running game, or from clients not in turnOrder, are ignored.
        if (!IsServer) return;
        if (!isGameRunning) return;

        bool found = false;
        foreach (ulong id in turnOrder)
        {
            if (id == clientId) { found = true; break; }
        }
        if (!found) return;

        int seatId = GetSeatIdByClientId(clientId);
        NetworkPlayer np = GetNetworkPlayerByClientId(clientId);
        Debug.Log($"[TurnManager] 游戏中玩家 {clientId} (座位{seatId}, 角色={np?.RoleName}) 断线，等待 {DISCONNECT_TIMEOUT}秒 重连");
        // The timestamp starts the clock that IsPlayerTimedOut compares with Time.time. A repeated
        // disconnect overwrites it and restarts the clock.
        disconnectedTimestamps[clientId] = Time.time;

        if (np != null)
            NetworkPlayer.MarkAsDisconnected(np.RoleName, np);
    }

    /// <summary>
    /// 玩家重连：清除断线记录
    /// </summary>
    private void OnPlayerReconnected(ulong clientId)
    {
        if (!IsServer) return;
        // Remove returns true only for an id recorded as disconnected mid-game, so it also serves
        // as the membership test.
        if (disconnectedTimestamps.Remove(clientId))
        {
            int seatId = GetSeatIdByClientId(clientId);
            Debug.Log($"[TurnManager] 玩家 {clientId} (座位{seatId}) 重连成功");
            NetworkPlayer np = GetNetworkPlayerByClientId(clientId);
            if (np != null)
                NetworkPlayer.UnmarkDisconnected(np.RoleName);
        }
    }

    /// <summary>
    /// 断线玩家以角色名重连（新 clientId）：座位与回合顺序换成新 clientId，清除断线记录
    /// </summary>
    public void ReplaceReconnectedClient(int seatId, ulong newClientId)
    {
        // Seat ids are 1-based indexes into playerClientIds. Out-of-range seats are ignored.
        if (seatId < 1 || seatId > playerClientIds.Count) return;
        ulong oldClientId = playerClientIds[seatId - 1];
        playerClientIds[seatId - 1] = newClientId;
        // If the old id is not in turnOrder, only the seat list changes.
        int i = turnOrder.IndexOf(oldClientId);
        if (i >= 0) turnOrder[i] = newClientId;
        // Drops the disconnect record kept under the old id, since the seat is now tracked under
        // newClientId.
        disconnectedTimestamps.Remove(oldClientId);
    }

    private void OnTimeRemainingChanged(float previousValue, float newValue)
    {
        // The panel may be absent on this peer, in which case the change only updates nothing.
        TurnDisplayPanelController.Instance?.UpdatePhaseTimer(newValue);
    }

    private void OnPhaseChanged(TurnPhase previousValue, TurnPhase newValue)
    {
        // Entering any phase other than OutOfTurnPlay clears the local hand selection. The counter
        // window keeps it, so a card auto-selected for countering stays selected.
        if (newValue != TurnPhase.OutOfTurnPlay)
        {
            HandManager.Instance?.DeselectAll();
        }
    }
    
    private void Update()
    {
        // Only the server polls a running game, and polling stops once GameOver is set.
        if (!IsServer || !isGameRunning) return;
        if (currentPhase.Value == TurnPhase.GameOver) return;
        // 开始后前10帧跳过，避免OnValueChanged重放导致游戏结束误判
        if (gameStartFrame > 0 && Time.frameCount - gameStartFrame < 10) return;
        // Polls every frame so a death that happens inside a phase still ends the game. EndGame
        // stops GameLoop before the results are broadcast.
        if (CheckGameOver())
        {
            Debug.Log("[TurnManager] 游戏结束检测到！广播战绩...");
            EndGame();
            BroadcastAndShowResult(true);
        }
    }

    // ==================== 核心方法 ====================
    
    /// <summary>
    /// 开始游戏
    /// </summary>
    public void StartGame()
    {
        if (!IsServer) return;
        if (isGameRunning) return;  // 防止重复调用

        Debug.Log("[TurnManager] Starting game...");
        
        // All per-game state is reset here, so a later game on the same instance starts from empty
        // lists.
        playerClientIds.Clear();
        disconnectedTimestamps.Clear();
        playerTurnCounts.Clear();
        CombatRecord.Clear();
        var clients = NetworkManager.Singleton.ConnectedClientsList;
        var sorted = new List<ulong>();
        foreach (var c in clients) sorted.Add(c.ClientId);
        // The local client id sorts first, then ascending ids. For example, local id 0 with
        // clients 3 and 1 gives seat 1 = 0, seat 2 = 1 and seat 3 = 3.
        sorted.Sort((a, b) =>
        {
            bool aIsHost = a == NetworkManager.Singleton.LocalClientId;
            bool bIsHost = b == NetworkManager.Singleton.LocalClientId;
            if (aIsHost && !bIsHost) return -1;
            if (!aIsHost && bIsHost) return 1;
            return a.CompareTo(b);
        });
        playerClientIds = sorted;
        
        // Returning here leaves isGameRunning false, so StartGame can be called again once more
        // players join.
        if (playerClientIds.Count < 2)
        {
            Debug.LogWarning("[TurnManager] Not enough players to start game!");
            return;
        }
        
        // 随机第一个玩家（座位1~N等概率）
        int playerCount = playerClientIds.Count;
        // The int overload of Random.Range excludes the upper bound, so the result is 1 to
        // playerCount inclusive.
        int startSeat = Random.Range(1, playerCount + 1);
        Debug.Log($"[TurnManager] First player: seat {startSeat}");
        
        turnOrder.Clear();
        for (int i = 0; i < playerCount; i++)
        {
            // Rotates the seats to begin at startSeat. With 4 players and startSeat 3, the order
            // is seats 3, 4, 1, 2.
            int seat = ((startSeat - 1 + i) % playerCount) + 1;
            turnOrder.Add(playerClientIds[seat - 1]);
            Debug.Log($"[TurnManager] Turn {i + 1}: seat {seat}, clientId={playerClientIds[seat - 1]}");
        }

        // 找出自己的回合顺序位置并通知对应客户端
        for (int i = 0; i < turnOrder.Count; i++)
        {
            var targetClientId = turnOrder[i];
            // Each client receives only its own position in the order through a targeted RPC.
            ClientRpcParams p = new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = new ulong[] { targetClientId } } };
            NotifySeatOrderClientRpc(i + 1, p);
        }
        
        // 标记游戏运行中（先于协程启动，确保协程不会读到 false）
        isGameRunning = true;
        // Recorded so that Update skips game-over checks for the first 10 frames.
        gameStartFrame = Time.frameCount;

        // 启动游戏循环
        gameLoopCoroutine = StartCoroutine(GameLoop());
    }

    /// <summary>
    /// Sends the position i+1 in turnOrder, not the seat id. The extra check drops the call on any
    /// peer that is not listed in TargetClientIds.
    /// </summary>
    [ClientRpc]
    private void NotifySeatOrderClientRpc(int seatOrder, ClientRpcParams rpcParams = default)
    {
        if (NetworkManager == null) return;
        if (!NetworkManager.IsListening) return;
        // 定向 RPC：仅目标客户端执行
        if (rpcParams.Send.TargetClientIds != null && !System.Linq.Enumerable.Contains(rpcParams.Send.TargetClientIds, NetworkManager.LocalClientId)) return;
        PlayerTurnPanelController.Instance?.SetMySeatOrder(seatOrder);
    }
    
    /// <summary>
    /// 结束游戏
    /// </summary>
    public void EndGame()
    {
        // Clearing the flag first makes any running phase or wait loop exit at its next check.
        // Stopping gameLoopCoroutine does not stop the child coroutines it started; those depend
        // on this flag.
        isGameRunning = false;
        gameStartFrame = -1;
        disconnectedTimestamps.Clear();
        
        if (gameLoopCoroutine != null)
        {
            StopCoroutine(gameLoopCoroutine);
            gameLoopCoroutine = null;
        }
        
        // Setting GameOver also stops Update from polling.
        currentPhase.Value = TurnPhase.GameOver;
    }

    // ==================== 游戏循环 ====================
    
    private IEnumerator GameLoop()
    {
        // Each outer pass is one round over turnOrder. When the condition fails, control falls
        // through to the final EndGame and result broadcast.
        while (isGameRunning && turnOrder.Count >= 2)
        {
            // 遍历每个玩家
            for (int i = 0; i < turnOrder.Count; i++)
            {
                ulong clientId = turnOrder[i];
                int seatId = GetSeatIdByClientId(clientId);
                NetworkPlayer np = GetNetworkPlayerByClientId(clientId);

                // 跳过已阵亡玩家
                if (np != null && np.currentHealth.Value <= 0)
                {
                    // Dead players are skipped before their seat becomes active, so no phase, buff
                    // or draw runs for them.
                    continue;
                }

                // A player away longer than DISCONNECT_TIMEOUT loses the whole turn. A player
                // still within the timeout keeps the turn, and it runs on the phase timers.
                if (IsPlayerTimedOut(clientId))
                {
                    Debug.Log($"[TurnManager] 跳过断线超时玩家 座位{seatId}");
                    continue;
                }

                // 更新活跃玩家
                activePlayerSeatId.Value = seatId;

                // 阶段1：准备阶段（固定1秒）
                yield return StartCoroutine(ExecutePreparePhase(clientId, seatId - 1));
                // EndGame can end child phases early, so the flag is checked again after each
                // phase before continuing.
                if (!isGameRunning) yield break;

                // 检查阵营结束（准备阶段后）
                if (CheckGameOver())
                {
                    EndGame();
                    BroadcastAndShowResult(true);
                    yield break;
                }

                // 阶段2：出牌阶段（固定30秒）
                yield return StartCoroutine(ExecutePlayPhase(clientId, playerTurnCounts[seatId]));
                if (!isGameRunning) yield break;
                // 检查阵营结束（出牌阶段后）
                if (CheckGameOver())
                {
                    EndGame();
                    BroadcastAndShowResult(true);
                    yield break;
                }

                // 阶段3：弃牌阶段（如果手牌超过上限）
                yield return StartCoroutine(ExecuteDiscardPhase(clientId, playerTurnCounts[seatId]));

                if (!isGameRunning) yield break;

                // 结束回合
                np?.EndTurn();
            }
            
            // Incremented only after a complete pass, including any seats that were skipped.
            currentRound.Value++;
        }
            
            // 游戏结束
        EndGame();
        BroadcastAndShowResult(true);
    }
    
    /// <summary>
    /// 2v2: 检查是否有阵营全员死亡
    /// </summary>
    private bool CheckGameOver()
    {
        // The game is over when either team has no living member. For example, seats 1 and 3 on
        // team 0 both at 0 health end the game even while seats 2 and 4 live.
        bool team0Alive = false;
        bool team1Alive = false;

        foreach (ulong clientId in turnOrder)
        {
            int seatId = GetSeatIdByClientId(clientId);
            NetworkPlayer np = NetworkPlayer.GetBySeatId(seatId);

            // A seat without a NetworkPlayer counts as alive for the team its seat parity implies,
            // so a missing object never ends the game on its own.
            if (np == null)
            {
                // 回退：座位1/3=队A(team0)，座位2/4=队B(team1)
                if (seatId % 2 == 1) team0Alive = true; else team1Alive = true;
            }
            else if (np.currentHealth.Value > 0)
            {
                // Any teamId other than 0 counts as team 1.
                if (np.teamId.Value == 0) team0Alive = true;
                else team1Alive = true;
            }
        }

        // With an empty turnOrder both flags stay false, and this reports game over.
        bool result = !team0Alive || !team1Alive;
        if (result)
        {
            // 调试：记录游戏结束判定详情
            Debug.LogWarning($"[CheckGameOver] Game over detected! team0Alive={team0Alive}, team1Alive={team1Alive}, turnOrder={turnOrder.Count}");
        }
        return result;
    }

    // ==================== 回合阶段 ====================
    
    /// <summary>
    /// 准备阶段
    /// </summary>
    private IEnumerator ExecutePreparePhase(ulong clientId, int seatIndex)
    {
        // A timed-out player gets no phase, and their turn count is not incremented.
        if (IsPlayerTimedOut(clientId)) yield break;
        currentPhase.Value = TurnPhase.Prepare;
        phaseTimeRemaining.Value = TurnPhaseSettings.PREPARE_DURATION;
        int seatId = seatIndex + 1;
        // Turn counts are kept per seat and start at 1. StartTurn receives true from that seat's
        // second turn onward.
        if (!playerTurnCounts.ContainsKey(seatId))
        {
            playerTurnCounts[seatId] = 1;
        }
        else
        {
            playerTurnCounts[seatId]++;
        }
        // Buff ticks run before StartTurn and before the draws.
        BuffManager.Instance?.TickBuffsOnTurnStart(seatId);
        BuffManager.Instance?.TickCasterBuffsOnTurnStart(seatId);

        NetworkPlayer np = GetNetworkPlayerByClientId(clientId);

        if (np != null)
        {
            np.StartTurn(playerTurnCounts[seatId] > 1);
        }
        
        // 广播阶段开始（发给回合玩家 + 其他玩家）
        BroadcastPhaseStartClientRpc(clientId, TurnPhase.Prepare, TurnPhaseSettings.PREPARE_DURATION, playerTurnCounts[seatId]);
        
        // Draws two single cards 0.3 s apart. These waits do not decrease phaseTimeRemaining, so
        // the PREPARE_DURATION countdown starts only after both draws.
        for (int i = 0; i < 2; i++)
        {
            SharedDeckManager.Instance?.RequestDrawCardForPlayer(clientId, 1);
            yield return new WaitForSeconds(0.3f);
        }

        yield return StartCoroutine(WaitForPhaseEnd());
    }

    /// <summary>
    /// 出牌阶段
    /// </summary>
    private IEnumerator ExecutePlayPhase(ulong clientId, int playerTurnCount)
    {
        if (IsPlayerTimedOut(clientId)) yield break;
        currentPhase.Value = TurnPhase.Play;
        phaseTimeRemaining.Value = TurnPhaseSettings.PLAY_DURATION;

        int seatId = GetSeatIdByClientId(clientId);
        // The active seat's buffs execute before clients learn that the play phase has started.
        BuffManager.Instance?.TryExecuteBuffs(seatId);

        BroadcastPhaseStartClientRpc(clientId, TurnPhase.Play, TurnPhaseSettings.PLAY_DURATION, playerTurnCount);
        
        yield return StartCoroutine(WaitForPlayPhaseEnd(clientId));
    }

    /// <summary>
    /// 弃牌阶段（只有手牌超过上限时才执行）
    /// </summary>
    private IEnumerator ExecuteDiscardPhase(ulong clientId, int playerTurnCount)
    {
        if (IsPlayerTimedOut(clientId)) yield break;
        NetworkPlayer np = GetNetworkPlayerByClientId(clientId);

        // There is no discard phase when the player object is missing or the hand is within
        // handSizeCap. For example, with a cap of 5, a hand of 5 skips the phase and a hand of 6
        // enters it.
        if (np == null) yield break;

        // 检查是否需要弃牌
        if (np.HandCards.Count <= np.handSizeCap)
            yield break;
        
        // 设置弃牌阶段
        currentPhase.Value = TurnPhase.Discard;
        phaseTimeRemaining.Value = TurnPhaseSettings.DISCARD_DURATION;
        
        // 广播阶段开始（发给回合玩家 + 其他玩家）
        BroadcastPhaseStartClientRpc(clientId, TurnPhase.Discard, TurnPhaseSettings.DISCARD_DURATION, playerTurnCount);
        
        // 等待弃牌完成
        yield return StartCoroutine(WaitForDiscardComplete(clientId));
    }

    

    // ==================== 等待逻辑 ====================
    
    private IEnumerator WaitForPhaseEnd()
    {
        // Counts down by frame time and returns on the frame the value reaches 0. Mathf.Max keeps
        // the value from going negative.
        while (isGameRunning && phaseTimeRemaining.Value > 0)
        {
            phaseTimeRemaining.Value = Mathf.Max(0f, phaseTimeRemaining.Value - Time.deltaTime);

            if (phaseTimeRemaining.Value <= 0) break;
            yield return null;
        }
    }
    
    /// <summary>
    /// Unlike the generic wait, this one freezes the timer while a counter window is active,
    /// because CounterPhaseCoroutine drives phaseTimeRemaining then. The phase ends when the timer
    /// hits 0, either by countdown or when EndPlayPhaseEarly sets it, or when the game stops.
    /// </summary>
    private IEnumerator WaitForPlayPhaseEnd(ulong clientId)
    {
        while (isGameRunning)
        {
            if (!isCounterPhaseActive)
            {
                // Checking before decrementing catches a zero written by EndPlayPhaseEarly or left
                // by a counter window.
                if (phaseTimeRemaining.Value <= 0f) break;
                phaseTimeRemaining.Value = Mathf.Max(0f, phaseTimeRemaining.Value - Time.deltaTime);
                if (phaseTimeRemaining.Value <= 0f) break;
            }
            yield return null;
        }
        Debug.Log($"[TurnManager] WaitForPlayPhaseEnd 退出: phase={currentPhase.Value}, timer={phaseTimeRemaining.Value}");
    }
    
    /// <summary>
    /// Returns as soon as the hand is at or under the cap, checked every frame. OnCardDiscarded
    /// resets the timer after each manual discard.
    /// </summary>
    private IEnumerator WaitForDiscardComplete(ulong clientId)
    {
        while (isGameRunning && phaseTimeRemaining.Value > 0)
        {
            NetworkPlayer np = GetNetworkPlayerByClientId(clientId);

            if (np == null)
            {
                yield break;
            }

            if (np.HandCards.Count <= np.handSizeCap)
            {
                yield break;
            }

            phaseTimeRemaining.Value = Mathf.Max(0f, phaseTimeRemaining.Value - Time.deltaTime);
            yield return null;
        }
        
        // 弃牌超时 → 自动弃牌至手牌上限
        NetworkPlayer npTimeout = GetNetworkPlayerByClientId(clientId);

        // Reached by timeout or by the game stopping. Any cards still over the cap are discarded
        // automatically.
        if (npTimeout != null && npTimeout.HandCards.Count > npTimeout.handSizeCap)
        {
            yield return StartCoroutine(AutoDiscardCards(clientId));
        }
    }
    // ==================== 自动弃牌 ====================
    
    /// <summary>
    /// 弃牌超时：自动弃牌至手牌上限
    /// </summary>
    private IEnumerator AutoDiscardCards(ulong clientId)
    {
        NetworkPlayer np = GetNetworkPlayerByClientId(clientId);

        if (np == null)
        {
            Debug.LogError($"[TurnManager] AutoDiscardCards: np is null for client {clientId}");
            yield break;
        }
        
        // 逐张弃牌直到手牌≤上限
        while (np.HandCards.Count > np.handSizeCap)
        {
            // 弃最右边的牌
            int lastIndex = np.HandCards.Count - 1;
            // Discards from the end of HandCards, one card every 0.5 s. For example, 8 cards with
            // a cap of 5 removes the last three cards over 1.5 s.
            NetworkCardData lastCard = np.HandCards[lastIndex];
            
            // 移除手牌
            np.HandCards.RemoveAt(lastIndex);
            // The count is synced after each removal, so clients see the hand shrink one card at a
            // time.
            np.SyncHandCountToCombatUnit();
            
            // 广播弃牌
            np.SyncDiscardPileClientRpc(lastCard.cardId);
            
            yield return new WaitForSeconds(0.5f);
        }
    }

    // ==================== 公共方法（供NetworkPlayer调用） ====================
    
    /// <summary>
    /// 卡片打出后由NetworkPlayer报告 → 重置出牌阶段计时器30秒
    /// </summary>
    public void OnCardPlayed(int callerSeatId)
    {
        // Each card the active player plays restarts the full PLAY_DURATION. Calls from other
        // seats, or outside Play, are ignored.
        if (currentPhase.Value == TurnPhase.Play && activePlayerSeatId.Value == callerSeatId)
        {
            phaseTimeRemaining.Value = TurnPhaseSettings.PLAY_DURATION;
        }
    }

    /// <summary>
    /// 卡片弃牌后由NetworkPlayer报告 → 重置弃牌阶段计时器30秒
    /// </summary>
    public void OnCardDiscarded(int callerSeatId)
    {
        // Each manual discard by the active player restarts DISCARD_DURATION. Calls from other
        // seats, or outside Discard, are ignored.
        if (currentPhase.Value == TurnPhase.Discard && activePlayerSeatId.Value == callerSeatId)
        {
            phaseTimeRemaining.Value = TurnPhaseSettings.DISCARD_DURATION;
        }
    }

    /// <summary>
    /// 玩家主动结束出牌阶段 — 设置计时器为0让WaitForPlayPhaseEnd协程自然退出
    /// </summary>
    public void EndPlayPhaseEarly(int callerSeatId)
    {
        if (!IsServer) return;
        // 反制阶段：非出牌者点击「结束回合」= 跳过
        if (isCounterPhaseActive && currentPhase.Value == TurnPhase.OutOfTurnPlay)
        {
            // During a counter window only non-active seats can pass. A request from the active
            // player is swallowed and does not end the play phase.
            if (callerSeatId != activePlayerSeatId.Value)
            {
                Debug.Log($"[TurnManager] 反制者 {callerSeatId} 跳过反制窗口");
                counterSkipRequested = true;
            }
            return;
        }
        if (currentPhase.Value == TurnPhase.Play && activePlayerSeatId.Value == callerSeatId)
        {
            // Zeroing the timer lets WaitForPlayPhaseEnd exit on its next frame.
            phaseTimeRemaining.Value = 0f;
            Debug.Log($"[TurnManager] Player {callerSeatId} 主动结束出牌阶段");
        }
    }

    // ==================== 反制系统 ====================

    /// <summary>保存待执行的功能牌上下文</summary>
    public void SavePendingFunctionCard(NetworkCardData card, ulong playerId, int targetSeatId)
    {
        // Must be called before TriggerOutOfTurnPhase, which resolves this context. It also clears
        // the countered flag left by an earlier card.
        pendingFunctionCard = card;
        pendingFunctionCardPlayerId = playerId;
        pendingFunctionCardTargetSeatId = targetSeatId;
        cardCountered = false;
    }

    /// <summary>触发非回合阶段，让敌方玩家依次获得反制机会</summary>
    public void TriggerOutOfTurnPhase(ulong triggerClientId)
    {
        // Opens only from Play; in any other phase the call does nothing.
        if (currentPhase.Value != TurnPhase.Play)
        {
            return;
        }

        int triggerSeatId = GetSeatIdByClientId(triggerClientId);

        // 找出敌方玩家：团队不同即为敌方
        counterQueue.Clear();
        // Walks the other seats in order starting after the trigger seat. With 4 seats and trigger
        // seat 4, j = 1 to 3 visits seats 1, 2 and 3.
        int total = playerClientIds.Count;
        for (int j = 1; j < total; j++)
        {
            int seat = ((triggerSeatId - 1 + j) % total) + 1;
            ulong clientId = playerClientIds[seat - 1];
            var np = GetNetworkPlayerByClientId(clientId);
            var triggerNp = GetNetworkPlayerByClientId(triggerClientId);
            // 跳过断线超时玩家的反制窗口
            if (np != null && !IsPlayerTimedOut(clientId) && np.currentHealth.Value > 0 && triggerNp != null && np.teamId.Value != triggerNp.teamId.Value)
            {
                counterQueue.Add(clientId);
            }
        }

        // With no eligible enemy, the card resolves immediately and Play resumes with a fresh
        // timer.
        if (counterQueue.Count == 0)
        {
            ExecutePendingFunctionCard();
            return;
        }

        // Setting the flag here freezes WaitForPlayPhaseEnd's countdown until the window closes.
        isCounterPhaseActive = true;
        counterQueueIndex = 0;

        // 发布阶段到网络，让timer显示和结束按钮状态正确
        currentPhase.Value = TurnPhase.OutOfTurnPlay;
        phaseTimeRemaining.Value = TurnPhaseSettings.COUNTER_DURATION;

        BroadcastPhaseStartClientRpc(triggerClientId, TurnPhase.OutOfTurnPlay, TurnPhaseSettings.COUNTER_DURATION, 1);

        counterPhaseCoroutine = StartCoroutine(CounterPhaseCoroutine());
    }

    /// <summary>反制阶段协程：轮流让反制队列中的玩家决定</summary>
    private IEnumerator CounterPhaseCoroutine()
    {
        // Gives each queued enemy its own COUNTER_DURATION window, one after another. A counter
        // stops this coroutine through OnCounterPlayed; otherwise the card resolves after the last
        // window.
        Debug.Log($"[TurnManager] CounterPhaseCoroutine 开始: queue={counterQueue.Count}, timer={phaseTimeRemaining.Value}");
        for (int i = 0; i < counterQueue.Count; i++)
        {
            // Exits without running the card when the game has stopped or the card was countered.
            if (!isGameRunning || cardCountered) yield break;

            counterQueueIndex = i;
            ulong counterClientId = counterQueue[i];
            int counterSeatId = GetSeatIdByClientId(counterClientId);

            // 跳过断线超时玩家
            if (IsPlayerTimedOut(counterClientId))
            {
                Debug.Log($"[TurnManager] 反制者 {counterSeatId} 断线超时，跳过反制窗口");
                continue;
            }

            // Cleared for each enemy, so a pass from the previous window does not skip this one.
            counterSkipRequested = false;

            // 广播：谁可以反制
            NotifyCurrentCounterPlayerClientRpc(counterClientId, pendingFunctionCardPlayerId);

            // 等待反制（计时器在本协程中消耗）
            phaseTimeRemaining.Value = TurnPhaseSettings.COUNTER_DURATION;
            // Each window counts down from COUNTER_DURATION and closes early on a counter or a
            // pass.
            while (phaseTimeRemaining.Value > 0f)
            {
                if (cardCountered || counterSkipRequested) break;
                phaseTimeRemaining.Value = Mathf.Max(0f, phaseTimeRemaining.Value - Time.deltaTime);
                yield return null;
            }

            // 延迟一帧后清除当前反制者的结束回合按钮状态
            yield return null;
            // Runs one frame after the window closes. It takes the enemy out of counter mode,
            // clears its selection and disables its end-turn button.
            ClearCounterPlayerClientRpc(counterClientId);

            if (counterSkipRequested)
            {
                Debug.Log($"[TurnManager] 反制者 {counterSeatId} 跳过反制窗口，进入下一个");
            }
        }

        // 所有人都没反制
        if (!cardCountered)
        {
            ExecutePendingFunctionCard(true);
        }

        isCounterPhaseActive = false;
    }

    /// <summary>执行挂起的功能牌（无反制或反制失败）</summary>
    private void ExecutePendingFunctionCard(bool fromCoroutine = false)
    {
        Debug.Log($"[TurnManager] ExecutePendingFunctionCard: 开始, isCounterPhaseActive={isCounterPhaseActive}, phase={currentPhase.Value}, timer={phaseTimeRemaining.Value}");
        // When called from TriggerOutOfTurnPhase, the flag is cleared before the effect runs. When
        // called from CounterPhaseCoroutine, it stays set until the coroutine clears it
        // afterwards.
        if (!fromCoroutine) isCounterPhaseActive = false;
        var np = GetNetworkPlayerByClientId(pendingFunctionCardPlayerId);
        if (np != null)
        {
            // The effect is skipped if the card's player cannot be found, but Play is still
            // restored.
            np.ExecutePendingFunctionEffect(pendingFunctionCard, pendingFunctionCardTargetSeatId);
        }
        // 恢复出牌阶段
        currentPhase.Value = TurnPhase.Play;
        // The card's player gets a fresh PLAY_DURATION after the card resolves.
        phaseTimeRemaining.Value = TurnPhaseSettings.PLAY_DURATION;
        Debug.Log($"[TurnManager] ExecutePendingFunctionCard: 恢复出牌阶段, phase={currentPhase.Value}, timer={phaseTimeRemaining.Value}");
        BroadcastPhaseStartClientRpc(pendingFunctionCardPlayerId, TurnPhase.Play, TurnPhaseSettings.PLAY_DURATION, 1);
    }

    /// <summary>反制成功</summary>
    public void OnCounterPlayed(ulong counterClientId)
    {
        // Ignored once the window has closed, so a counter arriving after resolution changes
        // nothing.
        if (!isCounterPhaseActive) return;
        cardCountered = true;
        isCounterPhaseActive = false;
        if (counterPhaseCoroutine != null)
        {
            // Stopping the coroutine keeps it from running the pending card, and nothing after
            // this point executes that card.
            StopCoroutine(counterPhaseCoroutine);
            counterPhaseCoroutine = null;
        }
        BroadcastCounterResultClientRpc(counterClientId, true);
        // 恢复出牌阶段
        currentPhase.Value = TurnPhase.Play;
        phaseTimeRemaining.Value = TurnPhaseSettings.PLAY_DURATION;
        Debug.Log($"[TurnManager] OnCounterPlayed: 恢复出牌阶段, phase={currentPhase.Value}, time={phaseTimeRemaining.Value}");
        BroadcastPhaseStartClientRpc(pendingFunctionCardPlayerId, TurnPhase.Play, TurnPhaseSettings.PLAY_DURATION, 1);
    }

    /// <summary>检查玩家是否有无懈可击手牌（供NetworkPlayer调用）</summary>
    public bool HasNullifyCard(ulong clientId)
    {
        // Scans the hand for cardId 41. Returns false for a missing player or an empty hand.
        var np = GetNetworkPlayerByClientId(clientId);
        if (np == null) return false;
        for (int i = 0; i < np.HandCards.Count; i++)
        {
            if (np.HandCards[i].cardId == 41) return true;
        }
        return false;
    }

    /// <summary>反制阶段是否激活</summary>
    public bool IsCounterPhaseActive() => isCounterPhaseActive;

    /// <summary>功能牌是否已被反制</summary>
    public bool IsCardCountered() => cardCountered;

    /// <summary>
    /// Timeouts apply only when more than two seats are in turnOrder. A currently connected id is
    /// never timed out. Otherwise the id needs a disconnect stamp at least DISCONNECT_TIMEOUT old;
    /// for example, a stamp at 100 s times out from 160 s.
    /// </summary>
    private bool IsPlayerTimedOut(ulong clientId)
    {
        if (turnOrder.Count <= 2) return false;
        if (NetworkManager.Singleton.ConnectedClients.ContainsKey(clientId)) return false;
        return disconnectedTimestamps.TryGetValue(clientId, out float disconnTime) &&
               Time.time - disconnTime >= DISCONNECT_TIMEOUT;
    }

    // ==================== 辅助方法 ====================

    private NetworkPlayer GetNetworkPlayerByClientId(ulong clientId)
    {
        // Looks up by client id first, then by seat through playerClientIds. A player whose object
        // is registered only by seat still resolves.
        var np = NetworkPlayer.FindByClientId(clientId);
        if (np != null) return np;

        int seatId = GetSeatIdByClientId(clientId);
        if (seatId > 0)
        {
            return NetworkPlayer.GetBySeatId(seatId);
        }

        return null;
    }
    
    /// <summary>
    /// Returns the 1-based index in playerClientIds, or 0 when the id is not listed.
    /// </summary>
    private int GetSeatIdByClientId(ulong clientId)
    {
        for (int i = 0; i < playerClientIds.Count; i++)
        {
            if (playerClientIds[i] == clientId)
                return i + 1;
        }
        return 0;
    }

    // ==================== ClientRpc ====================

    /// <summary>通知当前反制玩家（结束回合按钮可点击）</summary>
    [ClientRpc]
    private void NotifyCurrentCounterPlayerClientRpc(ulong counterClientId, ulong triggerClientId)
    {
        // Runs on every client. The counter player gets counter mode, an enabled end-turn button,
        // an auto-selected card and a tip. Other clients, except the card's player, see a waiting
        // tip.
        if (NetworkManager == null) return;
        if (!NetworkManager.IsListening) return;
        ulong localClientId = NetworkManager.Singleton.LocalClientId;
        Debug.Log($"[TurnManager] NotifyCurrentCounterPlayerClientRpc: counter={counterClientId}, trigger={triggerClientId}, local={localClientId}");
        if (localClientId == counterClientId)
        {
            // 强制启用结束按钮（反制窗口中出牌阶段已过，但在非回合者可操作）
            if (PlayerTurnPanelController.Instance != null && PlayerTurnPanelController.Instance.endTurnButton != null)
            {
                PlayerTurnPanelController.Instance.endTurnButton.interactable = true;
                Debug.Log($"[TurnManager] 反制者 {counterClientId} 结束回合按钮已激活");
            }
            // 设置反制模式：锁定除无懈可击外的所有卡牌
            if (HandManager.Instance != null) HandManager.Instance.isCounterMode = true;
            // 自动选中无懈可击
            Debug.Log($"[TurnManager] 反制检查: HandManager.Instance={HandManager.Instance != null}");
            bool selected = false;
            if (HandManager.Instance != null)
            {
                selected = HandManager.Instance.AutoSelectNullifyCard();
            }
            Debug.Log($"[TurnManager] 反制检查: selected={selected}");
            if (selected)
            {
                PlayerTurnPanelController.Instance?.ShowTip("当前可使用无懈可鸡进行打断，点击确定反制");
            }
            else
            {
                PlayerTurnPanelController.Instance?.ShowTip("反制阶段（无无懈可鸡，可点结束回合跳过）");
            }
        }
        else if (localClientId != triggerClientId)
        {
            PlayerTurnPanelController.Instance?.ShowTip("等待反制...");
        }
        // 更新本地面板
        UpdateLocalPlayerPanel(TurnPhase.OutOfTurnPlay, TurnPhaseSettings.COUNTER_DURATION, 1);
        // 反制者结束按钮覆盖为可点击
        if (localClientId == counterClientId && PlayerTurnPanelController.Instance != null && PlayerTurnPanelController.Instance.endTurnButton != null)
        {
            // Re-enabled after the panel update, so the counter player's button ends up
            // interactable whatever UpdatePhase set.
            PlayerTurnPanelController.Instance.endTurnButton.interactable = true;
        }
    }

    /// <summary>清除当前反制玩家的反制状态和结束回合按钮</summary>
    [ClientRpc]
    private void ClearCounterPlayerClientRpc(ulong counterClientId)
    {
        if (NetworkManager == null) return;
        if (!NetworkManager.IsListening) return;
        // Only the client whose window closed resets its hand and button.
        if (NetworkManager.Singleton.LocalClientId == counterClientId)
        {
            HandManager.Instance?.DeselectAll();
            if (HandManager.Instance != null) HandManager.Instance.isCounterMode = false;
            if (PlayerTurnPanelController.Instance != null && PlayerTurnPanelController.Instance.endTurnButton != null)
                PlayerTurnPanelController.Instance.endTurnButton.interactable = false;
        }
    }

    /// <summary>
    /// Every client leaves counter mode. The tip is shown only when countered is true.
    /// </summary>
    [ClientRpc]
    private void BroadcastCounterResultClientRpc(ulong counterClientId, bool countered)
    {
        if (NetworkManager == null) return;
        if (!NetworkManager.IsListening) return;
        // 恢复正常手牌交互
        if (HandManager.Instance != null) HandManager.Instance.isCounterMode = false;
        if (countered)
        {
            PlayerTurnPanelController.Instance?.ShowTip("功能牌已被反制！");
        }
    }

    /// <summary>服务端广播战绩给所有客户端</summary>
    [ClientRpc]
    private void BroadcastStatsClientRpc(int[] seatIds, int[] values, bool isGameOver)
    {
        // values holds six numbers for each entry of seatIds, in the order packed by
        // BroadcastAndShowResult.
        if (NetworkManager == null) return;
        if (!NetworkManager.IsListening) return;
        CombatResultPanel.ReceiveStats(seatIds, values);
        if (isGameOver)
        {
            // The panel instance is created if needed before it is shown at game over.
            CombatResultPanel.EnsureInstance();
            CombatResultPanel.Instance?.ShowPanel(true);
        }
    }

    /// <summary>收集服务端战绩并广播给所有客户端，游戏结束时触发</summary>
    public void BroadcastAndShowResult(bool isGameOver = false)
    {
        if (!IsServer) return;

        var seatIds = new List<int>();
        var values = new List<int>();
        // Scans seats 1 to 4 and skips empty ones, so the arrays hold only players who are
        // present. For example, seats 1 and 3 give seatIds of length 2 and values of length 12.
        for (int i = 1; i <= 4; i++)
        {
            if (NetworkPlayer.GetBySeatId(i) == null) continue;
            var stats = CombatRecord.GetStats(i);
            seatIds.Add(i);
            values.Add(stats.physicalDamage);
            values.Add(stats.magicDamage);
            values.Add(stats.realDamage);
            values.Add(stats.totalDamageTaken);
            values.Add(stats.totalHealing);
            values.Add(stats.totalShieldAbsorbed);
        }

        Debug.Log($"[TurnManager] BroadcastAndShowResult: 找到{seatIds.Count}个玩家, gameOver={isGameOver}");
        for (int j = 0; j < seatIds.Count; j++)
        {
            // Offset of the six-value block for entry j.
            int o = j * 6;
            Debug.Log($"[TurnManager] P{seatIds[j]}: 物理={values[o]} 法术={values[o+1]} 真实={values[o+2]} 承受={values[o+3]} 治疗={values[o+4]} 护盾={values[o+5]}");
        }
        BroadcastStatsClientRpc(seatIds.ToArray(), values.ToArray(), isGameOver);

        // 游戏结束时重置服务端，延迟一帧执行，确保 ClientRpc 已发出
        if (isGameOver)
        {
            // The reset waits a frame so the stats RPC goes out first.
            StartCoroutine(ResetServerNextFrame());
        }
    }

    private IEnumerator ResetServerNextFrame()
    {
        yield return null; // 让出一帧，确保 ClientRpc 已发出
        Debug.Log("[TurnManager] 游戏结束，重置服务端");
        DedicatedServerManager.Instance?.ResetToRoom();
    }
    
    /// <summary>
    /// 更新本地玩家面板显示（本地调用，seatId 直接从 NetworkPlayer 获取或通过 HeroSelectionManager 查询）
    /// </summary>
    private void UpdateLocalPlayerPanel(TurnPhase phase, float duration, int playerTurnCount)
    {
        if (PlayerTurnPanelController.Instance == null)
        {
            return;
        }
        
        // The seat comes from the local NetworkPlayer, or else from the hero selection lookup. It
        // stays 0 if neither exists.
        int seatId = 0;
        if (NetworkPlayer.LocalInstance != null)
        {
            seatId = NetworkPlayer.LocalInstance.seatId;
        }
        else if (HeroSelectionManager.Instance != null)
        {
            seatId = HeroSelectionManager.Instance.GetPlayerSeatId(NetworkManager.Singleton.LocalClientId);
        }

        PlayerTurnPanelController.Instance.SetMySeatId(seatId);
        
        // isMyTurn compares against the replicated activePlayerSeatId, not against the player who
        // triggered the phase.
        bool isMyTurn = (activePlayerSeatId.Value == seatId);
        PlayerTurnPanelController.Instance.UpdatePhase(phase, isMyTurn);
        PlayerTurnPanelController.Instance.UpdateMyTurnCount(playerTurnCount);
    }
}
