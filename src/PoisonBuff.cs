/*
 * Damage-over-time buff that ticks in TryExecute. Each tick deals its full value with no defense
 * applied, doubled under Weak, and the shield absorbs it first. A Block buff on the owner cancels
 * that tick and is removed.
 */
using UnityEngine;

public class PoisonBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
        TickDown();
    }

    public override bool TryExecute(NetworkPlayer owner)
    {
        // Only a negative count skips the tick, so the tick that reaches zero still deals damage.
        if (remainingTurns < 0) return false;

        if (BuffManager.Instance?.HasBuff(owner.seatId, BuffType.Block) == true)
        {
            BuffManager.Instance.RemoveBuff(owner.seatId, BuffType.Block);
            owner.ShowSkillTip($"格挡！中毒被抵御");
            EffectUtils.SyncToCombatUnit(owner);
            return false;
        }

        // E.g. value 3 under Weak becomes 6; 2 shield absorbs 2, so 4 HP is lost and the HP share
        // sync receives -4.
        int damage = value;

        if (BuffManager.Instance?.HasBuff(owner.seatId, BuffType.Weak) == true)
        {
            damage *= 2;
        }

        if (owner.currentShield.Value > 0)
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
                // HP is clamped to zero before the death event fires.
                owner.currentHealth.Value = 0;
                GameEvents.TriggerDeath(owner);
            }
        }

        EffectUtils.SyncToCombatUnit(owner);
        owner.ShowSkillTip($"受到中毒效果，HP-{damage}（剩余{remainingTurns}回合）");
        Debug.Log($"[PoisonBuff] 中毒伤害: {damage}, 剩余回合: {remainingTurns}, HP: {owner.currentHealth.Value}");

        // Always returns false, whether or not damage was dealt.
        return false;
    }

    public override void OnApplied(NetworkPlayer owner)
    {
        Debug.Log($"[PoisonBuff] 中毒生效: 每回合{value}伤害");
    }
}
