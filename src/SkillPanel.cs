/*
 * Fills a skill detail panel from one SkillData: name, description, cost line, cooldown and icon.
 * EnsureInstance opens and immediately closes the panel through PanelManager when Instance is
 * unset. That lets Awake run and assign the instance.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 技能详情面板（PanelManager 面板 "SkillPanel"）
/// 悬停技能槽时由 CharacterTooltipController 打开并刷新，位置跟随鼠标
/// </summary>
public class SkillPanel : MonoBehaviour
{
    public static SkillPanel Instance;

    /// <summary>
    /// 面板预制体由 PanelManager 预先实例化为隐藏状态，Awake 尚未执行；
    /// 打开再关闭一次，让 Awake 设置 Instance
    /// </summary>
    public static void EnsureInstance()
    {
        if (Instance != null) return;
        PanelManager.Instance?.Open("SkillPanel");
        PanelManager.Instance?.Close("SkillPanel");
    }

    [Header("UI 绑定")]
    public Image iconImage;
    public Text nameText;
    public Text descText;
    public Text costText;
    public Text cooldownText;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void RefreshUI(SkillData skill)
    {
        if (nameText != null) nameText.text = skill.skillName;
        if (descText != null) descText.text = skill.description;

        if (costText != null)
        {
            string cost = GetCostLine(skill);
            // A cost description, when present, is placed on the line above the computed cost
            // line.
            costText.text = string.IsNullOrEmpty(skill.cost_description)
                ? cost
                : $"{skill.cost_description}\n{cost}";
        }

        if (cooldownText != null)
        {
            cooldownText.text = skill.cooldown > 0 ? $"冷却：{skill.cooldown} 回合" : "冷却：无";
        }

        if (iconImage != null)
        {
            if (skill.icon != null) iconImage.sprite = skill.icon;
            // Without an icon the image is hidden, and its previous sprite is left unchanged.
            iconImage.enabled = skill.icon != null;
        }
    }

    private static string GetCostLine(SkillData skill)
    {
        // ppCost 2 with hpCost 1 lists both costs, and 0 with 0 gives the no-cost line; costs of
        // zero or less are treated as absent.
        if (skill.ppCost > 0 && skill.hpCost > 0) return $"消耗：{skill.ppCost} 能量，{skill.hpCost} 生命";
        if (skill.ppCost > 0) return $"消耗：{skill.ppCost} 能量";
        if (skill.hpCost > 0) return $"消耗：{skill.hpCost} 生命";
        return "消耗：无";
    }
}
