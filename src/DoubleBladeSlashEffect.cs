/*
 * Deals ad plus the caster's current attack to the target as true damage, signalled by the true
 * argument. It skips the card when there is no target.
 */
using UnityEngine;

/// <summary>
/// #10 两面刃/双倍斩 - 造成 ad+atk 真实伤害
/// </summary>
public class DoubleBladeSlashEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        int realDmg = card.ad + caster.currentAtk;
        EffectUtils.ApplyDamageToTarget(target, realDmg, true, caster.seatId);

        caster.ShowSkillTip($"双刃斩击！造成{realDmg}点真实伤害");
    }
}
