/*
 * Skill effect that gives a living target 1 shadow shield credited to the caster's seat, then
 * starts the cooldown.
 */
using UnityEngine;

/// <summary>
/// 影役：目标获得1点影盾（层数）
/// </summary>
public class YingYiEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // A missing or dead target returns before the cooldown starts.
        if (target == null || target.currentHealth.Value <= 0) return;

        target.GainShadowShield(1, caster.networkSeatId.Value);
        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip($"影役！{target.RoleName} 获得1点影盾");
    }
}
