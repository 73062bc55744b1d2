/*
 * Skill effect that draws one card if the deck manager exists, adds 1 shield to the caster
 * credited to the caster's network seat, syncs the combat unit and starts the cooldown.
 */
using UnityEngine;

/// <summary>
/// 真龙出世：摸1张牌，护盾+1
/// </summary>
public class ZhenLongChuShiEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // 摸一张牌
        if (SharedDeckManager.Instance != null)
        {
            SharedDeckManager.Instance.RequestDrawCardForPlayer(caster.OwnerClientId, 1);
        }

        // 自身获得1点护盾
        caster.currentShield.Value += 1;
        caster.shieldCasterSeatId = caster.networkSeatId.Value;
        EffectUtils.SyncToCombatUnit(caster);

        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("真龙出世！摸1张牌，护盾+1");
    }
}
