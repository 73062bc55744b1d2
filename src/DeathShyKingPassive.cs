/*
 * Passive that starts its owner with 5 shield under a 7-point cap and turns surplus healing into
 * shield. Activation sets the shield fields, syncs the combat unit and the client shield color,
 * then hooks the shield variable's change callback and three game events. Deactivation zeroes
 * maxTotalShield and unhooks them but leaves the current shield as it is. The change callback
 * clamps the shield to 7 and mirrors it into passiveShield, so every path here that adds shield
 * relies on it for the cap. Attacks that land heal 1 HP, or add 1 shield at full HP, and any heal
 * aimed at the owner sends overflow HP into shield.
 */
using UnityEngine;

public class DeathShyKingPassive : PassiveSkill
{
    private const int MaxShield = 7;
    private const int InitialShield = 5;

    public DeathShyKingPassive(NetworkPlayer owner) : base(owner) { }

    public override void OnActivate()
    {
        Owner.passiveShield = InitialShield;
        Owner.currentShield.Value = InitialShield;
        Owner.shieldCasterSeatId = Owner.seatId;
        Owner.maxTotalShield = MaxShield;

        EffectUtils.SyncToCombatUnit(Owner);

        // The color is passed as RGB components 1, 0, 0, which is red.
        Owner.SyncShieldColorClientRpc(Owner.seatId, 1f, 0f, 0f);

        // The callback is subscribed after the initial value is assigned, so setting the shield to
        // 5 does not pass through the clamp.
        Owner.currentShield.OnValueChanged += OnShieldValueChanged;

        GameEvents.OnAttackLanded += OnAttackLanded;
        GameEvents.OnHeal += OnHeal;
        GameEvents.OnShieldAbsorbed += OnShieldAbsorbed;
    }

    public override void OnDeactivate()
    {
        Owner.maxTotalShield = 0;
        Owner.currentShield.OnValueChanged -= OnShieldValueChanged;
        GameEvents.OnAttackLanded -= OnAttackLanded;
        GameEvents.OnHeal -= OnHeal;
        GameEvents.OnShieldAbsorbed -= OnShieldAbsorbed;
    }

    /// <summary>
    /// 护盾值变化时自动应用上限限制（7点）
    /// </summary>
    private void OnShieldValueChanged(int oldValue, int newValue)
    {
        // Example: a shield of 6 that gains 3 reaches 9 and is reset to 7. The second callback,
        // with newValue 7, then copies 7 into passiveShield.
        if (newValue > MaxShield)
        {
            Owner.currentShield.Value = MaxShield;
            return; // 这会触发递归调用，newValue会变为MaxShield
        }
        // 同步passiveShield（方便其他系统读取）
        Owner.passiveShield = Owner.currentShield.Value;
    }

    /// <summary>
    /// 攻击击中任意敌人时，回复1点生命
    /// 如果回复导致生命值 > 最大生命值，则溢出部分转为护盾
    /// </summary>
    private void OnAttackLanded(NetworkPlayer caster)
    {
        // Only attacks by the owner count, and a dead owner gains nothing.
        if (caster != Owner) return;
        if (Owner.currentHealth.Value <= 0) return;

        // 生命值满了时直接给护盾，不回血
        if (Owner.currentHealth.Value >= Owner.maxHealth.Value)
        {
            // At full health the point goes to shield instead, and the change callback caps it at
            // 7.
            Owner.currentShield.Value += 1;
            Owner.shieldCasterSeatId = Owner.seatId;
            EffectUtils.SyncToCombatUnit(Owner);
            return;
        }

        // 先正常回复1点生命
        Owner.currentHealth.Value += 1;
        EffectUtils.SyncHPShare(Owner, 1);

        CheckOverflowToShield();
    }

    /// <summary>
    /// 通用回复事件 - 处理所有来源的回血，确保溢出部分转为护盾
    /// </summary>
    private void OnHeal(NetworkPlayer target, int amount)
    {
        // Overflow is computed from current health against max health, not from the amount passed
        // in.
        if (target != Owner) return;
        CheckOverflowToShield();
    }

    /// <summary>
    /// 护盾被吸收后同步passiveShield字段（护盾减少可能导致passiveShield未同步）
    /// </summary>
    private void OnShieldAbsorbed(NetworkPlayer target, int absorbed, int casterSeatId)
    {
        if (target != Owner) return;
        Owner.passiveShield = Owner.currentShield.Value;
    }

    /// <summary>
    /// 检查并处理生命值溢出转护盾
    /// </summary>
    private void CheckOverflowToShield()
    {
        // Example: max 10 and health 12 set health to 10 and add 2 shield, which the change
        // callback caps at 7 if the total goes over.
        if (Owner.currentHealth.Value > Owner.maxHealth.Value)
        {
            // 计算溢出的生命值
            int overflowHealth = Owner.currentHealth.Value - Owner.maxHealth.Value;

            // 生命值设为最大值
            Owner.currentHealth.Value = Owner.maxHealth.Value;

            // 溢出的生命值转为护盾
            Owner.currentShield.Value += overflowHealth;

            // 护盾来源设为自己
            Owner.shieldCasterSeatId = Owner.seatId;
            EffectUtils.SyncToCombatUnit(Owner);
        }
    }
}
