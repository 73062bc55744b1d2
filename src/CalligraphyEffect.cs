/*
 * Skill effect that sets the caster's next-turn mana bonus to 1 and starts the skill's cooldown.
 */
using UnityEngine;

public class CalligraphyEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // The value is assigned rather than added, so repeated uses still leave it at 1.
        caster.nextTurnManaBonus = 1;
        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("书法！下回合能量上限+1");
    }
}
