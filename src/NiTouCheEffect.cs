/*
 * Deals one physical hit (card.ad plus attack minus defense, floored at zero) and adds 1 to the
 * caster's nextTurnManaBonus.
 */
using UnityEngine;

/// <summary>
/// 泥头车：
/// - 造成(1-6)攻击力的物理伤害
/// - 下回合能量+1
/// </summary>
public class NiTouCheEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        int rolledAd = UnityEngine.Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        EffectUtils.ApplyDamageToTarget(target, rolledAd, false, caster.seatId);

        // Adds to the bonus instead of setting it, so it stacks with other += bonuses such as
        // SeizeTheFuture's.
        caster.nextTurnManaBonus += 1;

        caster.ShowSkillTip($"泥头车！造成{rolledAd}点物理伤害，下回合能量上限+1");
    }
}
