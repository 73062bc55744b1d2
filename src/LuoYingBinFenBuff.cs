/*
 * Marker buff that never expires through IsExpired and has empty hooks, so it stays until it is
 * explicitly removed.
 */
using UnityEngine;

public class LuoYingBinFenBuff : BuffBase
{
    public override bool IsExpired() => false;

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
