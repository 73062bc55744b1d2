/*
 * Holds one seat's combat state: HP, PP, shield, stats, skill cooldowns and buff icons, and pushes
 * it into whichever UI panels are bound to it. A static dictionary keyed by seat id is filled in
 * Start and cleared in OnDestroy; other code uses it to find a seat's unit and to swap seats, and
 * the local unit uses it to assign the other seats to the opponent panels. When a NetworkPlayer is
 * bound, its network variables supply HP, max HP, PP, max PP and shield, and each change is copied
 * into the fields and followed by UpdateAllUI. A skill click passes silence, discard-mode,
 * skill-mode and cooldown checks before SkillManager takes over, and OnServerCastSuccess later
 * deducts the costs and starts the cooldown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Unity.Netcode;

public class CombatUnit : MonoBehaviour
{
    // ====================================================
    // 静态管理系统 (单例基础设施)
    // ====================================================

    private static Dictionary<int, CombatUnit> unitsBySeatId = new Dictionary<int, CombatUnit>();

    // 数据库逻辑
    public static CombatUnit GetBySeatId(int seat)
    {
        // A seat with no entry gives null; seats of 0 or less are never registered by Start, so
        // they always give null unless added elsewhere.
        if (unitsBySeatId.TryGetValue(seat, out CombatUnit unit)) return unit;
        return null;
    }

    // 获取所有角色
    public static Dictionary<int, CombatUnit> GetAllUnits()
    {
        // Returns the registry itself, so entries added or removed through this reference change
        // what GetBySeatId finds for every caller.
        return unitsBySeatId;
    }

    // 交换两个座位的角色
    public static void SwapSeatIds(int seatA, int seatB)
    {
        // Both units are read before either key is removed. A missing seat yields null, so
        // swapping with an empty seat just moves the one unit: a unit at seat 2 swapped with an
        // empty seat 3 ends up at 3, and key 2 is gone.
        CombatUnit unitA = unitsBySeatId.ContainsKey(seatA) ? unitsBySeatId[seatA] : null;
        CombatUnit unitB = unitsBySeatId.ContainsKey(seatB) ? unitsBySeatId[seatB] : null;

        // 交换字典中的键
        unitsBySeatId.Remove(seatA);
        // Both keys are removed first so that when one side is empty its old key does not survive
        // alongside the moved unit.
        unitsBySeatId.Remove(seatB);

        if (unitB != null)
        {
            unitsBySeatId[seatA] = unitB;
            // The unit's own seatId is kept equal to its key so that the check in OnDestroy still
            // finds and removes it under its new seat.
            unitB.seatId = seatA;
        }
        if (unitA != null)
        {
            unitsBySeatId[seatB] = unitA;
            unitA.seatId = seatB;
        }
    }

    // 绑定其他玩家面板（只处理非本地玩家的座位）
    public void BindOtherPlayerPanels(Dictionary<int, CombatUnit> allUnits)
    {
        Debug.Log($"[CombatUnit] BindOtherPlayerPanels called: seatId={seatId}, allUnits.Count={allUnits.Count}");

        // A seat of 0 or less means this unit is not seated, so no other seat can be placed
        // relative to it.
        if (seatId <= 0)
        {
            Debug.LogWarning($"[CombatUnit] BindOtherPlayerPanels early return: seatId={seatId} <= 0");
            return;
        }

        // The layout depends only on the entry count: 2 and 4 are handled, and any other count
        // (for example 3) binds nothing and destroys no panel.
        int playerCount = allUnits.Count;
        Debug.Log($"[CombatUnit] Bind panels: playerCount={playerCount}, mySeat={seatId}");

        if (playerCount == 2)
        {
            // 2人模式：只绑定第一个非本地Seat到"对面"面板
            foreach (var kvp in allUnits)
            {
                // With two players, the first entry whose key differs from this seat goes to panel
                // position 0. The loop stops after it even when that panel is absent.
                if (kvp.Key != seatId)
                {
                    OtherPlayerPanelController oppPanel = OtherPlayerPanelController.GetByPosition(0);
                    if (oppPanel != null)
                    {
                        Debug.Log($"[CombatUnit] 2 players: Binding seat {kvp.Key} to Opposite");
                        oppPanel.BindCombatUnit(kvp.Value);
                        // This back-reference lets UpdateAllUI and AddBuff on the bound unit reach
                        // its panel.
                        kvp.Value.otherPlayerPanel = oppPanel; // 让 CombatUnit 知道自己的面板引用以便定向更新
                        OtherPlayerHandController hand = oppPanel.GetComponentInChildren<OtherPlayerHandController>();
                        if (hand != null)
                        {
                            // The hand view under the panel is given the bound seat's id.
                            hand.RebindSeatId(kvp.Key);
                        }
                    }
                    break;
                }
            }

            // 销毁未使用的面板
            OtherPlayerPanelController panel1 = OtherPlayerPanelController.GetByPosition(1);
            OtherPlayerPanelController panel2 = OtherPlayerPanelController.GetByPosition(2);

            // Positions 1 and 2 have no seat in a two-player game, so their panel objects are
            // destroyed.
            if (panel1 != null) Destroy(panel1.gameObject);
            if (panel2 != null) Destroy(panel2.gameObject);
        }
        else if (playerCount == 4)
        {
            // 4人模式：循环分配给其他3个面板
            int oppositeSeat = (seatId + 1) % 4 + 1;
            // Seats run 1 to 4 in a ring. Right, opposite and left are the first, second and third
            // seats after this one, wrapping from 4 to 1. For seat 1 that is right 2, opposite 3,
            // left 4; for seat 4 it is right 1, opposite 2, left 3.
            int rightSeat = (seatId + 0) % 4 + 1;
            int leftSeat = (seatId + 2) % 4 + 1;

            // A target seat with no unit causes BindPanelToSeat to destroy that panel instead of
            // binding it.
            BindPanelToSeat(0, oppositeSeat, allUnits);
            BindPanelToSeat(1, rightSeat, allUnits);
            BindPanelToSeat(2, leftSeat, allUnits);
        }
    }

    // 绑定指定座位到指定面板
    private void BindPanelToSeat(int panelPosition, int targetSeat, Dictionary<int, CombatUnit> allUnits)
    {
        OtherPlayerPanelController panel = OtherPlayerPanelController.GetByPosition(panelPosition);

        // Binding needs both a panel at the position and a unit for the seat. Otherwise an
        // existing panel is destroyed, so an empty seat in a four-player game removes its panel.
        if (panel != null && allUnits.TryGetValue(targetSeat, out CombatUnit unit))
        {
            Debug.Log($"[CombatUnit] Binding seat {targetSeat} to panel {panelPosition}");
            panel.BindCombatUnit(unit);
            unit.otherPlayerPanel = panel; // 让 CombatUnit 知道自己的面板引用以便定向更新
            OtherPlayerHandController hand = panel.GetComponentInChildren<OtherPlayerHandController>();
            if (hand != null)
            {
                hand.RebindSeatId(targetSeat);
            }
        }
        else
        {
            Debug.Log($"[CombatUnit] Seat {targetSeat} invalid, destroying panel {panelPosition}");
            if (panel != null)
            {
                Destroy(panel.gameObject);
            }
        }
    }

    /// <summary>
    /// data supplies the base stats, icon and the three skills read by InitializeFullStatus and the
    /// skill methods. isPlayer gates the test keys and the UI refresh in TakeDamage, UseSkillCost
    /// and AddShield. seatId is this unit's registry key.
    /// </summary>
    [Header("💾 核心数据")]
    public CharacterData data;
    public bool isPlayer;
    public Image myImage;
    public int seatId;

    /// <summary>
    /// otherPlayerPanel is set by the panel binding above for non-local seats. When both a status
    /// panel and an other-player panel are set, AddBuff uses the status panel.
    /// </summary>
    [Header("面板绑定")]
    public StatusPanelController myStatusPanel;
    public ActionPanelController myActionPanel;
    public OtherPlayerPanelController otherPlayerPanel;

    // ===== Runtime Variables =====
    [Header("📊 运行时状态")]
    public int maxHP;
    public int maxPP;

    [Header("运行时 CD (回合数)")]
    public int[] currentCooldowns = new int[3];

    /// <summary>
    /// TakeDamage and OnServerCastSuccess floor HP and PP at 0, and CheckStatsChanges lowers them
    /// to the maxima when a maximum shrinks. currentShadowShield is displayed here but never
    /// changed by this class.
    /// </summary>
    public int currentHP;
    public int currentPP;
    public int currentDP;
    public int currentShadowShield;
    public int currentAtk;
    public int currentDef;
    public int currentAp;
    public int currentMDef;

    // 手牌数量 (由 HandManager 维护)
    public int currentHandCount { get; set; }

    // 蓄力系统：检测玩家是否已经完成任意一次 Chanting → Chanted 转换
    public bool hasChanted { get; private set; }

    /// <summary>
    /// BindNetworkPlayer sets this to red for two specific character names; nothing in this class
    /// reads it.
    /// </summary>
    public Color shieldColor = Color.white;

    private Dictionary<BuffType, GameObject> activeBuffs = new Dictionary<BuffType, GameObject>();

    // 检测用的暂存变量
    private int lastMaxHP;
    /// <summary>
    /// Snapshot of the maxima at the last check. Start seeds it so the first Update does not report
    /// a change.
    /// </summary>
    private int lastMaxPP;

    // 网络状态绑定
    private NetworkPlayer boundNetworkPlayer;

    /// <summary>
    /// A unit is registered only when its seatId is already positive at Start and the seat is still
    /// free. A unit seated later, or a second unit for a taken seat, stays out of the registry.
    /// </summary>
    void Start()
    {
        Debug.Log($"[CombatUnit] Start: name={gameObject.name}, myStatusPanel={myStatusPanel != null}, seatId={seatId}");

        // 如果已有 seatId，立即注册
        if (seatId > 0 && !unitsBySeatId.ContainsKey(seatId))
        {
            unitsBySeatId.Add(seatId, this);
        }

        lastMaxHP = maxHP;
        lastMaxPP = maxPP;
    }

    /// <summary>
    /// Runs every frame: first detects changes to the maxima, then handles the debug keys.
    /// </summary>
    void Update()
    {
        CheckStatsChanges();
        HandleTestInput();
    }

    /// <summary>
    /// 绑定 NetworkPlayer，用于同步血量和魔力
    /// </summary>
    public void BindNetworkPlayer(NetworkPlayer np)
    {
        // The handlers are removed from any previously bound player first, so one unit never
        // listens to two players.
        if (boundNetworkPlayer != null)
        {
            UnbindNetworkPlayer();
        }

        boundNetworkPlayer = np;

        // 订阅网络变量变化
        np.currentHealth.OnValueChanged += OnHealthChanged;
        // Each of the five subscriptions has a matching removal in UnbindNetworkPlayer and must be
        // kept in step with it.
        np.currentMana.OnValueChanged += OnManaChanged;
        np.maxMana.OnValueChanged += OnMaxManaChanged;
        np.maxHealth.OnValueChanged += OnMaxHealthChanged;
        np.currentShield.OnValueChanged += OnShieldChanged;

        // 初始化当前值
        currentHP = np.currentHealth.Value;
        // The values are copied once here because the change callbacks fire only on later changes.
        maxHP = np.maxHealth.Value;
        currentPP = np.currentMana.Value;
        maxPP = np.maxMana.Value;
        currentDP = np.currentShield.Value;

        // 检测是否是 NPC（根据角色名）
        if (data != null)
        {
            // The shield colour turns red when the character name equals either of two fixed
            // names.
            if (data.characterName == "葬天帝" || data.characterName == "桃花")
            {
                shieldColor = Color.red;
            }
        }

        UpdateAllUI();
    }

    /// <summary>
    /// 解绑 NetworkPlayer
    /// </summary>
    void UnbindNetworkPlayer()
    {
        if (boundNetworkPlayer != null)
        {
            // Unsubscribing keeps the network variables from calling back into this unit after it
            // is unbound or destroyed.
            boundNetworkPlayer.currentHealth.OnValueChanged -= OnHealthChanged;
            boundNetworkPlayer.currentMana.OnValueChanged -= OnManaChanged;
            boundNetworkPlayer.maxMana.OnValueChanged -= OnMaxManaChanged;
            boundNetworkPlayer.maxHealth.OnValueChanged -= OnMaxHealthChanged;
            boundNetworkPlayer.currentShield.OnValueChanged -= OnShieldChanged;
            boundNetworkPlayer = null;
        }
    }

    // 网络变量变化回调
    void OnHealthChanged(int oldVal, int newVal)
    {
        currentHP = newVal;
        UpdateAllUI();
    }

    void OnManaChanged(int oldVal, int newVal)
    {
        if (boundNetworkPlayer != null)
        {
            currentPP = boundNetworkPlayer.currentMana.Value;
        }
        UpdateAllUI();
    }

    void OnMaxManaChanged(int oldVal, int newVal)
    {
        maxPP = newVal;
        UpdateAllUI();
    }

    void OnMaxHealthChanged(int oldVal, int newVal)
    {
        maxHP = newVal;
        UpdateAllUI();
    }

    void OnShieldChanged(int oldVal, int newVal)
    {
        currentDP = newVal;
        UpdateAllUI();
    }

    void OnDestroy()
    {
        // Destroy 时自动清理静态引用，防止 GameView 持有死链
        if (seatId > 0 && unitsBySeatId.TryGetValue(seatId, out CombatUnit unit))
        {
            // The entry is removed only if it still points at this instance, so a unit that lost
            // its seat, or never won a duplicate seat, leaves the other unit's entry alone.
            if (unit == this) unitsBySeatId.Remove(seatId);
        }

        // 解绑网络玩家
        UnbindNetworkPlayer();
    }

    /// <summary>
    /// Polls the maxima because they can change from several paths: public fields, network
    /// callbacks and InitializeFullStatus. On a change the current values are clamped; for example,
    /// max HP going from 10 to 6 with HP at 8 leaves HP at 6. The layout is rebuilt before the
    /// values are pushed.
    /// </summary>
    void CheckStatsChanges()
    {
        if (maxHP != lastMaxHP || maxPP != lastMaxPP)
        {
            Debug.Log($"检测到上限变化！HP: {lastMaxHP}->{maxHP}, PP: {lastMaxPP}->{maxPP}");
            lastMaxHP = maxHP;
            lastMaxPP = maxPP;
            if (currentHP > maxHP) currentHP = maxHP;
            if (currentPP > maxPP) currentPP = maxPP;

            // 只在玩家角色时更新 StatusPanel
            if (myStatusPanel != null)
            {
                myStatusPanel.UpdateLayout(maxHP, maxPP);
            }
            UpdateAllUI();
        }
    }

    /// <summary>
    /// Debug keys on player units only. K deals 1 damage through shield and defense, L spends 1 PP
    /// if available, and J adds 5 shield.
    /// </summary>
    void HandleTestInput()
    {
        if (!isPlayer) return;
        if (Input.GetKeyDown(KeyCode.K)) TakeDamage(1);
        if (Input.GetKeyDown(KeyCode.L)) UseSkillCost(1);
        if (Input.GetKeyDown(KeyCode.J)) AddShield(5);
    }

    public void InitializeFullStatus()
    {
        // Without data, nothing is reset and the UI is not refreshed.
        if (data == null) return;

        maxHP = data.maxHP;
        maxPP = data.maxPP;

        // HP and PP start full and the shield empty. Because the maxima change here,
        // CheckStatsChanges also logs and re-lays out the status panel on the next Update.
        currentHP = maxHP;
        currentPP = maxPP;
        currentDP = 0;

        currentAtk = data.baseAtk;
        currentDef = data.baseDef;
        currentAp = data.baseAp;
        currentMDef = data.baseMDef;

        // Falls back to an Image on the same object when none was assigned.
        if (myImage == null) myImage = GetComponent<Image>();
        if (myImage != null) myImage.sprite = data.characterIcon;

        // 初始化每一个技能的冷却计数器
        currentCooldowns = new int[3];

        // 如果绑定了其他玩家面板，执行绑定
        if (otherPlayerPanel != null)
        {
            otherPlayerPanel.BindCombatUnit(this);
        }

        UpdateAllUI();
    }

    public void OnSkillButtonClicked(int index)
    {
        // The checks run in order: silence blocks every skill; discard multi-select mode lets only
        // index 1 act, and only to leave that mode; clicking the skill that is already armed
        // cancels it; then the index is validated and the cooldown checked before arming.
        Debug.Log($"[CombatUnit] OnSkillButtonClicked: index={index}, data={data != null}");

        // 【沉默期检查】被沉默无法使用技能
        if (BuffManager.Instance != null && BuffManager.Instance.HasBuff(seatId, BuffType.Silence))
        {
            PlayerTurnPanelController.Instance?.ShowTip("被沉默，无法使用技能！");
            return;
        }

        // 【弃牌模式时一三技能防止进入，但二技能允许进行多选弃牌】
        if (HandManager.Instance != null && HandManager.Instance.multiSelectDiscardMode)
        {
            if (index == 1) // Skill2 (Index 1)
            {
                HandManager.Instance.ExitMultiSelectDiscardMode();
                return;
            }
            Debug.Log("多选弃牌模式下，一三技能不可用");
            return;
        }

        // Ensures the singleton exists before its Instance fields are read below.
        SkillManager.EnsureInstance();
        if (SkillManager.Instance.isSkillMode && SkillManager.Instance.currentSkillIndex == index)
        {
            SkillManager.Instance.ExitSkillMode();
            return;
        }

        SkillData skill = default;
        switch (index)
        {
            case 0: skill = data.skill1; break;
            case 1: skill = data.skill2; break;
            case 2: skill = data.skill3; break;
            // An index outside 0 to 2 returns here, before currentCooldowns is indexed.
            default: return;
        }

        // A positive count blocks the skill. Only TestNewTurn in this class counts it down.
        if (currentCooldowns[index] > 0)
        {
            Debug.Log($"技能冷却中，无法释放");
            return;
        }

        // 使用 SkillManager 处理技能释放
        SkillManager.Instance.EnterSkillMode(index);
    }

    /// <summary>
    /// Applies a confirmed cast locally. Costs are subtracted and floored at 0, so HP 3 with an
    /// hpCost of 5 becomes 0. The skill's cooldown is then written into its slot, which blocks that
    /// index in OnSkillButtonClicked until the slot reaches 0.
    /// </summary>
    public void OnServerCastSuccess(int skillIndex)
    {
        SkillData skill = default;
        switch (skillIndex)
        {
            case 0: skill = data.skill1; break;
            case 1: skill = data.skill2; break;
            case 2: skill = data.skill3; break;
            default: return;
        }

        Debug.Log($"<color=green>[客户端] 收到服务器确认：技能 {skill.skillName} 释放成功！</color>");

        // 客户端状态同步 - 立即扣减资源
        if (skill.hpCost > 0)
        {
            currentHP -= skill.hpCost;
            if (currentHP < 0) currentHP = 0;
            Debug.Log($"[状态同步] 扣除 HP: {skill.hpCost}, 剩余: {currentHP}");
        }
        if (skill.ppCost > 0)
        {
            currentPP -= skill.ppCost;
            if (currentPP < 0) currentPP = 0;
            Debug.Log($"[状态同步] 扣除 PP: {skill.ppCost}, 剩余: {currentPP}");
        }

        // 设置冷却
        currentCooldowns[skillIndex] = skill.cooldown;

        // 由 Button.interactable 驱动门控：
        // 施法成功后重新评估按钮状态（分页变灰、PP 不足变灰等）
        if (myActionPanel != null)
        {
            // Button states are re-evaluated here because PP and the cooldown have just changed.
            myActionPanel.RefreshDynamicState();
        }

        UpdateAllUI();
    }

    public void TakeDamage(int damage)
    {
        // The shield absorbs first, and defense reduces only what remains. With damage 10, shield
        // 4 and defense 3, the shield drops to 0, 6 remains and HP falls by 3. Damage the shield
        // fully absorbs, or a remainder at or below defense, leaves HP untouched.
        int d = damage;
        if (currentDP > 0)
        {
            if (currentDP >= d) { currentDP -= d; d = 0; }
            else { d -= currentDP; currentDP = 0; }
        }

        int actualDamageToHP = Mathf.Max(0, d - currentDef);
        currentHP -= actualDamageToHP;
        if (currentHP < 0) currentHP = 0;

        // Only player units refresh the UI here; other units show the change at their next
        // UpdateAllUI.
        if (isPlayer) UpdateAllUI();
    }

    public bool UseSkillCost(int ppCost)
    {
        // Spending exactly all PP is allowed: PP 3 with cost 3 leaves 0 and returns true. On
        // failure nothing changes and false is returned.
        if (currentPP >= ppCost)
        {
            currentPP -= ppCost;
            if (isPlayer) UpdateAllUI();
            return true;
        }
        return false;
    }

    public void AddShield(int amount)
    {
        // 暗影护盾(DOT)不叠加到HP护盾
        currentDP += amount;
        // The shield has no upper bound here; each call adds to it.
        Debug.Log($"护盾增加，当前护盾: {currentDP}");
        if (isPlayer) UpdateAllUI();
    }

    // ===============================================
    // Buff 系统
    // ===============================================

    public bool HasBuff(BuffType type)
    {
        // A buff counts only once its icon was created. AddBuff returns without recording it when
        // the database, prefab or panel is missing.
        return activeBuffs.ContainsKey(type);
    }

    /// <summary>从 activeBuffs 重新计算 hasChanted</summary>
    private void UpdateHasChanted()
    {
        // True while any of the five Chanted buffs is present. It is recomputed on every add and
        // remove, so it also returns to false.
        hasChanted = activeBuffs.ContainsKey(BuffType.WuDingChanted)
            || activeBuffs.ContainsKey(BuffType.YingHuangChanted)
            || activeBuffs.ContainsKey(BuffType.RequiemChanted)
            || activeBuffs.ContainsKey(BuffType.YanLv2Chanted)
            || activeBuffs.ContainsKey(BuffType.YanLv3Chanted);
    }

    public void AddBuff(BuffType type, int value = 0)
    {
        // 如果已存在，则更新数值
        if (activeBuffs.ContainsKey(type))
        {
            // 目前Buff不可堆叠，直接更新数值或忽略
            GameObject obj = activeBuffs[type];
            // A repeat add creates no second icon and only overwrites the hover value. Adding
            // Poison with 2 and then with 5 leaves one icon whose hover value is 5.
            if (obj != null)
            {
                BuffHover hoverScript = obj.GetComponent<BuffHover>();
                if (hoverScript != null)
                {
                    hoverScript.buffValue = value;
                }
            }
            return;
        }

        if (BuffDataBase.Instance == null) return;

        // 1. 获取预制体
        GameObject prefab = BuffDataBase.Instance.GetBuffPrefab();
        if (prefab == null) return;

        // 2. 生成在对应的状态面板内
        GameObject buffObj = null;
        // The status panel is preferred. With neither panel there is no icon, and the buff is not
        // recorded.
        if (myStatusPanel != null)
        {
            buffObj = myStatusPanel.AddBuffToPanel(prefab);
        }
        else if (otherPlayerPanel != null)
        {
            // 如果是对手面板，也尝试添加
            buffObj = otherPlayerPanel.AddBuffToPanel(prefab);
        }

        if (buffObj != null)
        {
            // 3. 获取数据并刷新图标
            BuffData buffData = BuffDataBase.Instance.GetBuffData(type);
            Image img = buffObj.GetComponent<Image>();

            // The sprite is replaced only when the data has an icon; otherwise the prefab's sprite
            // stays. Raycast target is forced on so the hover component receives pointer events.
            if (img != null)
            {
                // 设置图片
                if (buffData.icon != null) img.sprite = buffData.icon;

                // 强制开启射线检测 (Raycast Target)，否则无法悬停
                img.raycastTarget = true;

                // 设置颜色分类
                img.color = GetBuffColor(type);
            }

            // 4. 查找名字组件 (如果预制体里有 Text)
            Text nameText = buffObj.GetComponentInChildren<Text>();
            if (nameText != null)
            {
                nameText.text = buffData.buffName;
            }

            // 5. 初始化 Hover 组件
            BuffHover hoverScript = buffObj.GetComponent<BuffHover>();
            // The hover component gets the type, seat and value, so it can identify which buff of
            // which unit it shows.
            if (hoverScript != null)
            {
                hoverScript.myType = type;
                hoverScript.seatId = seatId;
                hoverScript.buffValue = value;
            }

            // The entry is added only after the icon exists, which keeps activeBuffs and the
            // spawned icons in step.
            activeBuffs.Add(type, buffObj);
            UpdateHasChanted();
        }
    }

    public void UpdateAllUI()
    {
        // 如果有绑定当前角色的 StatusPanel，更新其数值
        if (myStatusPanel != null)
        {
            // Each panel is refreshed only if bound; any of the three may be null, and a unit with
            // none bound does nothing here.
            myStatusPanel.UpdateValues(currentHP, maxHP, currentPP, maxPP, currentDP, currentShadowShield);
            myStatusPanel.UpdateCombatStats(currentAtk, currentAp, currentDef, currentMDef);
        }

        // 刷新行动面板
        if (myActionPanel != null)
        {
            // The action panel is re-initialised from this unit on every refresh.
            myActionPanel.InitStaticInfo(this);
        }

        // 同步刷新对手面板的手牌数
        if (otherPlayerPanel != null)
        {
            otherPlayerPanel.UpdateHandCount();
            otherPlayerPanel.UpdateTrapCount();
        }
    }

    public void UpdateBuffColor(BuffType type, Color color)
    {
        // Missing buffs and destroyed icons are ignored without error. This colour overrides the
        // one GetBuffColor set when the icon was created.
        if (!activeBuffs.ContainsKey(type)) return;
        GameObject obj = activeBuffs[type];
        if (obj == null) return;
        Image img = obj.GetComponent<Image>();
        if (img != null) img.color = color;
    }

    public void UpdateBuffText(BuffType type, string text)
    {
        // The same guards apply as for the colour; the first Text under the icon is replaced.
        if (!activeBuffs.ContainsKey(type)) return;
        GameObject obj = activeBuffs[type];
        if (obj == null) return;
        Text txt = obj.GetComponentInChildren<Text>();
        if (txt != null) txt.text = text;
    }

    public void RemoveBuff(BuffType type)
    {
        if (activeBuffs.ContainsKey(type))
        {
            // The icon is destroyed, then the key is dropped and hasChanted is recomputed, so
            // removing the last Chanted buff clears it.
            if (activeBuffs[type] != null) Destroy(activeBuffs[type]);
            activeBuffs.Remove(type);
            UpdateHasChanted();
            Debug.Log($"{data.characterName} 移除了状态: {type}");
        }
    }

    /// <summary>
    /// 根据Buff类型返回对应的颜色
    /// </summary>
    private Color GetBuffColor(BuffType type)
    {
        // Chanting and Chanted of each skill share one colour. Lasting effects use green, the
        // control group uses gray, and any type not listed gets white.
        switch (type)
        {
            // 蓝色 - 吟唱中
            case BuffType.RequiemChanting:
            case BuffType.RequiemChanted:
                return new Color(0.3f, 0.5f, 1f); // 蓝色

            case BuffType.YanLv2Chanting:
            case BuffType.YanLv2Chanted:
            case BuffType.YanLv3Chanting:
            case BuffType.YanLv3Chanted:
                return new Color(1f, 0.4f, 0.7f); // 粉色

            // 无定论 - 棕色
            case BuffType.WuDingChanting:
            case BuffType.WuDingChanted:
                return new Color(0.6f, 0.4f, 0.2f); // 棕色

            case BuffType.YingHuangChanting:
            case BuffType.YingHuangChanted:
                return new Color(1f, 0.9f, 0.3f); // 黄色

            // 绿色 - 持续类BUFF
            case BuffType.Unstoppable:
            case BuffType.Immunity:
            case BuffType.Afterimage:
            case BuffType.Block:
            case BuffType.Sharp:
            case BuffType.Splash:
            case BuffType.Bloodthirsty:
            case BuffType.Top:
            case BuffType.Thorn:
            case BuffType.Origami:
            case BuffType.CostHalf:
            case BuffType.Elixir:
            case BuffType.Veda:
                return new Color(0.3f, 1f, 0.3f); // 绿色

            // 灰色 - 控制类DEBUFF
            case BuffType.Burn:
            case BuffType.Burning:
            case BuffType.Poison:
            case BuffType.Stun:
            case BuffType.Weak:
            case BuffType.Confusion:
            case BuffType.HPShare:
            case BuffType.Bottom:
            case BuffType.Silence:
                return new Color(0.6f, 0.6f, 0.6f); // 灰色

            default:
                return Color.white;
        }
    }

    // ===============================================
    // 完整的测试逻辑：自动化双向通信
    // ===============================================

    [ContextMenu("🧪 测试：模拟服务器批准技能 1")]
    public void TestServerApproveSkill1()
    {
        // 索引 0 代表第一个技能
        OnServerCastSuccess(0);
    }

    /// <summary>
    /// These menu entries call OnServerCastSuccess directly, with no network involved.
    /// </summary>
    [ContextMenu("🧪 测试：模拟服务器批准技能 2")]
    public void TestServerApproveSkill2()
    {
        // 索引 1 代表第二个技能
        OnServerCastSuccess(1);
    }

    [ContextMenu("🧪 测试：重置所有 CD (新回合)")]
    public void TestNewTurn()
    {
        // 1. 所有冷却减一
        for (int i = 0; i < currentCooldowns.Length; i++)
        {
            // Each positive cooldown drops by one, so a cooldown of 2 frees its skill after two
            // calls.
            if (currentCooldowns[i] > 0) currentCooldowns[i]--;
        }

        // 只刷新动态状态，不重建按鈕
        if (isPlayer && ActionPanelController.Instance != null)
        {
            // Refreshes through the global ActionPanelController.Instance rather than
            // myActionPanel, and only for player units.
            ActionPanelController.Instance.RefreshDynamicState();
        }
        Debug.Log("新回合开始，CD 已更新");
    }
}
