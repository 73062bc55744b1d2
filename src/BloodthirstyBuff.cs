/*
 * Timed buff that adds 100 to the owner's lifesteal percent while present and loses one turn at
 * each turn start.
 */
using UnityEngine;

public class BloodthirstyBuff : BuffBase
{
    private const int LifestealAmount = 100;

    public override void OnTurnStart(NetworkPlayer owner)
    {
        TickDown();
    }

    public override void OnApplied(NetworkPlayer owner)
    {
        owner.lifestealPercent += LifestealAmount;
    }

    public override void OnRemoved(NetworkPlayer owner)
    {
        // Subtracts the same constant that OnApplied added, so the two calls must run once each to
        // leave lifesteal where it started.
        owner.lifestealPercent -= LifestealAmount;
    }
}
