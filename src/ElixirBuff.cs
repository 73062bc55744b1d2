/*
 * Heal-and-shield buff that takes effect once when applied and again at each turn start.
 */
using UnityEngine;

public class ElixirBuff : BuffBase
{
    public override void OnApplied(NetworkPlayer owner)
    {
        ApplyEffect(owner);
    }

    public override void OnTurnStart(NetworkPlayer owner)
    {
        ApplyEffect(owner);
    }

    private void ApplyEffect(NetworkPlayer owner)
    {
        int hpBonus = value;
        // The HP gain adds the caster's ability power only when the caster seat is positive and
        // occupied, while the shield gain is just value. E.g. value 2 with caster ability power 3
        // gives HP +5 and shield +2.
        if (casterSeatId > 0)
        {
            var caster = NetworkPlayer.GetBySeatId(casterSeatId);
            if (caster != null)
            {
                hpBonus += caster.currentAp;
            }
        }

        owner.currentHealth.Value += hpBonus;
        owner.currentShield.Value += value;

        EffectUtils.SyncToCombatUnit(owner);
        Debug.Log($"[ElixirBuff] {owner.RoleName} 药效生效：HP+{hpBonus}, 护盾+{value}");
    }
}
