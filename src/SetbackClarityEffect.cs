/*
 * Deals one physical hit. If the caster is below half of max HP, a second hit of 1 plus attack
 * follows as true damage.
 */
using UnityEngine;

/// <summary>
/// 越挫折越澄澈：
/// - 默认造成(1-6)攻击力的物理伤害
/// - 但如果施放者HP<50%最大HP，额外造成1+攻击力的真实伤害
///
/// 参数说明：
/// - 基础伤害 = card.ad + 攻击力 - 目标物防
/// - 额外伤害 = 1 + 攻击力（HP<50%时，真实伤害）
/// </summary>
public class SetbackClarityEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        int originalDamage = UnityEngine.Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);

        EffectUtils.ApplyDamageToTarget(target, originalDamage, false, caster.seatId);

        // Strictly below half: with max HP 10, the caster needs 4 HP or less, and exactly 5 gets
        // no bonus.
        if (caster.currentHealth.Value < caster.maxHealth.Value * 0.5f)
        {
            // Ignores card.ad and target defense. For example, atk 3 gives 4 true damage.
            int extraDamage = 1 + caster.currentAtk;
            EffectUtils.ApplyDamageToTarget(target, extraDamage, true, caster.seatId);
            caster.ShowSkillTip($"越挫折越澄澈！{originalDamage}+{extraDamage}真实伤害");
        }
        else
        {
            caster.ShowSkillTip($"越挫折越澄澈！造成{originalDamage}点物理伤害");
        }
    }
}
