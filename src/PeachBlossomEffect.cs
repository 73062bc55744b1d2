/*
 * Skill effect whose only action is starting the caster's cooldown for this skill.
 */
using UnityEngine;

public class PeachBlossomEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
    }
}
