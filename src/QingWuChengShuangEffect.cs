/*
 * Adds card.dp shield to each living ally from GetAllAllies and syncs each one. Allies at zero HP
 * or less get nothing.
 */
using UnityEngine;

/// <summary>
/// 轻舞成双：所有己方存活角色获得护盾（护盾值=DP）。
/// </summary>
public class QingWuChengShuangEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (caster == null) return;
        foreach (var ally in caster.GetAllAllies())
        {
            if (ally.currentHealth.Value > 0)
            {
                // The shield stacks onto any existing shield value.
                ally.currentShield.Value += card.dp;
                EffectUtils.SyncToCombatUnit(ally);
            }
        }
        caster.ShowSkillTip($"轻舞成双！所有己方单位获得{card.dp}点护盾");
    }
}
