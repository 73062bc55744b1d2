/*
 * Grants value shield when applied. At the next turn start, or on removal, it resets shield to the
 * owner's passive shield, discarding everything above it.
 */
using UnityEngine;

public class ShieldBuff : BuffBase
{
    public override void OnApplied(NetworkPlayer owner)
    {
        owner.currentShield.Value += value;
        EffectUtils.SyncToCombatUnit(owner);
        Debug.Log($"[ShieldBuff] 获得护盾: {value}, 当前护盾: {owner.currentShield.Value}");
    }

    public override void OnTurnStart(NetworkPlayer owner)
    {
        owner.currentShield.Value = owner.passiveShield;
        EffectUtils.SyncToCombatUnit(owner);
        // Setting the count to zero makes the default IsExpired report the buff as expired after a
        // single turn start.
        remainingTurns = 0;
        Debug.Log($"[ShieldBuff] 护盾已清空，保留被动护盾: {owner.passiveShield}");
    }

    public override void OnRemoved(NetworkPlayer owner)
    {
        owner.currentShield.Value = owner.passiveShield;
        EffectUtils.SyncToCombatUnit(owner);
    }
}
