/*
 * Adds value to the owner's next-damage bonus when applied and subtracts it when removed, clamping
 * the bonus at zero.
 */
using UnityEngine;

public class SharpBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
    }

    public override void OnApplied(NetworkPlayer owner)
    {
        owner.nextDamageBonus += value;
    }

    public override void OnRemoved(NetworkPlayer owner)
    {
        owner.nextDamageBonus -= value;
        if (owner.nextDamageBonus < 0)
            owner.nextDamageBonus = 0;
    }
}
