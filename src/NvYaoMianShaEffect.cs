/*
 * Adds card.dp to the caster's shield, records the caster's own seat as the shield source, and
 * syncs the combat unit.
 */
using UnityEngine;

/// <summary>
/// 女妖面纱：
/// - 给自己施加护盾（护盾值 = DP片数）
/// </summary>
public class NvYaoMianShaEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (caster == null) return;

        int absorbAmount = card.dp;
        caster.currentShield.Value += absorbAmount;
        // The source is the caster itself, because this shield is self-applied.
        caster.shieldCasterSeatId = caster.networkSeatId.Value;
        EffectUtils.SyncToCombatUnit(caster);

        caster.ShowSkillTip($"女妖面纱！获得 {absorbAmount} 点护盾");
    }
}
