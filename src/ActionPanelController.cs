/*
 * Drives the local hero's three skill buttons and the confirm button. BindCombatUnit stores the
 * unit and registers this panel on it. InitStaticInfo caches the three skill names.
 * RefreshDynamicState then rewrites each button's label with the remaining cooldown and enables
 * the button only when the skill has a name, is off cooldown, and the player's mana and HP cover
 * its costs. Skill clicks go to the bound unit and confirm clicks go to SkillManager. Mana and HP
 * come from the NetworkPlayer with the same seat when one is found, otherwise from the CombatUnit
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 本地英雄的技能栏
/// - 三个技能按钮 → 绑定角色的 CombatUnit.OnSkillButtonClicked(i)（进入技能模式 / 再点一次退出）
/// - 确认按钮 → SkillManager.OnClickConfirm（选好目标后释放技能；可点状态由 SkillManager 控制）
/// - 按钮文字显示技能名和剩余冷却；冷却中或能量 / 生命不够时按钮变灰
/// </summary>
public class ActionPanelController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points to this panel, so
    /// destroying an older panel does not wipe a newer panel's reference.
    /// </summary>
    public static ActionPanelController Instance;

    [Header("技能按钮（0=一技能, 1=二技能, 2=三技能）")]
    public Button[] skillButtons = new Button[3];
    public Text[] skillTexts = new Text[3];

    [Header("确认释放按钮")]
    public Button confirmButton;

    private CombatUnit boundUnit;
    private readonly string[] skillNames = new string[3];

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

    private void Start()
    {
        if (skillButtons != null)
        {
            // An array longer than three wires only the first three buttons, and a shorter one
            // wires only what it has.
            for (int i = 0; i < skillButtons.Length && i < 3; i++)
            {
                if (skillButtons[i] == null) continue;
                // Copies the loop variable so each listener captures its own index instead of the
                // final value of i.
                int index = i;
                skillButtons[i].onClick.AddListener(() => OnClickSkill(index));
                // If BindCombatUnit already ran before Start, the buttons keep the state
                // RefreshDynamicState gave them.
                if (boundUnit == null) skillButtons[i].interactable = false; // 未绑定角色前不可点
            }
        }
        if (confirmButton != null)
        {
            confirmButton.onClick.AddListener(OnClickConfirm);
            confirmButton.interactable = false; // 进入技能模式并选好目标后由 SkillManager 打开
        }
    }

    // ==================== 绑定 ====================

    /// <summary>
    /// 绑定本地英雄（HeroSelectionManager 在英雄生成后调用）
    /// </summary>
    public void BindCombatUnit(CombatUnit unit)
    {
        boundUnit = unit;
        // Passing null clears the binding; RefreshDynamicState then returns early and leaves the
        // button states as they were.
        if (unit == null) return;

        unit.myActionPanel = this;
        Debug.Log($"[ActionPanel] 绑定角色: seatId={unit.seatId}, hero={unit.data?.characterName}");
        InitStaticInfo(unit);
    }

    /// <summary>
    /// 显示三个技能名（CombatUnit.UpdateAllUI 每次都会调用，随后刷新冷却与可用状态）
    /// </summary>
    public void InitStaticInfo(CombatUnit unit)
    {
        if (unit == null || unit.data == null) return;
        // Lets a call that arrives before BindCombatUnit adopt the unit; after that, calls for any
        // other unit are ignored.
        if (boundUnit == null) boundUnit = unit;
        if (unit != boundUnit) return;

        skillNames[0] = unit.data.skill1.skillName;
        skillNames[1] = unit.data.skill2.skillName;
        skillNames[2] = unit.data.skill3.skillName;

        RefreshDynamicState();
    }

    /// <summary>
    /// 刷新冷却显示与按钮可用状态：冷却为0且能量（含临时能量）、生命足够才可点
    /// </summary>
    public void RefreshDynamicState()
    {
        if (boundUnit == null || boundUnit.data == null) return;

        int mana = GetAvailableMana();
        int hp = GetCurrentHP();
        var cds = boundUnit.currentCooldowns;

        for (int i = 0; i < 3; i++)
        {
            SkillData skill = GetSkill(i);
            // A missing or too short cooldown array counts as no cooldown for that slot.
            int cd = cds != null && i < cds.Length ? cds[i] : 0;
            // Falls back to the name in the skill data when no name has been cached yet.
            string skillName = skillNames[i] ?? skill.skillName;
            bool hasSkill = !string.IsNullOrEmpty(skill.skillName);

            if (skillTexts != null && i < skillTexts.Length && skillTexts[i] != null)
            {
                // With a cooldown of 2, the label shows the name and a second line with the
                // cooldown 2; with a cooldown of 0, it shows only the name.
                skillTexts[i].text = cd > 0 ? $"{skillName}\n冷却 {cd}" : skillName;
            }

            if (skillButtons != null && i < skillButtons.Length && skillButtons[i] != null)
            {
                bool enoughMana = mana >= skill.ppCost;
                // 服务器规则：HP 必须大于消耗（HP 耗尽会死亡）
                bool enoughHP = skill.hpCost <= 0 || hp > skill.hpCost;
                // With an hpCost of 3, 3 HP leaves the button off and 4 HP turns it on; an hpCost
                // of 0 or less skips the HP check.
                skillButtons[i].interactable = hasSkill && cd <= 0 && enoughMana && enoughHP;
            }
        }
    }

    // ==================== 按钮回调 ====================

    private void OnClickSkill(int index)
    {
        if (boundUnit == null)
        {
            Debug.LogWarning("[ActionPanel] 未绑定角色，无法使用技能");
            return;
        }
        boundUnit.OnSkillButtonClicked(index);
    }

    private void OnClickConfirm()
    {
        SkillManager.EnsureInstance().OnClickConfirm();
    }

    // ==================== 工具 ====================

    private SkillData GetSkill(int index)
    {
        switch (index)
        {
            case 0: return boundUnit.data.skill1;
            case 1: return boundUnit.data.skill2;
            case 2: return boundUnit.data.skill3;
            default: return default;
        }
    }

    /// <summary>可用能量 = 当前能量 + 临时能量（与服务器扣费规则一致）；网络玩家未就绪时用 CombatUnit 的 PP</summary>
    private int GetAvailableMana()
    {
        NetworkPlayer np = boundUnit != null ? NetworkPlayer.GetBySeatId(boundUnit.seatId) : null;
        // Temporary mana counts toward the cost, so 2 current mana plus 1 temporary mana covers a
        // ppCost of 3.
        if (np != null) return np.currentMana.Value + np.temporaryMana.Value;
        return boundUnit != null ? boundUnit.currentPP : 0;
    }

    private int GetCurrentHP()
    {
        NetworkPlayer np = boundUnit != null ? NetworkPlayer.GetBySeatId(boundUnit.seatId) : null;
        if (np != null) return np.currentHealth.Value;
        return boundUnit != null ? boundUnit.currentHP : 0;
    }
}
