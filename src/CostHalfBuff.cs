/*
 * Marker buff with no countdown and a TryExecute that never fires.
 */
using UnityEngine;

public class CostHalfBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
    }

    public override bool TryExecute(NetworkPlayer owner)
    {
        return false;
    }
}
