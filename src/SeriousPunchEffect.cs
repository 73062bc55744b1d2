/*
 * Deals one physical hit of card.ad plus caster attack minus target defense, floored at zero. A
 * null target does nothing.
 */
using UnityEngine;

/// <summary>
/// 认真一拳：
/// - 造成(1-6)攻击力的物理伤害
/// </summary>
public class SeriousPunchEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // For example, ad 3, atk 2 and def 1 give 4.
        int originalDamage = UnityEngine.Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        EffectUtils.ApplyDamageToTarget(target, originalDamage, false, caster.seatId);

        caster.ShowSkillTip($"认真一拳！造成{originalDamage}点物理伤害");
    }
}
