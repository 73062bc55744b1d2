/*
 * Deals one physical hit: card.ad plus caster attack minus target defense, floored at zero. A tip
 * follows.
 */
using UnityEngine;

/// <summary>
/// 螺旋丸：造成(1-6)攻击力的物理伤害。
/// </summary>
public class RasenganEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // With no target, nothing happens: no damage and no tip.
        if (target == null) return;
        int rolledAd = UnityEngine.Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        EffectUtils.ApplyDamageToTarget(target, rolledAd, false, caster.seatId);
        caster.ShowSkillTip($"螺旋丸！造成{rolledAd}点物理伤害");
    }
}
