/// <summary>
/// Deals magic damage to the target and heals the caster for the card's heal plus the caster's AP.
/// The heal is capped at the caster's missing HP, so with 4 + 3 = 7 and 5 HP missing, 5 is
/// restored. That heal is then synced, recorded and shared.
/// </summary>
public class TrojanHorseEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // 伤害
        int damage = UnityEngine.Mathf.Max(0, card.ap + caster.currentAp - target.currentMDef);
        EffectUtils.ApplyMagicDamage(target, damage, caster.seatId);

        // 回复
        int healAmount = UnityEngine.Mathf.Min(card.heal + caster.currentAp, caster.maxHealth.Value - caster.currentHealth.Value);
        caster.currentHealth.Value += healAmount;
        EffectUtils.SyncToCombatUnit(caster);
        EffectUtils.RecordHealing(caster.seatId, healAmount);
        EffectUtils.SyncHPShare(caster, healAmount);

        caster.ShowSkillTip($"木马！造成{damage}点法术伤害，回复{healAmount}点HP");
    }
}
