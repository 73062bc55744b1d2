/*
 * Skill effect whose only action is starting the caster's cooldown for this skill.
 */
using UnityEngine;

public class BurnedOutEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // 冷却
        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
    }
}
