/*
 * Deals magic damage to every living enemy and heals every living ally, with both amounts scaled
 * by the caster's AP. Units at zero HP or less are skipped on both sides.
 */
using UnityEngine;

/// <summary>
/// 夜曲：
/// - 敌方所有角色：角色HP-2（类似法术伤害）
/// - 己方所有角色：角色HP+2（直接恢复）
///
/// 参数说明：
/// - 无
/// </summary>
public class NocturneEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        foreach (var enemy in caster.GetAllEnemies())
        {
            if (enemy.currentHealth.Value > 0)
            {
                // card.ap plus caster AP minus this enemy's own magic defense, floored at zero.
                int magicDamage = UnityEngine.Mathf.Max(0, card.ap + caster.currentAp - enemy.currentMDef);
                EffectUtils.ApplyMagicDamage(enemy, magicDamage, caster.seatId);
            }
        }

        foreach (var ally in caster.GetAllAllies())
        {
            if (ally.currentHealth.Value > 0)
            {
                // Capped at the ally's missing HP. For example, heal 2 and AP 1 with 2 HP missing
                // gives 2.
                int giveHP = UnityEngine.Mathf.Min(card.heal + caster.currentAp, ally.maxHealth.Value - ally.currentHealth.Value);
                ally.currentHealth.Value += giveHP;
                EffectUtils.SyncToCombatUnit(ally);
                EffectUtils.RecordHealing(caster.seatId, giveHP);
                EffectUtils.SyncHPShare(ally, giveHP);
            }
        }

        caster.ShowSkillTip("夜曲！所有敌方HP-2，己方HP+2");
    }
}
