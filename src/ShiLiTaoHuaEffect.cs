/*
 * Skill effect that applies one Sharp stack to the caster, starts the cooldown and shows a tip.
 */
using UnityEngine;

/// <summary>
/// 十里桃花：下一张攻击牌+1
/// </summary>
public class ShiLiTaoHuaEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        BuffManager.Instance?.ApplyBuff(caster.seatId, BuffType.Sharp, 1, 0, 0, 0);
        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("十里桃花！下一张攻击牌+1");
    }
}
