/*
 * Hits the target twice: once as physical damage reduced by defense, then as real damage of the
 * same raw amount.
 */
using UnityEngine;

/// <summary>
/// 飞雷神斩 - 物理伤害 + 真实伤害
/// 物理伤害(AD+攻击) - 目标防御 + 真实伤害(AD+攻击)
/// </summary>
public class FlyingThunderGodEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // 物理伤害：AD + 攻击 - 目标防御（最低0）
        int physicalDamage = Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        EffectUtils.ApplyDamageToTarget(target, physicalDamage, false, caster.seatId);

        // 真实伤害：AD + 攻击（无视防御和护盾）
        int realDamage = card.ad + caster.currentAtk;
        // This second call runs its own checks, so a Block stops only the first hit. AD 2, Atk 3
        // and Def 4 give 1 physical, then 5 real.
        EffectUtils.ApplyDamageToTarget(target, realDamage, true, caster.seatId);

        caster.ShowSkillTip($"飞雷神斩！{physicalDamage}物理伤害+{realDamage}真实伤害");
    }
}
