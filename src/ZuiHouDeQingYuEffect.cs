/// <summary>
/// Removes the target's normal shield and its shadow shield. The shadow shield becomes magic
/// damage.
/// </summary>
public class ZuiHouDeQingYuEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        int shield = target.currentShield.Value;
        int shadowShield = target.shadowShield;

        // With neither shield present, only the tip is shown and nothing changes.
        if (shield <= 0 && shadowShield <= 0)
        {
            caster.ShowSkillTip("目标没有护盾");
            return;
        }

        target.currentShield.Value = 0;

        if (shadowShield > 0)
        {
            // A shadow shield of 3 deals 6 damage. The damage is credited to the seat that cast
            // the shadow shield, not to this caster.
            int shadowDmg = shadowShield * 2;
            target.shadowShield = 0;
            EffectUtils.ApplyMagicDamage(target, shadowDmg, target.shadowShieldCasterSeatId);
            target.shadowShieldCasterSeatId = 0;
            // Clients are told that this seat's shadow shield is now 0.
            target.SyncShadowShieldClientRpc(target.networkSeatId.Value, 0);
        }

        EffectUtils.SyncToCombatUnit(target);
        // Shows the values captured before the shields were cleared.
        caster.ShowSkillTip($"最后的轻语！击碎了{target.RoleName}的{shield}点护盾 + {shadowShield}点影盾");
        target.ShowSkillTip("你的护盾被击碎了！");
    }
}
