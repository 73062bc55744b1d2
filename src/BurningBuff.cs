/*
 * Timed buff that loses one turn at each turn start and expires at zero or below.
 */
using UnityEngine;

public class BurningBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
        TickDown();
    }

    public override bool IsExpired() => remainingTurns <= 0;
}
