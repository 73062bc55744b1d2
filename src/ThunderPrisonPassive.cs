/*
 * While active, sets the owner's thunder-prison flag and listens for two global events. Damage the
 * owner deals while isProcessingThunderTribulation is set gets one extra point of damage. Playing
 * card id 6 heals the owner by one when it is below max health.
 */
using UnityEngine;

public class ThunderPrisonPassive : PassiveSkill
{
    public ThunderPrisonPassive(NetworkPlayer owner) : base(owner) { }

    public override void OnActivate()
    {
        Owner.thunderPrisonActive = true;
        GameEvents.OnDamageDealt += OnDamageDealt;
        GameEvents.OnCardPlayed += OnCardPlayed;
        Debug.Log($"[ThunderPrisonPassive] 万雷天牢引激活，seat={Owner.seatId}");
    }

    public override void OnDeactivate()
    {
        Owner.thunderPrisonActive = false;
        GameEvents.OnDamageDealt -= OnDamageDealt;
        GameEvents.OnCardPlayed -= OnCardPlayed;
    }

    private void OnDamageDealt(NetworkPlayer caster, NetworkPlayer target, int damage, DamageType type)
    {
        if (caster != Owner) return;
        if (target == null || target.currentHealth.Value <= 0) return;
        if (damage <= 0) return;
        if (!Owner.isProcessingThunderTribulation) return;

        // Clearing the flag during the bonus hit means any OnDamageDealt raised by that hit
        // returns at the check above, so each qualifying hit adds one point instead of a chain.
        // The flag is restored afterward.
        Owner.isProcessingThunderTribulation = false; // 追加伤害本身不再触发追加
        EffectUtils.ApplyDamageToTarget(target, 1, false, Owner.seatId);
        Owner.isProcessingThunderTribulation = true;
        Debug.Log($"[ThunderPrisonPassive] 万雷天牢引追加1点物理伤害，目标={target.seatId}");
    }

    private void OnCardPlayed(NetworkPlayer caster, NetworkCardData card, NetworkPlayer target)
    {
        if (caster != Owner) return;

        if (card.cardId == 6) // 雷劫卡片
        {
            // At full health the heal and tip are skipped, but the log line still runs.
            if (Owner.currentHealth.Value < Owner.maxHealth.Value)
            {
                Owner.currentHealth.Value += 1;
                EffectUtils.SyncHPShare(Owner, 1);
                EffectUtils.SyncToCombatUnit(Owner);

                Owner.ShowSkillTip("万雷天牢引！使用雷劫，HP+1");
            }
            Debug.Log($"[ThunderPrisonPassive] 使用雷劫，自身HP+1，seat={Owner.seatId}");
        }
    }
}
