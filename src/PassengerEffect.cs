/*
 * Deals card.ad plus caster attack as true damage. Target defense is not subtracted and the value
 * is not floored at zero.
 */
using UnityEngine;

/// <summary>
/// 渡客：
/// - 造成(1-6)攻击力的真实伤害
/// </summary>
public class PassengerEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        int damage = card.ad + caster.currentAtk;
        EffectUtils.ApplyDamageToTarget(target, damage, true, caster.seatId);
        caster.ShowSkillTip($"渡客！造成{damage}点真实伤害");
    }
}
