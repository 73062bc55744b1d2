/*
 * Marker buff whose hooks are all empty; BurnBuff and PoisonBuff consume it to cancel one damage
 * tick.
 */
using UnityEngine;

public class BlockBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
    }

    public override void OnApplied(NetworkPlayer owner)
    {
    }

    public override void OnRemoved(NetworkPlayer owner)
    {
    }
}
