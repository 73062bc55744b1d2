/*
 * Marker buff with no per-turn effect and the default expiry.
 */
using UnityEngine;

public class SilenceBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
    }
}
