/*
 * Heals the target by a tier chosen from its current HP, with more healing at lower HP, capped at
 * missing HP. HP outside the tiers shows a tip and returns without syncing.
 */
using UnityEngine;

/// <summary>
/// #80 不朽 - 直接回复目标HP
/// </summary>
public class BuXiuEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        int targetHp = target.currentHealth.Value;
        int healAmount;

        // HP 15–19 heals 2, 10–14 heals 3, 5–9 heals 4 and 0–4 heals 5. HP of 20 or more, or below
        // 0, takes the else branch.
        if (targetHp >= 15 && targetHp < 20)
            healAmount = 2;
        else if (targetHp >= 10 && targetHp < 15)
            healAmount = 3;
        else if (targetHp >= 5 && targetHp < 10)
            healAmount = 4;
        else if (targetHp >= 0 && targetHp < 5)
            healAmount = 5;
        else
        {
            caster.ShowSkillTip($"{target.RoleName} HP不在可回复范围");
            return;
        }

        // Example: HP 8 of max 10 picks 4, which is capped to min(4, 2) = 2.
        int actualHeal = Mathf.Min(healAmount, target.maxHealth.Value - target.currentHealth.Value);
        target.currentHealth.Value += actualHeal;
        if (actualHeal > 0)
        {
            EffectUtils.RecordHealing(target.networkSeatId.Value, actualHeal);
            EffectUtils.SyncHPShare(target, actualHeal);
        }
        EffectUtils.SyncToCombatUnit(target);

        caster.ShowSkillTip($"不朽！{target.RoleName} 回复 {actualHeal} 点HP");
    }
}
