/*
 * Marker buff with no per-turn effect and a TryExecute that never fires.
 */
using UnityEngine;

public class VedaBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
    }

    public override bool TryExecute(NetworkPlayer owner)
    {
        return false;
    }
}
