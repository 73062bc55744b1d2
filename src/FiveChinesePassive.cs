/*
 * Heals the owner by one HP at the start of its own turn, only while it is alive and below max
 * health. It then syncs the result to the combat unit.
 */
using UnityEngine;

public class FiveChinesePassive : PassiveSkill
{
    public FiveChinesePassive(NetworkPlayer owner) : base(owner) { }

    public override void OnActivate()
    {
        GameEvents.OnTurnStart += OnTurnStart;
    }

    public override void OnDeactivate()
    {
        GameEvents.OnTurnStart -= OnTurnStart;
    }

    private void OnTurnStart(NetworkPlayer player)
    {
        if (player != Owner) return;
        if (Owner.currentHealth.Value <= 0) return;

        if (Owner.currentHealth.Value >= Owner.maxHealth.Value) return;

        int oldHealth = Owner.currentHealth.Value;
        Owner.currentHealth.Value = Mathf.Min(Owner.currentHealth.Value + 1, Owner.maxHealth.Value);
        // The clamp makes this 0 or 1, and only a real heal is passed to SyncHPShare.
        int actualHeal = Owner.currentHealth.Value - oldHealth;

        if (actualHeal > 0)
        {
            EffectUtils.SyncHPShare(Owner, actualHeal);
        }

        EffectUtils.SyncToCombatUnit(Owner);
    }
}
