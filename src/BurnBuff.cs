/*
 * Damage-over-time buff that ticks in TryExecute. Each tick deals its value minus the owner's
 * magic defense, doubled under Weak, and the shield absorbs it first. A Block buff on the owner
 * cancels that tick and is removed.
 */
using UnityEngine;

public class BurnBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
        TickDown();
    }

    public override bool TryExecute(NetworkPlayer owner)
    {
        // Only a negative count skips the tick, so a tick still runs when the count has just
        // reached zero.
        if (remainingTurns < 0) return false;

        if (BuffManager.Instance?.HasBuff(owner.seatId, BuffType.Block) == true)
        {
            BuffManager.Instance.RemoveBuff(owner.seatId, BuffType.Block);
            owner.ShowSkillTip($"格挡！引燃被抵御");
            EffectUtils.SyncToCombatUnit(owner);
            return false;
        }

        // E.g. value 5 and magic defense 2 give 3; under Weak that becomes 6; with 4 shield, 4 is
        // absorbed and 2 HP is lost.
        int damage = Mathf.Max(0, value - owner.currentMDef);

        if (BuffManager.Instance?.HasBuff(owner.seatId, BuffType.Weak) == true)
        {
            damage *= 2;
        }

        if (damage > 0 && owner.currentShield.Value > 0)
        {
            int shieldAbsorb = Mathf.Min(damage, owner.currentShield.Value);
            owner.currentShield.Value -= shieldAbsorb;
            damage -= shieldAbsorb;
        }

        if (damage > 0)
        {
            owner.currentHealth.Value -= damage;
            EffectUtils.SyncHPShare(owner, -damage);
            if (owner.currentHealth.Value <= 0)
            {
                owner.currentHealth.Value = 0;
                GameEvents.TriggerDeath(owner);
            }
        }

        EffectUtils.SyncToCombatUnit(owner);
        owner.ShowSkillTip($"受到引燃效果，HP-{damage}（剩余{remainingTurns}回合）");

        // Always returns false, whether or not damage was dealt.
        return false;
    }
}
