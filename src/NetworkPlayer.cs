/*
 * Keeps one seated player's state in a Unity Netcode match. Networked variables carry health,
 * mana, shield and team, a server-written NetworkList holds the hand, and plain fields hold
 * per-turn combat modifiers that only the server changes. Clients ask for plays, combos, discards
 * and skills through ServerRpcs. The server checks the turn phase and mana, takes the cards out of
 * handCards, runs the effect looked up in EffectRegistry or SkillEffectRegistry, and then reports
 * to TurnManager. Results reach the other peers through ClientRpcs and through the CombatUnit
 * mirror found by seat. StartTurn and EndTurn bracket each turn, and two static maps, shared by
 * every instance, index players by seat and by disconnected role name.
 */
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// The numeric seat in networkSeatId links this object to its CombatUnit, its UI anchor and its
/// buff entries. While the seat is still 0, GetBySeatId, CombatUnit lookups and seat-keyed buffs
/// find nothing for this player.
/// </summary>
public class NetworkPlayer : NetworkBehaviour
{
    // ----- 网络变量 -----
    public NetworkVariable<int> networkSeatId = new NetworkVariable<int>();        // 座位号 (1~8)
    public NetworkVariable<int> currentHealth = new NetworkVariable<int>(20);      // 当前 HP
    public NetworkVariable<int> maxHealth = new NetworkVariable<int>(20);         // 最大 HP
    public NetworkVariable<int> currentMana = new NetworkVariable<int>(0);        // 当前 mana
    /// <summary>
    /// maxMana is this turn's ceiling. StartTurn raises it by one up to manaCap, then adds the
    /// one-turn bonus, and refills currentMana to it.
    /// </summary>
    public NetworkVariable<int> maxMana = new NetworkVariable<int>(0);           // 当前回合上限（影子法力区）
    public NetworkVariable<int> manaCap = new NetworkVariable<int>(0);          // 法力上限（实法力区）
    /// <summary>
    /// Spending takes temporaryMana only after currentMana reaches zero. StartTurn and EndTurn both
    /// reset it to 0.
    /// </summary>
    public NetworkVariable<int> temporaryMana = new NetworkVariable<int>(0);    // 临时法力
    public NetworkVariable<int> teamId = new NetworkVariable<int>(0);             // 所属队伍 (0 或 1)
    public NetworkVariable<int> currentShield = new NetworkVariable<int>(0);      // 当前护盾

    // ----- 卡牌相关 -----
    public int baseAtk = 1;                                            // 基础攻击力
    public int baseDef = 0;                                            // 基础防御
    public int baseAp = 1;                                             // 基础法术强度
    public int baseMDef = 0;                                           // 基础魔防
    /// <summary>
    /// Only attack has a temporary part. The other three current stats read their base values
    /// directly, and StartTurn zeroes temporaryAtk, baseDef and baseMDef.
    /// </summary>
    public int currentAtk => baseAtk + temporaryAtk;                  // 当前攻击力（含临时加成）
    public int currentDef => baseDef;                                  // 当前防御
    public int currentAp => baseAp;                                     // 当前法术强度
    public int currentMDef => baseMDef;                                // 当前魔防

    // ----- 领域系统 -----
    public NetworkVariable<bool> domainActive = new(false);   // 领域展开状态

    // ----- 回合中状态 -----
    public string RoleName;                              // 角色名
    public bool isPlayerTurn = false;                  // 是否为当前行动玩家
    public bool isTransformed = false;                  // 是否处于变身状态
    public int shieldCasterSeatId = 0;                   // 护盾来源座位
    public bool thunderPrisonActive = false;             // 雷狱是否生效
    public bool isProcessingThunderTribulation = false;  // 雷劫牌效果结算中（防止无懈可击次数减1）
    public int nextTurnManaBonus = 0;                    // 下回合中key重新分配时的法力值加成
    public int nextDamageBonus = 0;                      // 枪接技效果
    public bool pendingConfusion = false;                // 下一张攻击牌是否暴击（混乱/降智）
    public DamageType pendingDamageType = DamageType.Physical;  // 当前卡牌/技能的伤害类型配置
    public bool hasRevived = false;                      // 是否已复活过
    public int temporaryAtk = 0;                         // 临时攻击加成
    public int lifestealPercent = 0;                     // 吸血百分比
    public bool resetAllTempAtkNextTurn = false;         // 下回合开始时清空所有角色的临时攻击
    public bool resetAllHPShareNextTurn = false;         // 下回合开始时移除所有角色的生命共享
    /// <summary>
    /// StartTurn forces currentShield to this value, so any shield above it is lost at turn start
    /// and a lower shield is raised to it.
    /// </summary>
    public int passiveShield = 0;                        // 固定护盾（每回合开始重置到此值）
    public int shadowShield = 0;                         // 影子护盾
    public int shadowShieldCasterSeatId = 0;             // 影子护盾来源座位
    /// <summary>
    /// Only GainShadowShield reads this cap. GainShield adds to currentShield without checking it.
    /// </summary>
    public int maxTotalShield = 0;                       // 总护盾上限（0 表示不限）
    /// <summary>
    /// Created in Awake, so the list exists before the object spawns. On the server, each write
    /// path in this class calls SyncHandCountToCombatUnit afterwards.
    /// </summary>
    private NetworkList<NetworkCardData> handCards;
    /// <summary>
    /// Set for the owning client in OnNetworkSpawn and again after a reconnect. Cleared on despawn
    /// or destroy, but only if it still points at this object.
    /// </summary>
    public static NetworkPlayer LocalInstance { get; private set; }
    /// <summary>
    /// Static, so one table serves every player in the process. Keys are seats above 0, and a later
    /// registration for the same seat replaces the earlier one.
    /// </summary>
    private static System.Collections.Generic.Dictionary<int, NetworkPlayer> playersBySeatId = new System.Collections.Generic.Dictionary<int, NetworkPlayer>();
    /// <summary>
    /// Keyed by role name. MarkAsDisconnected fills it, and ReconnectRequestServerRpc or
    /// UnmarkDisconnected removes the entry.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, NetworkPlayer> disconnectedPlayers = new System.Collections.Generic.Dictionary<string, NetworkPlayer>();
    /// <summary>
    /// Dictionary lookup in the seat map, so it returns null for seat 0 or for a player whose seat
    /// has not yet been registered on this peer. FindBySeatId scans instead.
    /// </summary>
    public static NetworkPlayer GetBySeatId(int seat)
    {
        playersBySeatId.TryGetValue(seat, out var p);
        return p;
    }

    private void Awake()
    {
        // 创建手牌网络列表
        handCards = new NetworkList<NetworkCardData>();
    }

    /// <summary>
    /// Runs on the server and on every client. Registration can happen twice: here, if the seat
    /// value already arrived with the spawn, and later through OnSeatIdChanged when the server
    /// assigns or changes it.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        // handSizeCap 必须在 OnNetworkSpawn 初始化（不能在字段初始化器中设置，
        // 字段初始化器会覆盖 NetworkSpawnManager 已经同步的值）
        handSizeCap = TurnPhaseSettings.MAX_HAND_SIZE;
        Debug.Log($"[NetworkPlayer] OnNetworkSpawn: seatId={networkSeatId.Value}, handSizeCap={handSizeCap}");

