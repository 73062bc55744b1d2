/*
 * Drives the local side of casting one of the player's own unit's three skills. EnterSkillMode
 * picks the skill and refuses it with a tip when it is on cooldown or mana is short. Otherwise it
 * records the skill, and then it either pre-selects the caster's seat or turns off the confirm
 * button and highlights legal targets. SelectTarget checks a clicked seat through IsValidTarget.
 * OnClickConfirm sends the skill index and target seat to the server and then resets the state
 * through ExitSkillMode.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 技能管理器：纯本地状态管理
/// EnterSkillMode 进入技能模式 → SelectTarget 选目标 → OnClickConfirm 发 RPC
/// 技能按钮和角色目标框的高亮均在本地立即响应玩家操作
/// </summary>
public class SkillManager : MonoBehaviour
{
    public static SkillManager Instance;

    [Header("状态")]
    public bool isSkillMode = false;
    public int currentSkillIndex = -1;          // 当前技能索引：0=一技能, 1=二技能, 2=三技能
    public int selectedTargetSeatId = 0;        // 0 表示未指定

    private SkillData currentSkillData;         // 当前选中技能的快照（进入技能模式时缓存）

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 按需创建全局实例：场景中不存在时自动创建。
    /// </summary>
    public static SkillManager EnsureInstance()
    {
        if (Instance == null)
        {
            var go = new GameObject("[SkillManager]");
            go.AddComponent<SkillManager>();
        }
        return Instance;
    }

    /// <summary>
    /// 进入技能模式（由技能按钮点击触发）
    /// 技能可用性校验（CD / 法力）在此本地完成
    /// </summary>
    public void EnterSkillMode(int skillIndex)
    {
        Debug.Log($"[SkillManager] EnterSkillMode: index={skillIndex}");

        // 多选弃牌模式下点击二技能：退出多选弃牌模式
        if (skillIndex == 1 && HandManager.Instance != null && HandManager.Instance.multiSelectDiscardMode)
        {
            // Clicking skill 2 while multi-select discard is on only leaves that mode and enters
            // no skill, even before the local player is checked.
            HandManager.Instance.ExitMultiSelectDiscardMode();
            Debug.Log("[SkillManager] 多选弃牌模式下点击二技能，退出多选模式");
            return;
        }

        NetworkPlayer local = NetworkPlayer.LocalInstance;
        if (local == null) 
        { 
            Debug.LogWarning("[SkillManager] LocalInstance is null"); 
            return; 
        }

        CombatUnit unit = CombatUnit.GetBySeatId(local.networkSeatId.Value);
        if (unit == null || unit.data == null)
        {
            Debug.LogWarning($"[SkillManager] unit null or data null: unit={unit != null}");
            return;
        }

        SkillData skill;
        switch (skillIndex)
        {
            case 0: skill = unit.data.skill1; break;
            case 1: skill = unit.data.skill2; break;
            case 2: skill = unit.data.skill3; break;
            // Any index other than 0, 1 or 2 returns here, before the hand selection is cleared or
            // any state changes.
            default: return;
        }

        // 进入技能模式前先清理手牌选中状态
        if (HandManager.Instance != null)
        {
            // The hand selection is cleared before the cooldown and mana checks, so a refused
            // skill still deselects cards.
            HandManager.Instance.DeselectAll();
        }

        // 本地校验冷却和法力
        if (unit.currentCooldowns[skillIndex] > 0)
        {
            // currentCooldowns is indexed by skill index, so index 1 reads the second skill's
            // remaining cooldown.
            PlayerTurnPanelController.Instance?.ShowTip("技能冷却中！");
            return;
        }
        // Temporary mana counts toward the cost. With 2 current and 1 temporary mana, a cost of 4
        // is refused and a cost of 3 passes.
        if (local.currentMana.Value + local.temporaryMana.Value < skill.ppCost)
        {
            PlayerTurnPanelController.Instance?.ShowTip("法力值不足！");
            return;
        }

        isSkillMode = true;
        currentSkillIndex = skillIndex;
        currentSkillData = skill;
        selectedTargetSeatId = 0;

        // 纯本地高亮
        switch (skill.targetType)
        {
            case TargetType.Self:
            case TargetType.AllAllies:
            case TargetType.None:
                // 无需选目标（或目标就是自己）：直接启用确认按钮，不高亮任何目标
                selectedTargetSeatId = local.networkSeatId.Value;
                SetConfirmButton(true);
                ClearAllHighlights();
                break;
            case TargetType.Enemy:
            case TargetType.Ally:
            case TargetType.AllEnemies:
            case TargetType.All:
                // 需要选目标：禁用确认按钮，高亮所有符合条件的目标
                SetConfirmButton(false);
                // Even the area types wait for one clicked target, and the confirm button stays
                // off until SelectTarget accepts one.
                UpdateTargetHighlights();
                break;
        }

        Debug.Log($"[SkillManager] 进入技能模式: {skill.skillName}, targetType={skill.targetType}, index={skillIndex}");
    }

    /// <summary>
    /// 选择目标：先校验选择合法与否，不合法立即提示，合法才高亮并启用确认按钮
    /// </summary>
    public void SelectTarget(int targetSeatId)
    {
        if (!isSkillMode) return;

        // An invalid click keeps the previous selection and button state and only shows the tip.
        if (!IsValidTarget(targetSeatId))
        {
            PlayerTurnPanelController.Instance?.ShowTip("无效目标！");
            return;
        }

        selectedTargetSeatId = targetSeatId;
        SetConfirmButton(true);
        UpdateTargetHighlights();
    }

    /// <summary>
    /// 确认释放技能（发 RPC 给服务端）
    /// </summary>
    public void OnClickConfirm()
    {
        if (!isSkillMode) return;
        // Zero is the no-target value set on entry and on exit, so confirm does nothing until a
        // target is set.
        if (selectedTargetSeatId <= 0) return;

        NetworkPlayer local = NetworkPlayer.LocalInstance;
        if (local == null) return;

        local.CastSkillServerRpc(currentSkillIndex, selectedTargetSeatId);

        // Local state is reset right after sending, without waiting for the server's result.
        ExitSkillMode();
    }

    /// <summary>
    /// 退出技能模式：清高亮、禁用确认按钮
    /// </summary>
    public void ExitSkillMode()
    {
        isSkillMode = false;
        currentSkillIndex = -1;
        selectedTargetSeatId = 0;
        currentSkillData = default;
        ClearAllHighlights();
        SetConfirmButton(false);
    }

    /// <summary>
    /// 检查目标座位号是否为合法目标：根据技能的 targetType 判断
    /// </summary>
    private bool IsValidTarget(int targetSeatId)
    {
        // Self and None skills never take a clicked target, so clicking any seat shows the
        // invalid-target tip.
        if (currentSkillData.targetType == TargetType.None || currentSkillData.targetType == TargetType.Self) return false;

        NetworkPlayer local = NetworkPlayer.LocalInstance;
        if (local == null) return false;

        int localSeatId = local.networkSeatId.Value;
        NetworkPlayer target = NetworkPlayer.GetBySeatId(targetSeatId);
        // sameTeam is false when no player sits at that seat.
        bool sameTeam = target != null && local.teamId.Value == target.teamId.Value;

        switch (currentSkillData.targetType)
        {
            case TargetType.Enemy:
            case TargetType.AllEnemies:
                return !sameTeam && targetSeatId != localSeatId;

            case TargetType.Ally:
            case TargetType.AllAllies:
                return sameTeam && targetSeatId != localSeatId;

            case TargetType.DeadAlly:
                // A dead ally may include the caster, because only team and health at or below
                // zero are checked.
                return sameTeam && target != null && target.currentHealth.Value <= 0;

            case TargetType.All:
                return targetSeatId != localSeatId;

            default:
                return false;
        }
    }

    /// <summary>
    /// 高亮可选目标：遍历 CombatUnit 注册表，对符合条件的目标调用 SetTargetHighlight
    /// </summary>
    private void UpdateTargetHighlights()
    {
        // Seat ids are the keys of the combat unit registry. Seats without a panel, including the
        // local seat, are skipped.
        foreach (var kv in CombatUnit.GetAllUnits())
        {
            OtherPlayerPanelController panel = FindPanelForSeat(kv.Key);
            if (panel == null) continue;

            bool highlight = isSkillMode && IsValidTarget(kv.Key);
            // A seat is shown as selected only if it is also highlighted as valid.
            bool selected = highlight && kv.Key == selectedTargetSeatId;
            panel.SetTargetHighlight(highlight, selected);
        }
    }

    /// <summary>
    /// 清除所有目标高亮
    /// </summary>
    private void ClearAllHighlights()
    {
        foreach (var kv in CombatUnit.GetAllUnits())
        {
            OtherPlayerPanelController panel = FindPanelForSeat(kv.Key);
            if (panel != null)
            {
                panel.SetTargetHighlight(false, false);
            }
        }
    }

    /// <summary>
    /// 将座位号映射到对应的 OtherPlayerPanelController
    /// </summary>
    private OtherPlayerPanelController FindPanelForSeat(int seatId)
    {
        NetworkPlayer local = NetworkPlayer.LocalInstance;
        if (local == null) return null;

        int localSeatId = local.networkSeatId.Value;
        if (seatId == localSeatId) return null; // 自己不需要高亮

        // 1v1 特判
        if (CombatUnit.GetAllUnits().Count == 2)
        {
            // With exactly two units, the only other player always uses the panel at position 0.
            return OtherPlayerPanelController.GetByPosition(0);
        }

        // 四人座位映射
        int oppositeSeat = ((localSeatId + 1) % 4) + 1;
        // Each formula gives a seat from 1 to 4. For local seat 1 the opposite seat is 3, the
        // right is 2 and the left is 4; for local seat 4 they are 2, 1 and 3.
        int rightSeat = ((localSeatId % 4)) + 1;
        int leftSeat = ((localSeatId + 2) % 4) + 1;

        if (seatId == oppositeSeat) return OtherPlayerPanelController.GetByPosition(0);
        if (seatId == rightSeat) return OtherPlayerPanelController.GetByPosition(1);
        if (seatId == leftSeat) return OtherPlayerPanelController.GetByPosition(2);

        return null;
    }

    /// <summary>
    /// 设置确认释放按钮的 Interactable 状态（复用 ActionPanelController 的确认按钮）
    /// </summary>
    private void SetConfirmButton(bool interactable)
    {
        if (ActionPanelController.Instance != null && ActionPanelController.Instance.confirmButton != null)
        {
            ActionPanelController.Instance.confirmButton.interactable = interactable;
        }
    }
}
