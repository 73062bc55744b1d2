/*
 * Hits one target twice for the same physical damage: card.ad plus caster attack minus target
 * defense, floored at zero.
 */
using UnityEngine;

/// <summary>
/// 朝孔雀：
/// 造成(1-d)攻击力的物理伤害，重复2次。
///
/// 参数说明：
/// - card.ad：伤害级数（通常为1）
/// - 重复次数：2次
/// </summary>
public class MorningPeacockEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // This is computed once before the loop, so both hits use it. For example, ad 2, atk 3 and
        // def 4 give 1 per hit.
        int rolledAd = Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        int attackCount = 2;

        for (int i = 0; i < attackCount; i++)
        {
            EffectUtils.ApplyDamageToTarget(target, rolledAd, false, caster.seatId);
        }

        caster.ShowSkillTip($"朝孔雀！造成{attackCount}次{rolledAd}点物理伤害");
    }
}
