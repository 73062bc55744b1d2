/*
 * Skill effect that adds 5 shield to the caster, marks the caster as the shield source, syncs the
 * combat unit and starts the cooldown.
 */
using UnityEngine;

public class LovePeachEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        int shieldAmount = 5;

        // 自身获得5点护盾
        caster.currentShield.Value += shieldAmount;
        caster.shieldCasterSeatId = caster.seatId;
        EffectUtils.SyncToCombatUnit(caster);

        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("我爱桃花！护盾+5");
    }
}
