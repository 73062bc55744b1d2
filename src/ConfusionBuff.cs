/*
 * Marker buff with empty hooks and no countdown; UnstoppableBuff removes it on application.
 */
using UnityEngine;

public class ConfusionBuff : BuffBase
{
    public override void OnApplied(NetworkPlayer owner)
    {
    }

    public override void OnTurnStart(NetworkPlayer owner)
    {
    }

    public override void OnRemoved(NetworkPlayer owner)
    {
    }
}
