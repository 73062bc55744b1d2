/*
 * Skill effect that puts a BoneBreak buff on the target, starts the caster's cooldown and shows a
 * tip naming the target.
 */
using UnityEngine;

/// <summary>
/// 断骨：目标下回合出牌超过两张则会受到伤害
/// </summary>
public class BoneBreakEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // With no target it returns before the cooldown is set, so the skill stays usable.
        if (target == null) return;

        BuffManager.Instance?.ApplyBuff(target.seatId, BuffType.BoneBreak, 0, 3, 0, 0);
        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip($"断骨！{target.RoleName}出牌超过2张将受到伤害");
    }
}
