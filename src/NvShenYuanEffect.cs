/*
 * Heals the chosen target by up to 3 HP, capped at its missing health. Healing is recorded and
 * shared only when more than 0 was healed.
 */
using UnityEngine;

/// <summary>
/// 女神愿：
/// - 默认对自己释放
/// - 角色HP+3
/// </summary>
public class NvShenYuanEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // A target at full health gets 0 here, so its HP stays the same.
        int healed = Mathf.Min(3, target.maxHealth.Value - target.currentHealth.Value);
        target.currentHealth.Value += healed;
        if (healed > 0)
        {
            EffectUtils.RecordHealing(target.networkSeatId.Value, healed);
            EffectUtils.SyncHPShare(target, healed);
        }
        // The combat unit is synced even when nothing was healed.
        EffectUtils.SyncToCombatUnit(target);

        caster.ShowSkillTip($"女神愿！{target.RoleName} HP+{healed}");
    }
}
