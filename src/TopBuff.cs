/*
 * Timed buff with empty apply and remove hooks; it only loses one turn at each turn start.
 */
using UnityEngine;

public class TopBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
        TickDown();
    }

    public override void OnApplied(NetworkPlayer owner)
    {
    }

    public override void OnRemoved(NetworkPlayer owner)
    {
    }
}
