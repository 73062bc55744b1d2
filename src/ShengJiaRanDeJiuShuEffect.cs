/*
 * Heals the caster by card.heal plus AP, capped at missing HP. The target parameter is never read.
 */
using UnityEngine;

/// <summary>
/// 圣嘉然的救赎：
/// - 默认自我释放
/// - 治疗量 = heal + AP，不超过上限
/// </summary>
public class ShengJiaRanDeJiuShuEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (caster == null) return;

        int healed = Mathf.Min(card.heal + caster.currentAp, caster.maxHealth.Value - caster.currentHealth.Value);
        caster.currentHealth.Value += healed;
        // Healing is recorded and shared only when it is above 0. The combat unit is synced either
        // way.
        if (healed > 0)
        {
            EffectUtils.RecordHealing(caster.networkSeatId.Value, healed);
            EffectUtils.SyncHPShare(caster, healed);
        }
        EffectUtils.SyncToCombatUnit(caster);

        caster.ShowSkillTip($"圣嘉然的救赎！回复 {healed} 点HP");
    }
}
