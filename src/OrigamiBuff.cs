/*
 * While active, it gives its owner value shield each time GameEvents reports damage dealt by the
 * owner. At each turn start it takes back the shield granted since the previous turn start.
 * OnApplied subscribes to the damage event and OnRemoved unsubscribes.
 */
using UnityEngine;

public class OrigamiBuff : BuffBase
{
    private NetworkPlayer ownerRef;
    /// <summary>
    /// Running total of shield granted since the last turn start, so only that amount is taken
    /// back.
    /// </summary>
    private int shieldGained;

    public override void OnApplied(NetworkPlayer owner)
    {
        ownerRef = owner;
        shieldGained = 0;
        GameEvents.OnDamageDealt += OnDamageDealt;
    }

    public override void OnRemoved(NetworkPlayer owner)
    {
        GameEvents.OnDamageDealt -= OnDamageDealt;
        ownerRef = null;
    }

    public override void OnTurnStart(NetworkPlayer owner)
    {
        // 每次BUFF触发（回合开始）都减少护盾值
        if (shieldGained > 0)
        {
            // Floored at zero: e.g. two hits at value 3 grant 6, and if only 4 shield remains, the
            // shield becomes 0 rather than -2.
            owner.currentShield.Value = Mathf.Max(0, owner.currentShield.Value - shieldGained);
            Debug.Log($"[OrigamiBuff] {owner.RoleName} 折纸护盾到期，移除 {shieldGained} 点护盾，当前护盾: {owner.currentShield.Value}");
            shieldGained = 0;
        }
    }

    private void OnDamageDealt(NetworkPlayer caster, NetworkPlayer target, int damage, DamageType type)
    {
        if (caster == null || ownerRef == null) return;
        // The caster is matched to the owner by networked seat id, not by reference.
        if (caster.networkSeatId.Value != ownerRef.networkSeatId.Value) return;

        caster.currentShield.Value += value;
        shieldGained += value;
        Debug.Log($"[OrigamiBuff] {caster.RoleName} 造成伤害，获得 {value} 点护盾，当前护盾: {caster.currentShield.Value}");
    }
}
