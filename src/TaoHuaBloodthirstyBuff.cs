/*
 * Permanent lifesteal buff: it adds 100 to lifesteal percent when applied and removes 100 when
 * removed, and it never expires or counts down.
 */
using UnityEngine;

public class TaoHuaBloodthirstyBuff : BuffBase
{
    private const int LifestealAmount = 100;

    public override bool IsExpired() => false;

    public override void OnTurnStart(NetworkPlayer owner)
    {
    }

    public override void OnApplied(NetworkPlayer owner)
    {
        owner.lifestealPercent += LifestealAmount;
    }

    public override void OnRemoved(NetworkPlayer owner)
    {
        owner.lifestealPercent -= LifestealAmount;
    }
}
