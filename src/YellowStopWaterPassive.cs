/*
 * Passive that, on the owner's first death event, sets health to 10, marks the owner as revived,
 * syncs the combat unit and applies a Weak buff.
 */
using UnityEngine;

/// <summary>
/// 黄止水被动：死亡时复活，HP恢复至10，永久虚弱（受伤翻倍）
/// </summary>
public class YellowStopWaterPassive : PassiveSkill
{
    public YellowStopWaterPassive(NetworkPlayer owner) : base(owner) { }

    public override void OnActivate()
    {
        GameEvents.OnDeath += OnDeath;
    }

    public override void OnDeactivate()
    {
        GameEvents.OnDeath -= OnDeath;
    }

    private void OnDeath(NetworkPlayer player)
    {
        if (player != Owner) return;
        // hasRevived is stored on the owner, not on this passive, so the one-time check reads
        // player state.
        if (Owner.hasRevived) return; // 已经复活过了

        // 复活
        Owner.hasRevived = true;
        // Health is set to 10 outright and is not compared with max health.
        Owner.currentHealth.Value = 10;
        EffectUtils.SyncToCombatUnit(Owner);

        // 永久施加虚弱
        BuffManager.Instance?.ApplyBuff(Owner.seatId, BuffType.Weak, 1, 999, 0, 0);

        Debug.Log($"[YellowStopWaterPassive] {Owner.seatId} 复活！HP恢复至10，永久虚弱（受伤翻倍）");
    }
}
