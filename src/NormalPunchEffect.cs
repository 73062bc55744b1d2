/*
 * Deals one physical hit: card.ad plus caster attack minus target defense, never below zero.
 */
using UnityEngine;

/// <summary>
/// 【普通拳】「阿巴阿巴」- 受到你造成的伤害或者治疗效果时，这些效果数值均-1。
///
/// 实现逻辑概述：
/// 1. 对目标造成 (1-6) 攻击力的物理伤害
/// </summary>
public class NormalPunchEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // For example, ad 1, atk 2 and def 5 give max(0, -2), which is 0 damage.
        int rolledAd = UnityEngine.Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);

        EffectUtils.ApplyDamageToTarget(target, rolledAd, false, caster.seatId);
        caster.ShowSkillTip($"普通拳！造成{rolledAd}点物理伤害");
    }
}
