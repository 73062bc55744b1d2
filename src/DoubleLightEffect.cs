/*
 * Damages the target by ad plus attack minus its defense. It then damages the first living ally
 * other than the target by one plus attack minus that ally's defense, both floored at 0.
 */
using UnityEngine;

/// <summary>
/// #33 双重光 - 对目标及其队友造成伤害
/// 目标受 ad+atk 伤（扣DEF），同边队友受 1+atk 伤（扣DEF）
/// </summary>
public class DoubleLightEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // 目标：受 ad+atk 伤（扣除DEF）
        int mainDmg = Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        // Example: ad 3, attack 2 and defense 1 give 4; defense 6 floors the damage at 0.
        EffectUtils.ApplyDamageToTarget(target, mainDmg, false, caster.seatId);

        // 目标同边队友：受 1+atk 伤（扣除DEF）
        var allies = target.GetAllAllies();
        foreach (var ally in allies)
        {
            if (ally != target && ally.currentHealth.Value > 0)
            {
                int allyDmg = Mathf.Max(0, 1 + caster.currentAtk - ally.currentDef);
                EffectUtils.ApplyDamageToTarget(ally, allyDmg, false, caster.seatId);
                // The break limits the splash to one ally even if more qualify.
                break; // 对边只有1个队友
            }
        }

        caster.ShowSkillTip($"重光！对目标造成{mainDmg}点伤害，并对队友造成伤害");
    }
}
