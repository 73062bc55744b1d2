/// <summary>
/// Heals the target by card heal plus caster AP, capped at missing HP, then adds the card's dp as
/// shield.
/// </summary>
public class YingHuaEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;
        int heal = UnityEngine.Mathf.Min(card.heal + caster.currentAp, target.maxHealth.Value - target.currentHealth.Value);
        target.currentHealth.Value += heal;
        // Healing is recorded and shared only if positive. The shield is still added when the
        // target is at full HP.
        if (heal > 0)
        {
            EffectUtils.RecordHealing(target.networkSeatId.Value, heal);
            EffectUtils.SyncHPShare(target, heal);
        }
        target.currentShield.Value += card.dp;
        EffectUtils.SyncToCombatUnit(target);
        caster.ShowSkillTip($"樱花！{target.RoleName} HP+{heal}，护盾+{card.dp}");
    }
}
