/*
 * Passive that counts the owner's damaging hits on living targets and raises a Veda buff by one
 * stack per hit, relabeling it and tinting it green from 2 stacks. On every third hit, if stacks
 * exist, it sets the stacks to 0, deals 1 extra damage to the same target, and resets the buff's
 * color and text. The isTriggering flag keeps that extra damage from re-entering this handler as a
 * new hit.
 */
using UnityEngine;

public class VedaPassive : PassiveSkill
{
    /// <summary>
    /// Counts hits for the lifetime of the passive and is not reset when stacks are consumed.
    /// </summary>
    private int hitCount = 0;
    private bool isTriggering = false;

    public VedaPassive(NetworkPlayer owner) : base(owner) { }

    public override void OnActivate()
    {
        GameEvents.OnDamageDealt += OnDamageDealt;
        Debug.Log($"[VedaPassive] 吠陀经激活，seat={Owner.seatId}");
    }

    public override void OnDeactivate()
    {
        GameEvents.OnDamageDealt -= OnDamageDealt;
    }

    private void OnDamageDealt(NetworkPlayer caster, NetworkPlayer target, int damage, DamageType type)
    {
        if (caster != Owner) return;
        // Dead targets and zero damage neither count as hits nor add stacks.
        if (target == null || target.currentHealth.Value <= 0) return;
        if (damage <= 0) return;
        if (isTriggering) return;

        hitCount++;

        // The stack count read back plus one is passed as the new count. Example: hits 1 to 3 pass
        // 1, 2 and 3, and the third hit then reads the stacks and consumes them.
        int currentBuffStacks = (BuffManager.Instance?.GetBuffStacks(Owner.seatId, BuffType.Veda) ?? 0) + 1;
        BuffManager.Instance?.ApplyBuff(Owner.seatId, BuffType.Veda, currentBuffStacks, 99, 0, 0);
        BuffManager.Instance?.UpdateBuffText(Owner.seatId, BuffType.Veda, $"吠陀经·{currentBuffStacks}");

        if (currentBuffStacks >= 2)
            BuffManager.Instance?.UpdateBuffColor(Owner.seatId, BuffType.Veda, new Color(0.3f, 1f, 0.3f));

        // hitCount is the total number of hits, so the trigger lands on hits 3, 6, 9 and so on.
        if (hitCount % 3 == 0)
        {
            int stacks = BuffManager.Instance?.GetBuffStacks(Owner.seatId, BuffType.Veda) ?? 0;
            if (stacks > 0)
            {
                BuffManager.Instance?.ApplyBuff(Owner.seatId, BuffType.Veda, 0, 99, 0, 0);
                isTriggering = true;
                EffectUtils.ApplyDamageToTarget(target, 1, false, Owner.seatId);
                isTriggering = false;
                BuffManager.Instance?.UpdateBuffColor(Owner.seatId, BuffType.Veda, Color.white);
                BuffManager.Instance?.UpdateBuffText(Owner.seatId, BuffType.Veda, "吠陀经");
                Owner.ShowSkillTip($"吠陀经！消耗{stacks}层，追加1点物理伤害");
                Debug.Log($"[VedaPassive] 吠陀经触发！seat={Owner.seatId}, 消耗{stacks}层");
            }
        }
    }
}
