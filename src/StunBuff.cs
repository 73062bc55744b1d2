/*
 * Timed buff that loses one turn at each turn start and logs its application and remaining turns.
 */
using UnityEngine;

public class StunBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
        TickDown();
        Debug.Log($"[StunBuff] 眩晕中，剩余回合: {remainingTurns}");
    }

    public override void OnApplied(NetworkPlayer owner)
    {
        Debug.Log($"[StunBuff] 被眩晕!");
    }
}
