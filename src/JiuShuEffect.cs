/*
 * Deals magic damage to every living enemy, then heals every living ally by the card's heal plus
 * the caster's AP.
 */
using UnityEngine;

/// <summary>
/// 救赎 - 对所有敌方造成魔法伤害，并为己方所有存活单位回复HP
/// 魔法伤害：AD+AP-目标魔防 | 治疗：基础治疗量+AP
/// </summary>
public class JiuShuEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (caster == null) return;

        // 对所有存活敌人造成魔法伤害
        foreach (var enemy in caster.GetAllEnemies())
        {
            if (enemy.currentHealth.Value > 0)
            {
                // Damage is card AD plus the caster's AP minus each enemy's MDef, so AD 1, AP 2
                // and MDef 1 give 2.
                int magicDamage = Mathf.Max(0, card.ad + caster.currentAp - enemy.currentMDef);
                EffectUtils.ApplyMagicDamage(enemy, magicDamage, caster.networkSeatId.Value);
            }
        }

        // 己方所有存活单位回复HP
        int healAmount = card.heal + caster.currentAp;
        // Healing runs after all damage, so HP the caster lost to thorn reflection in the first
        // loop can be restored here. Each heal is capped at missing HP and credited to that ally's
        // seat.
        foreach (var ally in caster.GetAllAllies())
        {
            if (ally.currentHealth.Value > 0)
            {
                int clampedHeal = Mathf.Min(healAmount, ally.maxHealth.Value - ally.currentHealth.Value);
                ally.currentHealth.Value += clampedHeal;
                if (clampedHeal > 0)
                {
                    EffectUtils.RecordHealing(ally.networkSeatId.Value, clampedHeal);
                    EffectUtils.SyncHPShare(ally, clampedHeal);
                }
                EffectUtils.SyncToCombatUnit(ally);
            }
        }

        caster.ShowSkillTip($"救赎！全体敌人受1点伤害，己方回复 {healAmount} 点HP");
    }
}
