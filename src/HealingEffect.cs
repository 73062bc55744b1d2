/*
 * Heals the target by at most 1 HP, strips its negative buffs through BuffManager, then syncs its
 * combat unit.
 */
using UnityEngine;

/// <summary>
/// 第59卡 - 治愈术（血量/HP联动版）
/// 费用：20 | 为目标回复1HP
/// </summary>
public class HealingEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;
        
        // 回复1 HP
        int healAmount = Mathf.Min(1, target.maxHealth.Value - target.currentHealth.Value);
        // At full health the heal is 0, so nothing is recorded or shared, but the cleanse and tip
        // still happen. Healing is credited to the target's seat.
        target.currentHealth.Value += healAmount;
        if (healAmount > 0)
        {
            EffectUtils.RecordHealing(target.networkSeatId.Value, healAmount);
            EffectUtils.SyncHPShare(target, healAmount);
        }

        // 净化所有负面效果（通过BuffManager标记）
        if (BuffManager.Instance != null)
        {
            BuffManager.Instance.RemoveAllNegativeBuffs(target.networkSeatId.Value);
        }
        
        // 治疗回血后同步 HP/护盾回 CombatUnit UI
        EffectUtils.SyncToCombatUnit(target);

        caster.ShowSkillTip($"Healing！{target.RoleName} HP+{healAmount}，负面效果已净化");
    }
}
