/*
 * Heals the caster by heal plus AP, capped at missing HP. The heal is recorded and shared only
 * when it is positive; the combat unit is then synced and the amount is shown.
 */
using UnityEngine;

/// <summary>
/// #76 策划之子
/// 策划巡检命令，立即回复HP
/// </summary>
public class CeHuaZhiZiEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (caster == null) return;

        // 恢复值 = heal + AP，不超过最大HP
        int healAmount = Mathf.Min(card.heal + caster.currentAp, caster.maxHealth.Value - caster.currentHealth.Value);
        caster.currentHealth.Value += healAmount;
        if (healAmount > 0)
        {
            EffectUtils.RecordHealing(caster.networkSeatId.Value, healAmount);
            EffectUtils.SyncHPShare(caster, healAmount);
        }
        EffectUtils.SyncToCombatUnit(caster);

        caster.ShowSkillTip($"策划之子！回复 {healAmount} 点HP");
    }
}
