/*
 * Revives a dead ally at 1 HP and charges the caster 1 minus the target's current HP. It then asks
 * the shared deck to draw 3 cards for that ally's client. ValidatePlay rejects a null or living
 * target, and Execute repeats those checks.
 */
using UnityEngine;

/// <summary>
/// 【复活队友】「示灯佬！示灯佬！」- 恢复1名已死亡队友HP至1
///
/// 实现逻辑概述：
/// 1. 选择1名已死亡的队友
/// 2. 队友HP恢复至1
/// 3. 施放者消耗 (1 - 队友当前HP) 点HP
/// 4. 如果施放者HP不足，则拒绝释放
/// 5. 复活的队友摸3张牌
/// </summary>
public class ReviveAllyEffect : ICardEffect, IPlayValidation
{
    public string ValidatePlay(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null)
            return "需要选择一名已死亡的队友";
        if (target.currentHealth.Value > 0)
            return "目标未死亡";
        return null;
    }

    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null || target.currentHealth.Value > 0)
        {
            caster.ShowSkillTip("需要选择一名已死亡的队友");
            return;
        }

        // The target's HP is 0 or less here, so the cost is at least 1. For example, HP -2 costs
        // 3.
        int costHP = 1 - target.currentHealth.Value;
        if (caster.currentHealth.Value < costHP)
        {
            caster.ShowSkillTip($"HP不足！需要{costHP}点HP");
            return;
        }

        caster.currentHealth.Value -= costHP;
        // If paying leaves the caster at 0 or below, a death event fires, and the revive still
        // goes ahead.
        if (caster.currentHealth.Value <= 0)
        {
            caster.currentHealth.Value = 0;
            GameEvents.TriggerDeath(caster);
        }
        EffectUtils.SyncToCombatUnit(caster);

        target.currentHealth.Value = 1;
        target.hasRevived = true;
        EffectUtils.SyncToCombatUnit(target);

        // Without a SharedDeckManager the revive still happens, but no cards are drawn.
        if (SharedDeckManager.Instance != null)
        {
            SharedDeckManager.Instance.RequestDrawCardForPlayer(target.OwnerClientId, 3);
        }

        caster.ShowSkillTip($"复活队友！消耗{costHP}HP，{target.RoleName}以1HP复活并摸3张牌");
    }
}
