/*
 * Passive that gives its owner a full 10-point shield capped at 10, colors it on clients, and
 * applies a TaoHuaBloodthirsty buff once, on the owner's first turn start. The shield change
 * callback clamps any value above 10 back to 10 and keeps passiveShield equal to the current
 * shield.
 */
using UnityEngine;

public class DeathWangFeiPassive : PassiveSkill
{
    private const int MaxShield = 10;
    private const int InitialShield = 10;
    /// <summary>
    /// Set on the first owner turn so the buff is applied once per passive instance. It is not
    /// reset, including on deactivation.
    /// </summary>
    private bool buffApplied = false;

    public DeathWangFeiPassive(NetworkPlayer owner) : base(owner) { }

    public override void OnActivate()
    {
        Owner.passiveShield = InitialShield;
        Owner.currentShield.Value = InitialShield;
        Owner.shieldCasterSeatId = Owner.seatId;
        Owner.maxTotalShield = MaxShield;

        Owner.SyncShieldColorClientRpc(Owner.seatId, 1f, 0f, 0f);

        Owner.currentShield.OnValueChanged += OnShieldValueChanged;
        GameEvents.OnTurnStart += OnTurnStart;

        EffectUtils.SyncToCombatUnit(Owner);
    }

    public override void OnDeactivate()
    {
        Owner.maxTotalShield = 0;
        Owner.currentShield.OnValueChanged -= OnShieldValueChanged;
        GameEvents.OnTurnStart -= OnTurnStart;
    }

    private void OnTurnStart(NetworkPlayer player)
    {
        if (player != Owner) return;
        if (buffApplied) return;
        buffApplied = true;
        BuffManager.Instance?.ApplyBuff(Owner.seatId, BuffType.TaoHuaBloodthirsty, 1, 999, 0, 0);
    }

    private void OnShieldValueChanged(int oldValue, int newValue)
    {
        if (newValue > MaxShield)
        {
            Owner.currentShield.Value = MaxShield;
            return;
        }
        Owner.passiveShield = Owner.currentShield.Value;
    }
}
