/*
 * Skill effect that turns the caster's domain flag on, starts the cooldown, and shows a tip plus
 * the DomainBg visual.
 */
using UnityEngine;

/// <summary>
/// 领域展开：所有手牌消耗变为1（不可使用消耗>10的牌）
/// </summary>
public class DomainExpansionEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // QQSpaceEffect reads this flag to choose its discard mode.
        caster.domainActive.Value = true;
        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("领域展开！所有手牌消耗降至1（不可使用费用>10的牌）");
        caster.ShowSkillVisual("DomainBg");
    }
}
