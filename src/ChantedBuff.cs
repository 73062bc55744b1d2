/*
 * Marker buff that never expires on its own and does nothing each turn; ChantingBuff removes it.
 */
using UnityEngine;

public class ChantedBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
    }

    public override bool IsExpired() => false;
}
