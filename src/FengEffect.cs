/*
 * Heals each living ally of the caster by the card's heal plus the caster's AP, capped per ally at
 * missing HP.
 */
using UnityEngine;

/// <summary>
/// 奇迹：枫 - 群体治疗
/// 为己方所有存活单位回复 枫基础治疗量+枫AP 的 HP
/// </summary>
public class FengEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (caster == null) return;

        int healAmount = card.heal + caster.currentAp;
        
        foreach (var ally in caster.GetAllAllies())
        {
            if (ally.currentHealth.Value > 0)
            {
                // Each heal is credited to that ally's own seat and spread through HPShare only
                // when it is positive. The tip reports the uncapped amount.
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
        caster.ShowSkillTip($"枫！所有己方单位回复 {healAmount} 点HP");
    }
}
