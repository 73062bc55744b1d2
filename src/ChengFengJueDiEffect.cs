/*
 * Removes all positive buffs from the target's seat, then adds heal plus AP straight to the
 * caster's HP and shows a tip. Without a target nothing happens.
 */
using UnityEngine;

/// <summary>
/// #61 乘风绝地：清除目标正面效果 + 回HP
/// </summary>
public class ChengFengJueDiEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // 清除目标的所有正面状态效果（统一BUFF）
        BuffManager.Instance?.RemoveAllPositiveBuffs(target.networkSeatId.Value);

        // 施法者BUFF不受影响（仅目标状态）

        // 施法者回复HP
        int healAmount = card.heal + caster.currentAp;
        caster.currentHealth.Value += healAmount;

        caster.ShowSkillTip($"乘风绝地！清除了{target.RoleName}的增益，恢复{healAmount}点HP");
    }
}