        // 本地玩家设置为静态实例
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.LocalClientId == OwnerClientId)
        {
            // Only the instance owned by this peer's client becomes LocalInstance, and only that
            // one is bound to the local HandManager.
            LocalInstance = this;
            HandManager.Instance?.SubscribeToLocalPlayer(this);
        }

        // 订阅 seatId 网络变量变化来管理 playersBySeatId
        networkSeatId.OnValueChanged += OnSeatIdChanged;

        // 尝试立即注册
        int seatId = networkSeatId.Value;
        // A seat of 0 means no seat has been assigned yet, so nothing is stored.
        if (seatId > 0)
        {
            playersBySeatId[seatId] = this;
        }

    }

    /// <summary>
    /// Fires on each peer when the seat changes. Moving from seat 3 to seat 5 removes key 3 and
    /// writes key 5 pointing to this object.
    /// </summary>
    private void OnSeatIdChanged(int oldValue, int newValue)
    {
        // 清除旧映射
        if (oldValue > 0)
        {
            playersBySeatId.Remove(oldValue);
        }

        // 添加新映射
        if (newValue > 0)
        {
            playersBySeatId[newValue] = this;
            Debug.Log($"[NetworkPlayer] Registered: seatId={newValue}, owner={OwnerClientId}");
        }
    }

    /// <summary>
    /// Undoes what OnNetworkSpawn set up: the seat callback, LocalInstance and the seat map entry.
    /// The networked object itself is kept.
    /// </summary>
    public override void OnNetworkDespawn()
    {
        networkSeatId.OnValueChanged -= OnSeatIdChanged;

        if (LocalInstance == this)
        {
            LocalInstance = null;
        }

        // 从映射中移除（但不断开重连，保留网络对象）
        int seatId = networkSeatId.Value;
        if (seatId > 0)
        {
            playersBySeatId.Remove(seatId);
        }
    }

    /// <summary>
    /// Repeats the despawn cleanup, so it still happens when the object is destroyed without a
    /// despawn. Removing a key that is already gone only returns false.
    /// </summary>
    public override void OnDestroy()
    {
        if (LocalInstance == this)
        {
            LocalInstance = null;
        }

        int seatId = networkSeatId.Value;
        if (seatId > 0)
        {
            playersBySeatId.Remove(seatId);
        }

        base.OnDestroy();
    }




    // 直接设置 seatId（供 GameManager 调用）
    public void SetSeatIdDirectly(int newSeatId)
    {
        // The write raises OnSeatIdChanged on every peer, which moves this player's entry in the
        // seat map.
        networkSeatId.Value = newSeatId;
    }

    // 直接设置队伍 ID（供 GameManager 二队玩家替换使用）
    public void SetTeamIdDirectly(int newTeamId)
    {
        // Silently ignored on clients.
        if (!IsServer) return;
        teamId.Value = newTeamId;
    }

    /// <summary>
    /// Copies the character's stats, fills health to maxHP, sets mana to 8 of 8 and builds a new
    /// CharacterSkillManager. Null data leaves everything unchanged. The team comes from seat
    /// parity, so the seat must already be set: seat 3 gives team 1, seat 8 gives team 0, and an
    /// unset seat 0 gives team 0.
    /// </summary>
    public void InitializeFromCharacterData(CharacterData data)
    {
        if (data == null)
        {
            return;
        }

        characterData = data;
        RoleName = data.characterName;

        // 按座位号奇偶分配队伍
        teamId.Value = seatId % 2;

        maxHealth.Value = data.maxHP;
        currentHealth.Value = data.maxHP;
        // The starting ceiling and balance are a fixed 8, independent of data.maxPP. maxPP becomes
        // manaCap, the bound StartTurn grows maxMana toward.
        maxMana.Value = 8;
        currentMana.Value = 8;
        manaCap.Value = data.maxPP;
        baseAtk = data.baseAtk;
        baseDef = data.baseDef;
        baseAp = data.baseAp;
        baseMDef = data.baseMDef;

        // 被动初始化效果（武榜第一等）
        ApplyPassiveInitEffects(data);

        // Each initialization replaces any earlier skill manager with a fresh one bound to this
        // player.
        SkillManager = new CharacterSkillManager(this);
        SkillManager.Initialize(data);
    }

    private void ApplyPassiveInitEffects(CharacterData data)
    {

    }

    public void OnAttackLanded()
    {
    }

    public void CheckOverflowToShield()
    {
    }

    /// <summary>
    /// 计算实际承受的伤害（本体无特殊减免）
    /// </summary>
    public int ModifyIncomingDamage(int damage)
    {
        return damage;
    }

    /// <summary>
    /// Shorthand for the networked seat, used by the team formula and by SyncCombatStatsToAll.
    /// </summary>
    public int seatId => networkSeatId.Value;


    public CharacterSkillManager SkillManager;
    public CharacterData characterData;
    public int handSizeCap = TurnPhaseSettings.MAX_HAND_SIZE;
    [HideInInspector] 
    public CardContext currentCardContext;
    /// <summary>
    /// Describes the card whose effect is running. ExecuteCardEffect sets active to true just
    /// before the registered effect executes and back to false right after, so code reading it
    /// during that call sees the card id.
    /// </summary>
    public struct CardContext
    {
        public int cardId;
        public bool active;
    }
    /// <summary>
    /// Remaining turns for each skill slot, with indices 0 to 2 matching skill1 to skill3.
    /// StartTurn lowers each value by one down to 0, CastSkillServerRpc refuses a slot above 0, and
    /// SetSkillCooldownByName writes a slot.
    /// </summary>
    public int[] skillCooldowns = new int[3];

    // ----- 手牌访问 -----
    public NetworkList<NetworkCardData> HandCards => handCards;
    /// <summary>
    /// Reads the live NetworkList, so it reflects the last replicated state on clients.
    /// </summary>
    public int currentHandCount => handCards.Count;

    [ClientRpc]
    private void RemoveOwnHandCardClientRpc(int cardId)
    {
        // The RPC reaches every client, but only the owner acts on it, because only the owner's
        // HandManager shows this hand.
        if (NetworkManager.Singleton.LocalClientId != OwnerClientId) return;
        HandManager.Instance?.RemoveCardById(cardId);
    }

    /// <summary>
    /// 服务器端直接添加手牌（无 ceiling 限制，用于恢复临时弃牌等场景）
    /// </summary>
    public void AddCardToHandDirectly(NetworkCardData cardData)
    {
        // Appends at the end of the hand and sends nothing to the discard pile or the hand UI.
        // Only the CombatUnit count is refreshed.
        if (!IsServer) return;
        handCards.Add(cardData);
        SyncHandCountToCombatUnit();
    }

    /// <summary>
    /// 服务器端从手牌中移除指定索引的牌（用于 OnBeforeDraw 阻止摸牌时回滚）
    /// </summary>
    public void RemoveCardFromHandByIndex(int index)
    {
        if (!IsServer) return;
        // An index outside the hand, including any index on an empty hand, is logged and ignored.
        if (index < 0 || index >= handCards.Count)
        {
            Debug.LogWarning($"[NetworkPlayer] RemoveCardFromHandByIndex: 索引越界 index={index}, handCards.Count={handCards.Count}");
            return;
        }
        // Removal here is silent: the card goes to no discard pile and no owner UI RPC is sent.
        handCards.RemoveAt(index);
        SyncHandCountToCombatUnit();
    }

    /// <summary>
    /// 弃掉所有手牌（创世之剑超限等场景使用）
    /// </summary>
    public void DiscardAllHands()
    {
        // Only runs on the server, and an empty hand returns early without logging.
        if (!IsServer) return;
        int count = handCards.Count;
        if (count == 0) return;

        Debug.Log($"[NetworkPlayer] DiscardAllHands: 弃掉{count}张手牌, seatId={networkSeatId.Value}");

        // 从后往前遍历移除
        for (int i = count - 1; i >= 0; i--)
        {
            // Going from the last index down keeps the lower indices valid as RemoveAt shifts the
            // elements. Each card sends its own discard-pile RPC and owner-UI RPC, and the count
            // is synced once after the loop.
            int cardId = handCards[i].cardId;
            handCards.RemoveAt(i);
            SyncDiscardPileClientRpc(cardId);
            RemoveOwnHandCardClientRpc(cardId);
        }
        SyncHandCountToCombatUnit();
    }

    /// <summary>
    /// 通过 clientId 查找对应的 NetworkPlayer（遍历场景中所有 NetworkObject）
    /// </summary>
    public static NetworkPlayer FindByClientId(ulong clientId)
    {
        // Linear scan over all spawned objects. Returns the first NetworkPlayer owned by clientId,
        // or null if Netcode is not running or no player matches.
        if (NetworkManager.Singleton == null)
        {
            return null;
        }
        if (NetworkManager.Singleton.SpawnManager == null)
        {
            return null;
        }
        var spawnedObjects = NetworkManager.Singleton.SpawnManager.SpawnedObjectsList;
        if (spawnedObjects == null)
        {
            return null;
        }
        foreach (var networkObject in spawnedObjects)
        {
            if (networkObject == null) continue;
            var player = networkObject.GetComponent<NetworkPlayer>();
            if (player != null)
            {
                if (player.OwnerClientId == clientId)
                {
                    return player;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// 根据座位号查找玩家（不缓存，每次遍历）
    /// </summary>
    public static NetworkPlayer FindBySeatId(int targetSeatId)
    {
        // Works before the seat map has been filled, at the cost of a scan. It returns the first
        // spawned player with that seat, so seat 0 matches any unseated player.
        if (NetworkManager.Singleton == null) return null;
        if (NetworkManager.Singleton.SpawnManager == null) return null;
        var spawnedObjects = NetworkManager.Singleton.SpawnManager.SpawnedObjectsList;
        if (spawnedObjects == null) return null;
        
        foreach (var networkObject in spawnedObjects)
        {
            if (networkObject == null) continue;
            var player = networkObject.GetComponent<NetworkPlayer>();
            if (player != null)
            {
                if (player.networkSeatId.Value == targetSeatId)
                {
                    return player;
                }
            }
        }
        return null;
    }

    // ----- 基础方法 -----
    public void StartTurn(bool increaseCap = true)
    {
        // Turn state lives on the server, and clients only see the networked values and the RPCs
        // sent below.
        if (!IsServer) return;
        isPlayerTurn = true;

        // 每回合开始时重置当前护盾为固定护盾，流盾冲走
        if (currentShield.Value != passiveShield)
        {
            // Example: with passiveShield 2, a currentShield of 5 becomes 2 and a currentShield of
            // 0 also becomes 2. The sync runs only when the value changes.
            currentShield.Value = passiveShield;
            EffectUtils.SyncToCombatUnit(this);
        }

        // StartTurn(false) keeps the ceiling from growing while still refilling mana.
        int rateIncrease = increaseCap ? 1 : 0;

        // 使用暂存值计算新的 manaCap
        int nextBonus = nextTurnManaBonus;
        // The bonus is read and cleared before use, so it applies to exactly one turn start.
        nextTurnManaBonus = 0;
        // Example: maxMana 3, manaCap 8, bonus 2, increaseCap true gives cappedBase min(4, 8) = 4,
        // then maxMana 6 and currentMana 6. The bonus is added after the cap, so maxMana can go
        // above manaCap for that turn.
        int cappedBase = Mathf.Min(maxMana.Value + rateIncrease, manaCap.Value);
        maxMana.Value = cappedBase + nextBonus;
        currentMana.Value = maxMana.Value;
        
        Debug.Log($"[StartTurn] seatId={networkSeatId.Value}, bonusIncrease={nextBonus}, capped={cappedBase}, maxMana={maxMana.Value}, currentMana={currentMana.Value}");
        
        temporaryMana.Value = 0;
        // These flags sit on one player but clear state on every player, and they act at the start
        // of whichever turn belongs to the player holding the flag.
        if (resetAllTempAtkNextTurn)
        {
            resetAllTempAtkNextTurn = false;
            foreach (var player in GetAllPlayers()) { player.temporaryAtk = 0; }
        }
        if (resetAllHPShareNextTurn)
        {
            resetAllHPShareNextTurn = false;
            foreach (var player in GetAllPlayers()) { BuffManager.Instance?.RemoveBuff(player.seatId, BuffType.HPShare); }
        }
        // This player's own temporary attack and defences reset after the global clears, and the
        // SyncCombatStatsToAll call right after pushes the new values.
        temporaryAtk = 0;
        baseDef = 0;
        baseMDef = 0;

        // 重置属性后广播攻防属性给所有客户端
        SyncCombatStatsToAll();

        // 技能冷却减 1
        for (int s = 0; s < skillCooldowns.Length; s++)
        {
            if (skillCooldowns[s] > 0) skillCooldowns[s]--;
        }
        // 同步冷却到 CombatUnit + 刷新按钮
        var combatUnit = CombatUnit.GetBySeatId(networkSeatId.Value);
        // Writes the server-side CombatUnit mirror directly. The cooldown ClientRpc sent next
        // repeats this on every client.
        if (combatUnit != null)
        {
            for (int s = 0; s < skillCooldowns.Length; s++)
            {
                combatUnit.currentCooldowns[s] = skillCooldowns[s];
            }
            if (combatUnit.myActionPanel != null)
            {
                combatUnit.myActionPanel.RefreshDynamicState();
            }
        }
        // 发 SyncSkillCooldownsClientRpc 通知 owner 客户端更新面板 UI
        SyncSkillCooldownsClientRpc(skillCooldowns[0], skillCooldowns[1], skillCooldowns[2]);
        // 触发玩家回合开始事件（作用域：仅该玩家）
        GameEvents.TriggerTurnStart(this);

        // Runs after the TurnStart event has fired, so TurnStart listeners see the reset values
        // but not anything this step might add.
        ActivatePassiveTurnEffects();
    }

    private void ActivatePassiveTurnEffects()
    {

    }

    public void EndTurn()
    {
        if (!IsServer) return;
        // TurnEnd fires before isPlayerTurn, temporary mana and the domain are cleared, so its
        // listeners still see the end-of-turn state.
        GameEvents.TriggerTurnEnd(this);
        // 结束回合重置临时法力
        isPlayerTurn = false;
        temporaryMana.Value = 0;
        // The DomainBg visual is hidden only when a domain was active, and before the flag is
        // cleared.
        if (domainActive.Value) HideSkillVisual("DomainBg"); // 领域随回合结束，清除领域背景
        domainActive.Value = false;
        SyncCombatStatsToAll();
    }

    [ServerRpc(RequireOwnership = false)]
    public void ReconnectRequestServerRpc(string roleName, ServerRpcParams rpcParams = default)
    {
        // RequireOwnership is false, so any client may call this RPC on any player object, and the
        // caller is read from rpcParams. Matching uses only the role name. On a match, ownership
        // of the stored player moves to the caller, the entry is removed, and TurnManager gets the
        // seat's new client id.
        if (!IsServer) return;
        if (string.IsNullOrEmpty(roleName)) return;

        ulong clientId = rpcParams.Receive.SenderClientId;
        Debug.Log($"[NetworkPlayer] ReconnectRequestServerRpc: roleName={roleName}, caller={clientId}");

        if (disconnectedPlayers.TryGetValue(roleName, out var np))
        {
            int seatId = np.networkSeatId.Value;
            Debug.Log($"[NetworkPlayer] 重连成功: {roleName} 座位{seatId}，新clientId={clientId}");

            np.NetworkObject.ChangeOwnership(clientId);
            disconnectedPlayers.Remove(roleName);
            TurnManager.Instance?.ReplaceReconnectedClient(seatId, clientId);

            // Sent from the reconnected object, so the client that now owns it makes it
            // LocalInstance.
            np.ReconnectSuccessClientRpc(seatId);
        }
        else
        {
            Debug.Log($"[NetworkPlayer] 重连失败: 未找到断线玩家 {roleName}");
        }
    }

    [ClientRpc]
    private void ReconnectSuccessClientRpc(int seatId)
    {
        Debug.Log($"[NetworkPlayer] 重连成功，座位={seatId}");
        // Only the new owner runs this branch. The other peers just log.
        if (IsOwner) LocalInstance = this;
    }

    public static void MarkAsDisconnected(string roleName, NetworkPlayer np)
    {
        // Empty names and null players are ignored. Marking the same role twice keeps the later
        // object.
        if (!string.IsNullOrEmpty(roleName) && np != null)
        {
            disconnectedPlayers[roleName] = np;
            Debug.Log($"[NetworkPlayer] 标记断线: {roleName} (座位{np.networkSeatId.Value})");
        }
    }

    public static void UnmarkDisconnected(string roleName)
    {
        disconnectedPlayers.Remove(roleName);
    }

    // ==================== ServerRpc 请求 ====================
    /// <summary>
    /// 出牌请求（客户端 -> 服务器）
    /// </summary>
    [ServerRpc]
    public void PlayCardServerRpc(int cardId, int targetSeatId = 0)
    {
        // Under Netcode's default ownership rule, only the owning client can invoke this RPC. The
        // order matters: check the phase, find the card, price it, check and spend mana, remove
        // the card, validate, and only then announce the play. A failed validation or an
        // already-countered card puts the card back at the same index and adds the cost back to
        // currentMana. Function and trap cards stop after the announcement and wait for the
        // counter phase. Every other card runs at once.
        if (!IsServer) return;

        // 检查游戏阶段
        if (TurnManager.Instance != null)
        {
            TurnPhase currentPhase = TurnManager.Instance.currentPhase.Value;
            int currentActiveSeat = TurnManager.Instance.activePlayerSeatId.Value;
            // 都在行动阶段中的角色才能出牌或使用技能（行动中/群体反应中可以出，其他阶段不行）

            bool isValidPlayPhase = currentPhase == TurnPhase.Play && currentActiveSeat == networkSeatId.Value;
            // Outside the player's own play phase, only card 41 can be played, and only by the
            // seat TurnManager names as the current counter seat. Without a TurnManager, no phase
            // check is made.
            bool isValidCounterPhase = currentPhase == TurnPhase.OutOfTurnPlay
                                       && TurnManager.Instance.CurrentCounterSeatId == networkSeatId.Value
                                       && cardId == 41; // 无懈可击
            if (!isValidPlayPhase && !isValidCounterPhase)
            {
                Debug.LogWarning($"[NetworkPlayer] 非出牌阶段或非当前回合: phase={currentPhase}, activeSeat={currentActiveSeat}, mySeat={networkSeatId.Value}");
                return;
            }
        }

        // 查找卡牌索引
        int cardIndex = -1;
        NetworkCardData cardData = default;
        // When several copies share the id, the first one in hand is used.
        for (int i = 0; i < handCards.Count; i++)
        {
            if (handCards[i].cardId == cardId)
            {
                cardIndex = i;
                cardData = handCards[i];
                break;
            }
        }

        if (cardIndex < 0)
        {
            Debug.LogWarning($"[NetworkPlayer] PlayCardServerRpc: handCards 中未找到 cardId={cardId}");
            return;
        }

        // 计算费用
        int actualCost = cardData.cost;

        // 领域中费用被锁定为1，除非卡牌本身费用>10
        if (domainActive.Value)
        {
            // Inside a domain, cards costing more than 10 are refused before any mana is spent.
            // Every other card costs 1 before halving and the discount are applied.
            if (cardData.cost > 10)
            {
                Debug.LogWarning($"[NetworkPlayer] 领域展开中不可使用费用>10的牌");
                return;
            }
            actualCost = 1;
        }

        // 降半speed花费：出牌公告时才消耗 buff，被拒绝的牌不消耗
        bool costHalved = BuffManager.Instance != null && BuffManager.Instance.HasBuff(networkSeatId.Value, BuffType.CostHalf) && actualCost <= 10;
        // Halving rounds up: 5 becomes 3, 1 stays 1 and 0 stays 0. Costs above 10 are never
        // halved.
        if (costHalved)
        {
            actualCost = (actualCost + 1) / 2;
        }

        // 法力状态处理
        // 雷狱：雷劫费用 -1（先减费用，再支付）
        if (thunderPrisonActive && cardData.cardId == 6) // 雷劫
        {
            // Applied after the domain rule and halving. Example: a 3-cost card 6 under CostHalf
            // becomes 2 and then 1, floored at 0.
            actualCost = Mathf.Max(0, actualCost - 1);
        }

        // 含临时 mana 的总余额
        int totalAvailable = currentMana.Value + temporaryMana.Value;

        // 检查 mana 是否足够（使用总余额）
        if (totalAvailable < actualCost)
        {
            Debug.LogWarning($"[NetworkPlayer] 法力值不足: 需要 {actualCost}, 拥有 {totalAvailable}");
            return;
        }

        // 统一为总余额，先消耗 currentMana 和 temporaryMana

        // 先尝试消耗 mana 中的实际 mana
        currentMana.Value -= actualCost;

        // 如果 mana 不足，从临时 mana 中扣除剩余
        if (currentMana.Value < 0)
        {
            // 临时 mana 抵充 mana 的缺额
            temporaryMana.Value += currentMana.Value;
            // Example: currentMana 2, temporaryMana 3, cost 4. currentMana drops to -2,
            // temporaryMana absorbs it and becomes 1, and currentMana is set back to 0.
            currentMana.Value = 0;
        }

        // The card leaves the hand before validation and before its effect runs, so both see the
        // hand without it.
        handCards.RemoveAt(cardIndex);
        SyncHandCountToCombatUnit();  // 移除手牌后同步数量到 CombatUnit

        // 0. 功能牌调用 IPlayValidation.ValidatePlay 做最终校验（踢杀光武），校验通过才公告出牌
        if (IsFunctionCard(cardData) && EffectRegistry.Get(cardData.cardId) is IPlayValidation validation)
        {
            // Validation gets a null target when no seat was chosen or the seat is not registered.
            NetworkPlayer validationTarget = targetSeatId > 0 ? GetBySeatId(targetSeatId) : null;
            string rejectReason = validation.ValidatePlay(this, validationTarget, cardData);
            if (rejectReason != null)
            {
                // 校验失败：返还 mana 和手牌，提示玩家
                currentMana.Value += actualCost;
                // Inserting at the original index restores the hand order the client had.
                handCards.Insert(cardIndex, cardData);
                SyncHandCountToCombatUnit();
                ShowSkillTip(rejectReason);
                return;
            }
        }

        // 无懈可击在反制阶段中：检查卡牌是否已被反制（未公告出牌前返还）
        if (TurnManager.Instance != null && TurnManager.Instance.IsCounterPhaseActive() && cardData.cardId == 41 && TurnManager.Instance.IsCardCountered())
        {
            // 返还mana
            currentMana.Value += actualCost;
            // 返还手牌
            handCards.Insert(cardIndex, cardData);
            SyncHandCountToCombatUnit();
            ShowSkillTip("已被反制，无需再次反制");
            return;
        }

        // CostHalf is consumed only here, after both rejection paths have returned, so a refused
        // play keeps the buff.
        if (costHalved) BuffManager.Instance.RemoveBuff(networkSeatId.Value, BuffType.CostHalf);
        // Every client adds the card to its discard pile, but only clients other than the owner
        // play the fly-to-pile animation.
        SyncDiscardPileClientRpc(cardData.cardId);
        NotifyOpponentCardPlayedClientRpc(cardData.cardId);
        // 通知客户端播放出牌语音（独立 AudioSource 不被打断）
        PlayCardVoiceOnClient(cardData.cardId);

        // 功能牌需要先经过反制阶段，其效果延迟到反制阶段后执行
        if (IsFunctionCard(cardData))
        {
            // 1. 无懈可击卡（ID=41）在反制阶段中可以执行
            if (TurnManager.Instance != null && TurnManager.Instance.IsCounterPhaseActive() && cardData.cardId == 41)
            {
                // 无懈可击在反制阶段立即执行（中断当前反制结算）
                try
                {
                    // Card 41 in an active counter phase resolves at once. This path fires neither
                    // TriggerCardPlayed nor OnCardPlayed.
                    ExecuteCardEffect(cardData, targetSeatId);
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"[NetworkPlayer] 无懈可鸡执行异常: {ex}");
                }
                return;
            }

            // 2. 其他功能牌：保存待执行牌，触发反制阶段
            try
            {
                // No effect runs for these cards here. ExecutePendingFunctionEffect is the entry
                // point that runs a saved card and then fires the played event and the win check.
                TurnManager.Instance?.SavePendingFunctionCard(cardData, OwnerClientId, targetSeatId);
                TurnManager.Instance?.TriggerOutOfTurnPhase(OwnerClientId);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[NetworkPlayer] 功能牌反制阶段启动异常: {ex}");
            }
            return;
        }

        // 攻击牌/治疗牌：立即执行
        try
        {
            // 雷狱 + 雷劫：结算中标记，万雷天牢引据此对每次命中追加1点伤害（追加伤害时暂时清除标记）
            if (thunderPrisonActive && cardData.cardId == 6)
                isProcessingThunderTribulation = true;
            // The finally block below clears the flag even when the effect throws, so it never
            // stays set after this play.
            ExecuteCardEffect(cardData, targetSeatId);
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[NetworkPlayer] ExecuteCardEffect 异常: {ex}");
        }
        finally
        {
            isProcessingThunderTribulation = false;
        }
        NetworkPlayer targetPlayer = targetSeatId > 0 ? GetBySeatId(targetSeatId) : null;
        // The caught exception does not stop these calls, so the played event and TurnManager's
        // check run even if the effect failed.
        GameEvents.TriggerCardPlayed(this, cardData, targetPlayer);

        // 出牌后检查胜负
        TurnManager.Instance?.OnCardPlayed(networkSeatId.Value);
    }

    /// <summary>
    /// 组合出牌请求（客户端 -> 服务器）
    /// </summary>
    [ServerRpc]
    public void PlayComboCardServerRpc(int cardId)
    {
        // Same owner-only RPC rule as single plays, but only the own play phase is allowed, with
        // no counter-phase exception.
        if (!IsServer) return;

        // 检查游戏阶段
        if (TurnManager.Instance != null)
        {
            TurnPhase currentPhase = TurnManager.Instance.currentPhase.Value;
            int currentActiveSeat = TurnManager.Instance.activePlayerSeatId.Value;

            if (currentPhase != TurnPhase.Play || currentActiveSeat != networkSeatId.Value)
            {
                Debug.LogWarning("[NetworkPlayer] 非出牌阶段或非当前回合，无法组合出牌");
                return;
            }
        }

        // 查找两张相同卡牌
        int firstCardIndex = -1, secondCardIndex = -1;
        // The loop stops at the second copy, so secondCardIndex is always greater than
        // firstCardIndex.
        for (int i = 0; i < handCards.Count; i++)
        {
            if (handCards[i].cardId == cardId)
            {
                if (firstCardIndex < 0) firstCardIndex = i;
                else { secondCardIndex = i; break; }
            }
        }

        if (firstCardIndex < 0 || secondCardIndex < 0)
        {
            Debug.LogWarning($"[NetworkPlayer] 手牌中不足两张 cardId={cardId}");
            return;
        }

        NetworkCardData cardData = handCards[firstCardIndex];

        // 计算费用：每张按 cost(领域时=1) 计算，合计 *2
        int singleCost = cardData.cost;
        if (domainActive.Value)
        {
            if (cardData.cost > 10)
            {
                Debug.LogWarning($"[NetworkPlayer] 领域展开中不可使用费用>10的牌");
                return;
            }
            singleCost = 1;
        }
        // Example: a 3-cost card costs 6 as a pair, or 2 inside a domain. CostHalf, the thunder
        // discount and validation do not apply to combos.
        int comboCost = singleCost * 2;

        // 法力检查（含临时 mana 支持）
        int totalAvailable = currentMana.Value + temporaryMana.Value;
        if (totalAvailable < comboCost)
        {
            Debug.LogWarning($"[NetworkPlayer] 法力值不足: 需要 {comboCost}, 拥有 {totalAvailable}");
            return;
        }

        // 统一为总余额，先消耗 currentMana 和 temporaryMana
        // 先尝试消耗 mana 中的实际 mana
        currentMana.Value -= comboCost;

        // 如果 mana 不足，从临时 mana 中扣除剩余
        if (currentMana.Value < 0)
        {
            temporaryMana.Value += currentMana.Value;
            currentMana.Value = 0;
        }

        // The higher index is removed first, so firstCardIndex still points at the first copy when
        // it is removed.
        handCards.RemoveAt(secondCardIndex);
        handCards.RemoveAt(firstCardIndex);
        SyncHandCountToCombatUnit();  // 移除手牌后同步数量到 CombatUnit

        // One discard-pile RPC per copy, so each client's pile receives both cards.
        SyncDiscardPileClientRpc(cardId);
        SyncDiscardPileClientRpc(cardId);

        // 调用 ComboEffect
        try
        {
            var comboEffect = EffectRegistry.GetCombo(cardId);
            if (comboEffect != null)
            {
                // The combo target is always GetOpponent's first living enemy, whatever target
                // type the card has. It is null when no enemy is alive.
                NetworkPlayer target = GetTarget(TargetType.AllEnemies);
                comboEffect.Execute(this, target, cardData);
            }
            else
            {
                Debug.LogWarning($"[NetworkPlayer] 组合效果不存在: cardId={cardId}");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[NetworkPlayer] 组合效果异常: {ex}");
        }

        // 出牌后检查胜负
        TurnManager.Instance?.OnCardPlayed(networkSeatId.Value);
    }

    /// <summary>
    /// 弃牌请求（客户端 -> 服务器）
    /// </summary>
    [ServerRpc]
    public void DiscardCardServerRpc(int cardId)
    {
        // Removes one copy of the card in the player's own discard phase, with no mana change,
        // then lets TurnManager decide whether the phase is complete.
        if (!IsServer) return;

        // 检查游戏阶段
        if (TurnManager.Instance != null)
        {
            TurnPhase currentPhase = TurnManager.Instance.currentPhase.Value;
            int currentActiveSeat = TurnManager.Instance.activePlayerSeatId.Value;

            if (currentPhase != TurnPhase.Discard || currentActiveSeat != networkSeatId.Value)
            {
                Debug.LogWarning($"[NetworkPlayer] 非弃牌阶段或非当前回合: phase={currentPhase}, activeSeat={currentActiveSeat}, mySeat={networkSeatId.Value}");
                return;
            }
        }

        // 查找卡牌索引
        int cardIndex = -1;
        for (int i = 0; i < handCards.Count; i++)
        {
            if (handCards[i].cardId == cardId)
            {
                cardIndex = i;
                break;
            }
        }

        if (cardIndex < 0)
        {
            Debug.LogWarning($"[NetworkPlayer] DiscardCardServerRpc: cardId={cardId} not found in handCards");
            return;
        }

        // 移除手牌并刷新UI
        handCards.RemoveAt(cardIndex);
        SyncHandCountToCombatUnit();  // 移除手牌后同步数量到 CombatUnit
        SyncDiscardPileClientRpc(cardId);

        // 弃牌后检查弃牌阶段是否完成
        TurnManager.Instance?.OnCardDiscarded(networkSeatId.Value);
    }

    /// <summary>
    /// 技能触发的弃牌（客户端选中弃牌后通知服务器弃掉指定卡牌并返还mana）
    /// 仅扣1张，返还1 mana（不区分技能，统一逻辑）
    /// </summary>
    [ServerRpc]
    public void SkillDiscardCardServerRpc(int cardId)
    {
        // Works only in the player's own play phase and removes one held copy. It then adds 1 mana
        // capped by manaCap, not by maxMana: with currentMana 8 and manaCap 8, the card is still
        // discarded but mana stays 8. temporaryMana is never refilled here.
        if (!IsServer) return;

        // 检查游戏阶段
        if (TurnManager.Instance != null)
        {
            TurnPhase currentPhase = TurnManager.Instance.currentPhase.Value;
            int currentActiveSeat = TurnManager.Instance.activePlayerSeatId.Value;

            if (currentPhase != TurnPhase.Play || currentActiveSeat != networkSeatId.Value)
            {
                Debug.LogWarning($"[NetworkPlayer] 非出牌阶段或非当前回合");
                return;
            }
        }

        // 查找卡牌索引
        int cardIndex = -1;
        for (int i = 0; i < handCards.Count; i++)
        {
            if (handCards[i].cardId == cardId)
            {
                cardIndex = i;
                break;
            }
        }

        if (cardIndex < 0)
        {
            Debug.LogWarning($"[NetworkPlayer] SkillDiscardCardServerRpc: cardId={cardId} not found");
            return;
        }

        // 弃掉这1张手牌
        handCards.RemoveAt(cardIndex);
        SyncHandCountToCombatUnit();  // 移除手牌后同步数量到 CombatUnit
        SyncDiscardPileClientRpc(cardId);

        // 返还 1 mana（与具体弃几张牌无关，由 EffectExecutor 在 PlayerSelectedDiscard 阶段处理渐进弃牌）
        currentMana.Value = Mathf.Min(currentMana.Value + 1, manaCap.Value);
        // Reported through the same TurnManager hook used after cards and skills.
        TurnManager.Instance?.OnCardPlayed(networkSeatId.Value);
        Debug.Log($"[NetworkPlayer] 技能弃牌成功 cardId={cardId}, mana={currentMana.Value}");
    }

    private bool IsFunctionCard(NetworkCardData card)
    {
        // Trap cards count as function cards, so they also wait for the counter phase.
        return card.cardType == CardType.Function || card.cardType == CardType.Trap;
    }

    /// <summary>
    /// For a card whose cost and removal from hand were already handled by PlayCardServerRpc. An
    /// exception in the effect is logged, and the played event and the win check still run.
    /// </summary>
    public void ExecutePendingFunctionEffect(NetworkCardData cardData, int targetSeatId)
    {
        if (!IsServer) return;
        try
        {
            ExecuteCardEffect(cardData, targetSeatId);
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[NetworkPlayer] ExecutePendingFunctionEffect 异常: {ex}");
        }

        NetworkPlayer targetPlayer = targetSeatId > 0 ? GetBySeatId(targetSeatId) : null;
        GameEvents.TriggerCardPlayed(this, cardData, targetPlayer);

        // 出牌后检查胜负
        TurnManager.Instance?.OnCardPlayed(networkSeatId.Value);
    }

    /// <summary>
    /// 直接执行卡牌效果（用于无懈可击等特殊功能牌）
    /// </summary>
    public void ExecuteCardEffectDirectly(NetworkCardData cardData, int targetSeatId)
    {
        // Same as ExecutePendingFunctionEffect but without the TurnManager check.
        if (!IsServer) return;
        try
        {
            ExecuteCardEffect(cardData, targetSeatId);
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[NetworkPlayer] ExecuteCardEffectDirectly 异常: {ex}");
        }

        NetworkPlayer targetPlayer = targetSeatId > 0 ? GetBySeatId(targetSeatId) : null;
        GameEvents.TriggerCardPlayed(this, cardData, targetPlayer);
    }

    /// <summary>
    /// An explicit seat picks the target first. A seat of 0 or an unregistered seat falls back to
    /// GetTarget for the card's target type.
    /// </summary>
    private void ExecuteCardEffect(NetworkCardData cardData, int targetSeatId = 0)
    {
        if (!IsServer) return;

        NetworkPlayer target = null;
        if (targetSeatId > 0)
        {
            target = GetBySeatId(targetSeatId);
        }
        if (target == null)
        {
            target = GetTarget(cardData.targetType);
        }

        // cardData is a struct copy, so raising ad changes only this play. The one-shot bonus and
        // its Sharp buff are removed as soon as an attack card uses them.
        if (nextDamageBonus > 0 && cardData.cardType == CardType.Attack)
        {
            cardData.ad += nextDamageBonus;
            nextDamageBonus = 0;
            BuffManager.Instance?.RemoveBuff(networkSeatId.Value, BuffType.Sharp);
        }

        // 混乱/降智：将攻击牌视为暴击
        pendingConfusion = BuffManager.Instance?.HasBuff(networkSeatId.Value, BuffType.Confusion) ?? false;

        // 提取卡牌的伤害类型配置（默认物理伤害）
        pendingDamageType = cardData.damageType;

        // A registered effect replaces the default handling entirely. The switch below runs only
        // for cards with no entry.
        var cardEffect = EffectRegistry.Get(cardData.cardId);
        if (cardEffect != null)
        {
            currentCardContext = new CardContext { cardId = cardData.cardId, active = true };
            cardEffect.Execute(this, target, cardData);
            //清除上下文
            currentCardContext.active = false;

            // 清除 pendingConfusion，防止残留到下一次独立伤害
            pendingConfusion = false;

            // 溅射：如果施法者拥有 Splash buff 且本次攻击命中目标，触发 SplashEvent（仅发给目标队友 + 施法者自己）
            if (target != null)
            {
                // Splash hits just one unit: the first living member of the target's team other
                // than the target, in spawn order.
                bool hasSplash = BuffManager.Instance?.HasBuff(networkSeatId.Value, BuffType.Splash) ?? false;
                if (hasSplash)
                {
                    var targetAllies = target.GetAllAllies();
                    foreach (var ally in targetAllies)
                    {
                        if (ally != target && ally.currentHealth.Value > 0)
                        {
                            EffectUtils.ApplySplashDamage(this, ally);
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            switch (cardData.cardType)
            {
                case CardType.Attack:
                    // 使用卡牌自身的AD，打向所选目标（计算防御与护盾）
                    if (target != null) EffectUtils.ApplyDamageToTarget(target, Mathf.Max(0, cardData.ad - target.currentDef), false, networkSeatId.Value);
                    break;
                case CardType.Defense:
                    // The shield source is recorded as this player's own seat.
                    GainShield(cardData.dp, networkSeatId.Value);  // 护盾来源=自己
                    break;
                case CardType.Recovery:
                    if (cardData.heal > 0)
                    {
                        HealPlayer(cardData.heal, 0);  // 技能治疗，非卡牌治疗
                    }
                    break;
                case CardType.Function:
                    // 功能牌需要选择目标，客户端已选择
                    break;
            }
        }
    }

    /// <summary>
    /// Enemy types and any unlisted type resolve to one opponent. The three ally types resolve to
    /// this player.
    /// </summary>
    private NetworkPlayer GetTarget(TargetType targetType)
    {
        switch (targetType)
        {
            case TargetType.Enemy:
            case TargetType.AllEnemies:
                return GetOpponent();
            case TargetType.Self:
            case TargetType.Ally:
            case TargetType.AllAllies:
                return this;
            default:
                return GetOpponent();
        }
    }

    private void DealDamage(int amount)
    {
        // Takes health directly from the opponent, ignoring shields and defence, and clamps it at
        // 0 before the death event. HPShare still receives the full negative amount, even when the
        // clamp absorbed part of it.
        NetworkPlayer opponent = GetOpponent();
        if (opponent == null) return;

        // 修改对方的 HP 变量
        opponent.currentHealth.Value -= amount;

        // 死亡检测：血量为0时触发死亡
        if (opponent.currentHealth.Value <= 0)
        {
            opponent.currentHealth.Value = 0;
            GameEvents.TriggerDeath(opponent);
        }

        // 统一处理：HPShare 同步 + CombatUnit 同步
        EffectUtils.SyncHPShare(opponent, -amount);
        EffectUtils.SyncToCombatUnit(opponent);
    }

    private void GainShield(int amount, int casterSeatId = 0)
    {
        // 直接增加护盾
        currentShield.Value += amount;
        // A caster seat of 0 keeps the previous shieldCasterSeatId.
        if (casterSeatId > 0) shieldCasterSeatId = casterSeatId;
        GameEvents.TriggerShieldGained(this, amount);

        // 统一处理：CombatUnit 同步（KAPI 由 EffectUtils.SyncToCombatUnit 内部检查 teamId）
        EffectUtils.SyncToCombatUnit(this);
    }

    /// <summary>
    /// 添加影子护盾（受总护盾上限约束，超出部分先扣影子护盾再扣当前护盾）
    /// </summary>
    public void GainShadowShield(int amount, int casterSeatId)
    {
        // Adds first, then trims any excess over maxTotalShield, taking it from the shadow shield
        // before the current shield. A cap of 0 means no limit.
        shadowShield += amount;
        shadowShieldCasterSeatId = casterSeatId;

        // 检查总护盾上限
        if (maxTotalShield > 0)
        {
            int total = currentShield.Value + shadowShield;
            if (total > maxTotalShield)
            {
                // Example: cap 5, currentShield 3, shadow 0, gain 4 gives a total of 7, so the
                // shadow shield drops by 2 to 2.
                shadowShield -= (total - maxTotalShield);
                if (shadowShield < 0)
                {

                    // Example: cap 5, currentShield 6, shadow 0, gain 1 gives a total of 7 and a
                    // shadow of -1, so currentShield falls to 5 and the shadow is set to 0.
                    currentShield.Value += shadowShield;
                    shadowShield = 0;
                }
            }
        }

        // 同步到面板
        SyncShadowShieldClientRpc(networkSeatId.Value, shadowShield);

        // 统一处理：CombatUnit 同步（KAPI 由 EffectUtils.SyncToCombatUnit 内部检查 teamId）
        EffectUtils.SyncToCombatUnit(this);
    }

    private void HealPlayer(int amount, int casterSeatId = 0)
    {
        // Healing is clamped to the missing health: maxHealth 20, currentHealth 18 and amount 5
        // heal 2. Events and HPShare receive that clamped 2.
        int actualHeal = Mathf.Min(amount, maxHealth.Value - currentHealth.Value);
        currentHealth.Value += actualHeal;
        // Only a caster seat above 0 records healing statistics.
        if (casterSeatId > 0)
        {
            EffectUtils.RecordHealing(casterSeatId, actualHeal);
        }
        GameEvents.TriggerHeal(this, actualHeal);

        // 统一处理：HPShare 同步 + CombatUnit 同步
        EffectUtils.SyncHPShare(this, actualHeal);
        EffectUtils.SyncToCombatUnit(this);
    }

    // ==================== 玩家操作方法（供EffectRegistry.LifeSteal调用）====================

    public NetworkPlayer GetOpponent()
    {
        // 获取敌方玩家：遍历场景中的NetworkPlayer，返回第一个不在同一队且存活的玩家
        if (NetworkManager.Singleton == null)
        {
            return null;
        }
        // Returns the first living player on another team in spawn order, not the closest or
        // lowest seat. It is null when every enemy is dead.
        var spawnedObjects = NetworkManager.Singleton.SpawnManager.SpawnedObjectsList;
        foreach (var networkObject in spawnedObjects)
        {
            var player = networkObject.GetComponent<NetworkPlayer>();
            if (player == null)
            {
                continue;
            }
            if (player == this)
            {
                continue;
            }
            if (player.currentHealth.Value <= 0)
            {
                continue;
            }
            if (player.teamId.Value != teamId.Value)
            {
                return player;
            }
        }
        return null;
    }

    public NetworkPlayer GetAlly()
    {
        // 获取队友：遍历场景中的NetworkPlayer，返回第一个同队且不是自己的玩家
        if (NetworkManager.Singleton == null) return null;
        // Unlike GetOpponent, it does not check health, so a dead teammate can be returned.
        foreach (var networkObject in NetworkManager.Singleton.SpawnManager.SpawnedObjectsList)
        {
            var player = networkObject.GetComponent<NetworkPlayer>();
            if (player == null) continue;
            if (player == this) continue;  // 跳过自己
            if (player.teamId.Value == teamId.Value) return player;
        }
        return null;
    }
    // ===== 聚合方法：遍历场景中的网络对象获取所有角色 =====
    public static System.Collections.Generic.List<NetworkPlayer> GetAllPlayers()
    {
        // Includes dead and unseated players. It returns an empty list when Netcode is not
        // running.
        var result = new System.Collections.Generic.List<NetworkPlayer>();
        if (NetworkManager.Singleton == null) return result;
        foreach (var networkObject in NetworkManager.Singleton.SpawnManager.SpawnedObjectsList)
        {
            var np = networkObject.GetComponent<NetworkPlayer>();
            if (np != null)
                result.Add(np);
        }
        return result;
    }

    public System.Collections.Generic.List<NetworkPlayer> GetAllEnemies()
    {
        var result = new System.Collections.Generic.List<NetworkPlayer>();
        if (NetworkManager.Singleton == null) return result;
        foreach (var networkObject in NetworkManager.Singleton.SpawnManager.SpawnedObjectsList)
        {
            var np = networkObject.GetComponent<NetworkPlayer>();
            // Dead enemies are included, so callers filter on health themselves.
            if (np != null && np != this && np.teamId.Value != teamId.Value)
                result.Add(np);
        }
        return result;
    }

    public System.Collections.Generic.List<NetworkPlayer> GetAllAllies()
    {
        var result = new System.Collections.Generic.List<NetworkPlayer>();
        if (NetworkManager.Singleton == null) return result;
        foreach (var networkObject in NetworkManager.Singleton.SpawnManager.SpawnedObjectsList)
        {
            var np = networkObject.GetComponent<NetworkPlayer>();
            // Includes this player, because only the team is compared.
            if (np != null && np.teamId.Value == teamId.Value)
                result.Add(np);
        }
        return result;
    }


    // ==================== 本体操作方法 (ServerRpc) ====================

    [ServerRpc]
    public void DealDamageServerRpc(int amount)
    {
        // Owner-only RPC. The damage always goes to GetOpponent's choice, not to a selected seat.
        if (!IsServer) return;
        DealDamage(amount);
    }

    [ServerRpc]
    public void GainShieldServerRpc(int amount)
    {
        if (!IsServer) return;
        // The shield is credited to the caller's own seat.
        GainShield(amount, networkSeatId.Value);
    }

    [ServerRpc]
    public void HealPlayerServerRpc(int amount)
    {
        if (!IsServer) return;
        // Called with caster 0, so no healing statistics are recorded.
        HealPlayer(amount);
    }

    [ServerRpc]
    public void TakeFatigueDamageServerRpc(int amount)
    {
        // Takes health directly, like DealDamage, but updates only currentHP on the server's
        // CombatUnit rather than the full EffectUtils sync.
        if (!IsServer) return;
        // 使用 NetworkVariable 同步 HP，绕过 PropertyModifier 问题
        currentHealth.Value -= amount;
        // 死亡检测：血量为0时触发死亡
        if (currentHealth.Value <= 0)
        {
            currentHealth.Value = 0;
            GameEvents.TriggerDeath(this);
        }
        // HPShare 同步
        EffectUtils.SyncHPShare(this, -amount);
        // 同步到 CombatUnit
        var cu = CombatUnit.GetBySeatId(networkSeatId.Value);
        if (cu != null) cu.currentHP = currentHealth.Value;
    }

    [ServerRpc]
    public void EndPlayPhaseEarlyServerRpc()
    {
        if (!IsServer) return;
        TurnManager.Instance?.EndPlayPhaseEarly(networkSeatId.Value);
    }

    /// <summary>
    /// ServerRpc：玩家选择投降（被动胜利规则）
    /// </summary>
    [ServerRpc]
    public void SurrenderServerRpc()
    {
        if (!IsServer) return;
        // A player at 0 health is ignored, so the death event from surrender fires at most once.
        if (currentHealth.Value <= 0) return;

        currentHealth.Value = 0;
        GameEvents.TriggerDeath(this);

        // 触发 PlayDeathVoice 播放死亡嘲讽
        PlayDeathVoiceOnClient();

        // 直接同步 CombatUnit 的 currentHP（不调用 DealDamage）
        EffectUtils.SyncToCombatUnit(this);
        Debug.Log($"[NetworkPlayer] 玩家 {networkSeatId.Value} 投降");
    }

    /// <summary>
    /// ServerRpc：客户端请求广播并显示结算统计
    /// </summary>
    [ServerRpc]
    public void RequestResultStatsServerRpc()
    {
        // Owner-only RPC, so only the player's own client can ask for the result broadcast.
        Debug.Log($"[NetworkPlayer] RequestResultStatsServerRpc: IsServer={IsServer}");
        if (!IsServer) return;
        TurnManager.Instance?.BroadcastAndShowResult(false);
    }

    /// <summary>
    /// ServerRpc：客户端请求使用技能（战斗中直接使用）
    /// skillIndex: 0=skill1, 1=skill2, 2=skill3
    /// targetSeatId: 目标座位号（0 表示自己）
    /// </summary>
    [ServerRpc]
    public void CastSkillServerRpc(int skillIndex, int targetSeatId)
    {
        // Every check comes before any cost is paid: character data, slot range, phase, cooldown,
        // HP, mana and silence. A refused cast changes nothing except sending a tip.
        if (!IsServer) return;
        if (characterData == null)
        {
            return;
        }
        if (skillIndex < 0 || skillIndex > 2)
        {
            return;
        }

        // 检查游戏阶段：只能在 Play 阶段使用技能
        if (TurnManager.Instance != null)
        {
            TurnPhase currentPhase = TurnManager.Instance.currentPhase.Value;
            int currentActiveSeat = TurnManager.Instance.activePlayerSeatId.Value;

            bool isValidPlayPhase = currentPhase == TurnPhase.Play && currentActiveSeat == networkSeatId.Value;
            // 也允许在反制阶段内施放技能
            bool isValidCounterPhase = currentPhase == TurnPhase.OutOfTurnPlay && TurnManager.Instance.CurrentCounterSeatId == networkSeatId.Value;
            // The counter-phase exception allows any skill for the current counter seat, unlike
            // card plays, which allow only card 41.
            if (!isValidPlayPhase && !isValidCounterPhase)
            {
                Debug.LogWarning($"[NetworkPlayer] 非技能施放阶段: phase={currentPhase}");
                return;
            }
        }

        SkillData skill;
        switch (skillIndex)
        {
            case 0: skill = characterData.skill1; break;
            case 1: skill = characterData.skill2; break;
            case 2: skill = characterData.skill3; break;
            default: return;
        }

        // 检查冷却
        if (skillCooldowns[skillIndex] > 0)
        {
            Debug.LogWarning($"[NetworkPlayer] 技能 {skill.skillName} 冷却中: {skillCooldowns[skillIndex]}");
            ShowSkillTip("技能冷却中！");
            return;
        }

        // 检查 HP 是否足够（HP 耗尽会触发死亡）
        if (skill.hpCost > 0 && currentHealth.Value <= skill.hpCost)
        {
            // The check is strict: health must be above the HP cost, so 5 HP cannot pay a 5 HP
            // skill.
            ShowSkillTip("HP不足，无法使用该技能！");
            return;
        }

        // mana 检查（技能附带费用统一走 mana 体系）
        int totalAvailableSkill = currentMana.Value + temporaryMana.Value;
        // Silence is checked after mana, so a silenced player with too little mana sees the mana
        // tip.
        if (totalAvailableSkill < skill.ppCost)
        {
            Debug.LogWarning($"[NetworkPlayer] mana 不足: 需要 {skill.ppCost}, 拥有 {totalAvailableSkill}");
            ShowSkillTip("法力值不足！");
            return;
        }

        // 检查沉默
        if (BuffManager.Instance != null && BuffManager.Instance.HasBuff(networkSeatId.Value, BuffType.Silence))
        {
            Debug.LogWarning($"[NetworkPlayer] 被沉默，无法使用技能 {skill.skillName}");
            ShowSkillTip("被沉默，无法使用技能！");
            return;
        }

        // 统一扣总余额（先扣 currentMana，不足部分扣临时 mana）
        currentMana.Value -= skill.ppCost;
        // Same spending order as card plays: currentMana first, and any shortfall is taken from
        // temporaryMana.
        if (currentMana.Value < 0)
        {
            temporaryMana.Value += currentMana.Value;
            currentMana.Value = 0;
        }

        // 扣 HP
        if (skill.hpCost > 0)
        {
            // The HP cost is taken before the effect runs, so the effect sees the reduced health.
            currentHealth.Value -= skill.hpCost;
            // 死亡检测：血量为0时触发死亡
            if (currentHealth.Value <= 0)
            {
                currentHealth.Value = 0;
                GameEvents.TriggerDeath(this);
                EffectUtils.SyncToCombatUnit(this);
            }
            EffectUtils.SyncHPShare(this, -skill.hpCost);
        }

        NetworkPlayer target = null;
        // Seat 0 or the caster's own seat means self. An unregistered seat leaves the target null
        // for the effect.
        if (targetSeatId > 0 && targetSeatId != networkSeatId.Value)
        {
            target = GetBySeatId(targetSeatId);
        }
        else
        {
            target = this;
        }

        // Skill effects are looked up by skill name, so renaming a skill in data unlinks its
        // effect.
        var effect = SkillEffectRegistry.Get(skill.skillName);
        if (effect != null)
        {
            effect.Execute(this, target, skill);
        }
        else
        {
            Debug.LogWarning($"[NetworkPlayer] 技能 {skill.skillName} 没有注册效果");
        }

        // 播放技能音效（拆分为SFX和Voice两条路径）
        PlaySkillAudioOnClient(skillIndex);

        // 同步到 CombatUnit（持久化层）
        EffectUtils.SyncToCombatUnit(this);
        // Syncs the target only when it differs from the caster, to avoid syncing the same unit
        // twice.
        if (target != this)
        {
            EffectUtils.SyncToCombatUnit(target);
        }

        // 刷新操作面板按钮状态
        var selfCombatUnit = CombatUnit.GetBySeatId(networkSeatId.Value);
        if (selfCombatUnit != null && selfCombatUnit.myActionPanel != null)
        {
            selfCombatUnit.myActionPanel.RefreshDynamicState();
        }

        TurnManager.Instance?.OnCardPlayed(networkSeatId.Value);

        Debug.Log($"[NetworkPlayer] 技能 {skill.skillName} 施放成功, 目标 seat={target?.networkSeatId.Value}");
        GameEvents.TriggerSkillCast(this, skill, target);
        // This method never writes skillCooldowns. It only resends the current values, so any
        // cooldown comes from the effect, for example through SetSkillCooldownByName.
        SyncSkillCooldownsClientRpc(skillCooldowns[0], skillCooldowns[1], skillCooldowns[2]);
    }




    // ==================== ClientRpc 委托 ====================

    /// <summary>
    /// 通知所有客户端将卡牌加入弃牌堆（游戏物理弃牌/出牌）
    /// </summary>
    [ClientRpc]
    public void SyncDiscardPileClientRpc(int cardId)
    {
        // Each client resolves the id through its own DeckManager, and unknown ids are dropped.
        if (DiscardPileController.Instance != null && DeckManager.Instance != null)
        {
            var cardData = DeckManager.Instance.GetCardDataById(cardId);
            if (cardData != null)
            {
                DiscardPileController.Instance.AddToPile(cardData);
            }
        }
    }

    [ClientRpc]
    public void RemoveHandCardClientRpc(int count)
    {
        // Owner-only handler that trims the given number of cards from the end of the local hand
        // UI.
        if (NetworkManager.Singleton.LocalClientId != OwnerClientId) return;
        HandManager.Instance?.RemoveCardsFromEnd(count);
    }

    [ClientRpc]
    private void NotifyOpponentCardPlayedClientRpc(int cardId)
    {
        // The owner skips this, so only other players see the card fly toward this seat's hand
        // panel.
        if (NetworkManager.Singleton.LocalClientId == OwnerClientId)
            return;

        if (HandManager.Instance != null)
        {
            // Falls back to this object's position when no anchor with a hand panel matches the
            // seat.
            Vector3 cardFlyDestination = transform.position;

            foreach (var anchor in FindObjectsByType<PlayerUIAnchor>(FindObjectsSortMode.None))
            {
                if (anchor.seatId == networkSeatId.Value && anchor.handPanel != null)
                {
                    cardFlyDestination = anchor.handPanel.position;
                    break;
                }
            }

            HandManager.Instance.PlayDiscardAnimation(cardId, cardFlyDestination);
        }
    }

    // ==================== 技能弃牌 ClientRpc ====================
    [ClientRpc]
    public void EnterSkillDiscardModeClientRpc()
    {
        // Only the owner enters the mode, and each chosen card is sent back as a separate
        // SkillDiscardCardServerRpc.
        if (NetworkManager.Singleton.LocalClientId != OwnerClientId) return;
        HandManager.Instance?.EnterSkillDiscardMode(cardId =>
        {
            SkillDiscardCardServerRpc(cardId);
        });
    }

    [ClientRpc]
    public void EnterMultiSelectDiscardModeClientRpc()
    {
        if (NetworkManager.Singleton.LocalClientId != OwnerClientId) return;
        HandManager.Instance?.EnterMultiSelectDiscardMode((cardIds, targetSeatId) =>
        {
            // 客户端预校验 mana（与服务端逻辑保持一致）
            int cost = cardIds.Count;
            // One mana per selected card, the same rule TianGangDiscardServerRpc applies to the
            // cards actually held.
            int available = currentMana.Value + temporaryMana.Value;
            if (available < cost)
            {
                PlayerTurnPanelController.Instance?.ShowTip($"法力不足！需要{cost}，拥有{available}");
                return false;
            }
            // The target seat comes from the selection mode and goes to the server unchanged.
            TianGangDiscardServerRpc(cardIds.ToArray(), targetSeatId);
            return true;
        }, 0, true); // 0=全部手牌
    }

    [ClientRpc]
    public void EnterQQSpaceDiscardModeClientRpc()
    {
        if (NetworkManager.Singleton.LocalClientId != OwnerClientId) return;
        HandManager.Instance?.EnterMultiSelectDiscardMode((cardIds, targetSeatId) =>
        {
            // Fewer than two selected cards are refused locally, before any RPC is sent.
            if (cardIds.Count < 2)
            {
                PlayerTurnPanelController.Instance?.ShowTip("请选择2张手牌！");
                return false;
            }
            QQSpaceDiscardServerRpc(cardIds.ToArray());
            return true;
        }, 2, false); // QQ空间只需弃2张任意牌
    }

    [ServerRpc]
    public void QQSpaceDiscardServerRpc(int[] cardIds)
    {
        if (!IsServer) return;
        // The server checks again: at least two ids, the own play phase, and at least two of the
        // ids held. It then discards every listed id still in hand, so sending three ids can
        // discard three cards. Afterwards it adds 1 mana capped by manaCap and asks for one draw.
        if (cardIds.Length < 2) return;

        // 检查游戏阶段：只在自己的出牌阶段
        if (!IsInOwnPlayPhase()) return;

        // 手中须持有要弃的2张牌，否则不弃牌、不回费、不摸牌
        if (CountHeldCards(cardIds) < 2) return;

        for (int i = 0; i < cardIds.Length; i++)
        {
            int cardIndex = -1;
            // Each id removes the first matching copy, and ids no longer in hand are skipped.
            for (int j = 0; j < handCards.Count; j++)
            {
                if (handCards[j].cardId == cardIds[i])
                {
                    cardIndex = j;
                    break;
                }
            }
            if (cardIndex >= 0)
            {
                int discardedId = handCards[cardIndex].cardId;
                handCards.RemoveAt(cardIndex);
                SyncDiscardPileClientRpc(discardedId);
            }
        }
        SyncHandCountToCombatUnit();
        currentMana.Value = Mathf.Min(currentMana.Value + 1, manaCap.Value);
        EffectUtils.SyncToCombatUnit(this);
        SyncCombatStatsToAll();
        // +1 mana 后摸1张牌
        if (SharedDeckManager.Instance != null)
        {
            SharedDeckManager.Instance.RequestDrawCardForPlayer(OwnerClientId, 1);
        }
        ShowSkillTip("QQ空间！弃2张牌，+1能量，摸1张牌");
    }

    [ServerRpc]
    public void TianGangDiscardServerRpc(int[] cardIds, int targetSeatId)
    {
        if (!IsServer) return;
        // 检查游戏阶段：只在自己的出牌阶段
        if (!IsInOwnPlayPhase()) return;
        // The skill2 cooldown is the gate. Only held cards are counted, so n, the mana cost and
        // the damage all follow what is actually discarded.
        if (skillCooldowns[1] > 0) return; // 天罡（skill2）冷却中

        // 只计手中实际持有的牌
        int n = CountHeldCards(cardIds);
        if (n <= 0) return;

        // 法力检查（含临时 mana 支持）
        int available = currentMana.Value + temporaryMana.Value;
        if (available < n)
        {
            Debug.LogWarning($"[NetworkPlayer] 天罡：法力不足，需要{n}，拥有{available}");
            return;
        }

        // 扣除 mana（含临时 mana）
        currentMana.Value -= n;
        if (currentMana.Value < 0) // 临时 mana 抵充不足部分
        {
            temporaryMana.Value += currentMana.Value;
            currentMana.Value = 0;
        }

        // Removes one copy per listed id, searching from the end of the hand.
        foreach (int cardId in cardIds)
        {
            for (int i = handCards.Count - 1; i >= 0; i--)
            {
                if (handCards[i].cardId == cardId)
                {
                    handCards.RemoveAt(i);
                    SyncDiscardPileClientRpc(cardId);
                    break;
                }
            }
        }
        SyncHandCountToCombatUnit();
        NetworkPlayer target = GetBySeatId(targetSeatId);
        if (target != null && target.currentHealth.Value > 0)
        {
            // Example: n 3, AP 1 and target magic defence 2 deal max(0, 3 + 1 - 2) = 2. A missing
            // or dead target takes nothing, but the cards and mana are still spent.
            int magicDmg = Mathf.Max(0, n + this.currentAp - target.currentMDef);
            EffectUtils.ApplyMagicDamage(target, magicDmg, networkSeatId.Value);
            ShowSkillTip($"天罡！弃掉{n}张手牌，造成{magicDmg}点法术伤害");
        }

        // 设置冷却（skill2）
        int coolDown = characterData != null ? characterData.skill2.cooldown : 1;
        // With no character data the cooldown defaults to 1. If no skill carries this name,
        // SetSkillCooldownByName changes nothing.
        this.SetSkillCooldownByName("天罡", coolDown);

    }

    // =========== 贼双特效 ClientRpc ===========

    [ClientRpc]
    public void NotifyStealAnimClientRpc(int targetSeatId, int casterSeatId)
    {
        // Sent to every client with both seats, so each peer can animate the steal.
        if (HandManager.Instance != null)
        {
            HandManager.Instance.PlayStealAnim(targetSeatId, casterSeatId);
        }
    }

    [ClientRpc]
    public void NotifyCardStolenClientRpc(int cardId)
    {
        // Only the victim's owner removes the card from its hand UI.
        if (NetworkManager.Singleton.LocalClientId != OwnerClientId) return;
        HandManager.Instance?.RemoveCardById(cardId);
    }

    [ClientRpc]
    public void AddStolenCardUIClientRpc(int cardId)
    {
        // Only the receiving owner adds the stolen card to its hand UI.
        if (NetworkManager.Singleton.LocalClientId != OwnerClientId) return;
        HandManager.Instance?.AddStolenCardToHandUI(cardId);
    }

    // ==================== 技能冷却 ClientRpc ====================

    [ClientRpc]
    private void SyncSkillCooldownsClientRpc(int cd0, int cd1, int cd2)
    {
        // Runs on every client, including a host, so the server's mirror is written a second time
        // with the same values.
        var combatUnit = CombatUnit.GetBySeatId(networkSeatId.Value);
        if (combatUnit != null)
        {
            combatUnit.currentCooldowns[0] = cd0;
            combatUnit.currentCooldowns[1] = cd1;
            combatUnit.currentCooldowns[2] = cd2;
            if (combatUnit.myActionPanel != null) combatUnit.myActionPanel.RefreshDynamicState();
        }
    }

    [ClientRpc]
    public void SyncShadowShieldClientRpc(int seatId, int value)
    {
        // The seat argument chooses the CombatUnit, so any player object can send this update for
        // another seat.
        var combatUnit = CombatUnit.GetBySeatId(seatId);
        if (combatUnit != null)
        {
            combatUnit.currentShadowShield = value;
            combatUnit.UpdateAllUI();
        }
    }

    /// <summary>
    /// 同步护盾颜色到指定角色（ClientRpc）。
    /// </summary>
    [ClientRpc]
    public void SyncShieldColorClientRpc(int seatId, float r, float g, float b)
    {
        var combatUnit = CombatUnit.GetBySeatId(seatId);
        if (combatUnit != null)
        {
            // Each channel is sent as a separate float, and alpha takes the Color constructor's
            // default.
            combatUnit.shieldColor = new Color(r, g, b);
            combatUnit.UpdateAllUI();
        }
    }

    /// <summary>
    /// 按技能名设定冷却（TianGang 等特殊技能使用）
    /// </summary>
    public void SetSkillCooldownByName(string skillName, int cd)
    {
        if (characterData == null) return;
        int idx = -1;
        // Names are compared in slot order, so if two slots share a name, the lower slot is set.
        if (characterData.skill1.skillName == skillName) idx = 0;
        else if (characterData.skill2.skillName == skillName) idx = 1;
        else if (characterData.skill3.skillName == skillName) idx = 2;
        if (idx < 0) return;
        skillCooldowns[idx] = cd;
        // 发 ClientRpc 同步冷却到客户端
        SyncSkillCooldownsClientRpc(skillCooldowns[0], skillCooldowns[1], skillCooldowns[2]);
    }

    /// <summary>是否处于自己的出牌阶段（没有 TurnManager 时不限制）</summary>
    private bool IsInOwnPlayPhase()
    {
        // True when there is no TurnManager, so the discard RPCs that use it are not limited by
        // phase in that case.
        return TurnManager.Instance == null || (TurnManager.Instance.currentPhase.Value == TurnPhase.Play && TurnManager.Instance.activePlayerSeatId.Value == networkSeatId.Value);
    }

    /// <summary>cardIds 中手牌实际持有的张数（同 id 多张各计一次）</summary>
    private int CountHeldCards(int[] cardIds)
    {
        // Each held copy can match only once. A hand of [5, 5, 7] with ids [5, 5, 5] counts 2.
        var held = new System.Collections.Generic.List<int>();
        for (int i = 0; i < handCards.Count; i++) held.Add(handCards[i].cardId);
        int n = 0;
        foreach (int cardId in cardIds) if (held.Remove(cardId)) n++;
        return n;
    }

    public void SyncHandCountToCombatUnit()
    {
        // Writes only the mirror on the peer where it runs and sends nothing to the other peers.
        var combatUnit = CombatUnit.GetBySeatId(networkSeatId.Value);
        if (combatUnit != null)
        {
            combatUnit.currentHandCount = handCards.Count;
        }
    }

    private void Update()
    {
    }

    /// <summary>
    /// 服务端触发技能提示（统一走 ClientRpc，由提示条统一队列管理）
    /// </summary>
    public void ShowSkillTip(string message)
    {
        if (!IsServer) return;
        // Ignored on clients, and the tip goes to every client, not only the owner.
        ShowSkillTipClientRpc(message);
    }

    /// <summary>
    /// 在所有客户端显示技能提示
    /// </summary>
    [ClientRpc]
    private void ShowSkillTipClientRpc(string message)
    {
        // Shown on every client through the shared tip panel.
        PlayerTurnPanelController.Instance?.ShowTip(message);
    }

    /// <summary>
    /// 服务端触发技能 3D 视觉效果（统一走 ClientRpc BroadcastToAll 广播技能特效）
    /// </summary>
    public void ShowSkillVisual(string key)
    {
        if (!IsServer) return;
        // Like the tips, visual show and hide requests start on the server and play on every
        // client.
        ShowSkillVisualClientRpc(key);
    }

    public void HideSkillVisual(string key)
    {
        if (!IsServer) return;
        HideSkillVisualClientRpc(key);
    }

    [ClientRpc]
    private void ShowSkillVisualClientRpc(string key)
    {
        BattleVisualEffectManager.Instance?.Show(key);
    }

    [ClientRpc]
    private void HideSkillVisualClientRpc(string key)
    {
        BattleVisualEffectManager.Instance?.Hide(key);
    }

    // ==================== Voice / Audio 播放（动态查找 AudioSource） ====================

    /// <summary>
    /// 服务端：出牌时通知客户端播放卡牌语音（在出牌者身上的 AudioSource 播放）
    /// </summary>
    public void PlayCardVoiceOnClient(int cardId)
    {
        if (!IsServer) return;
        // The server sends only the card id, a gender flag and the character name, and each client
        // picks the clip itself. Without character data it falls back to male and an empty name.
        var cardData = DeckManager.Instance?.GetCardDataById(cardId);
        if (cardData == null) return;
        Gender gender = characterData != null ? characterData.gender : Gender.Male;
        string charName = characterData != null ? characterData.characterName : "";
        PlayCardVoiceClientRpc(cardId, gender == Gender.Male, charName);
    }

    /// <summary>
    /// 服务端：技能施放时通知客户端播放技能音效（在施放者身上的 AudioSource 播放）
    /// </summary>
    public void PlaySkillAudioOnClient(int skillIndex)
    {
        // Sends only the slot index. Each client reads the clip from its own copy of
        // characterData.
        if (!IsServer || characterData == null) return;
        PlaySkillAudioClientRpc(skillIndex);
    }

    /// <summary>
    /// 服务端：受击时通知客户端播放受击语音
    /// </summary>
    public void PlayHurtVoiceOnClient()
    {
        if (!IsServer || characterData == null) return;
        bool isMale = characterData.gender == Gender.Male;
        PlayHurtVoiceClientRpc(isMale);
    }

    /// <summary>
    /// 服务端：死亡时通知客户端播放死亡嘲讽
    /// </summary>
    public void PlayDeathVoiceOnClient()
    {
        if (!IsServer || characterData == null) return;
        bool isMale = characterData.gender == Gender.Male;
        PlayDeathVoiceClientRpc(isMale);
    }

    /// <summary>
    /// 根据技能索引获取 SkillData
    /// </summary>
    private SkillData GetSkillByIndex(int index)
    {
        switch (index)
        {
            case 0: return characterData.skill1;
            case 1: return characterData.skill2;
            case 2: return characterData.skill3;
            // Any index outside 0 to 2 returns default(SkillData).
            default: return default;
        }
    }

    // ==================== Voice / Audio ClientRpc ====================

    [ClientRpc]
    private void PlayCardVoiceClientRpc(int cardId, bool isMale, string characterName)
    {
        if (AudioManager.Instance == null) return;
        var cardData = DeckManager.Instance?.GetCardDataById(cardId);
        if (cardData == null) return;

        Gender gender = isMale ? Gender.Male : Gender.Female;
        AudioManager.Instance.PlayCardVoice(cardData, gender, characterName);
    }

    [ClientRpc]
    private void PlaySkillAudioClientRpc(int skillIndex)
    {
        // Clients whose characterData is still null skip the sound.
        if (AudioManager.Instance == null || characterData == null) return;
        SkillData skill = GetSkillByIndex(skillIndex);
        // AudioSource 是本地组件，不会跨网络同步，必须调用本地 AudioSource.PlayOneShot()
        AudioManager.Instance.PlaySFX(skill.sfxClip);
    }

    [ClientRpc]
    private void PlayHurtVoiceClientRpc(bool isMale)
    {
        AudioManager.Instance?.PlayHurtVoice(isMale ? Gender.Male : Gender.Female);
    }

    [ClientRpc]
    private void PlayDeathVoiceClientRpc(bool isMale)
    {
        AudioManager.Instance?.PlayDeathVoice(isMale ? Gender.Male : Gender.Female);
    }

    /// <summary>
    /// 同步所有角色的攻防属性到对应 CombatUnit（服务端调用）。
    /// 在每次属性变化后调用，将所有角色 current 属性写入持久化数据并广播到所有客户端。
    /// </summary>
    public void SyncCombatStatsToAll()
    {
        if (!IsServer) return;
        // Covers only players in this peer's seat map, so unseated players are skipped. It sends
        // one RPC per player, and baseAp goes out as ap, the same value as currentAp.
        foreach (var kv in playersBySeatId)
        {
            var p = kv.Value;
            SyncOnePlayerStatsClientRpc(p.seatId, p.currentAtk, p.baseAp, p.currentDef, p.currentMDef);
        }
    }

    [ClientRpc]
    private void SyncOnePlayerStatsClientRpc(int targetSeatId, int atk, int ap, int def, int mdef)
    {
        var cu = CombatUnit.GetBySeatId(targetSeatId);
        if (cu != null)
        {
            cu.currentAtk = atk;
            cu.currentAp = ap;
            cu.currentDef = def;
            cu.currentMDef = mdef;
        }
        // 更新本地 UI（本地玩家的面板）
        if (LocalInstance != null && LocalInstance.seatId == targetSeatId)
        {
            // The status panel is refreshed only on the client whose own player matches the
            // updated seat.
            StatusPanelController.Instance?.UpdateCombatStats(atk, ap, def, mdef);
        }
    }

}
