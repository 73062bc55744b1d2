/*
 * Hits one target a random 1 to 5 times. Each hit deals physical damage of card.ad plus caster
 * attack minus target defense, floored at zero. The tip then reports the hit count.
 */
using UnityEngine;

/// <summary>
/// 魔典终章：
/// 造成1~5次1-d攻击力的物理伤害。
///
/// 参数说明：
/// - card.ad：伤害级数（通常为1）
/// - 次数：Random.Range(1, 6)（1~5次）
/// </summary>
public class MagicTomeFinaleEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // Integer Random.Range excludes its upper bound, so hitCount is 1 through 5.
        int hitCount = Random.Range(1, 6);

        for (int i = 0; i < hitCount; i++)
        {
            int rolledAd = Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
            EffectUtils.ApplyDamageToTarget(target, rolledAd, false, caster.seatId);
        }

        // This value is recomputed after all hits and is used only for the tip.
        int baseDamage = Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        caster.ShowSkillTip($"魔典终章：造成{hitCount}次{baseDamage}点物理伤害");
    }
}
