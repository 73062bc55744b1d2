/// <summary>
/// Acts on any target: teammates are healed and others take magic damage.
/// </summary>
public class XianDanEffect : ICardEffect, IValidatableTarget
{
    public bool IsValidTarget(NetworkPlayer caster, NetworkPlayer target)
    {
        // Always true, so any player passes target validation, including enemies.
        return true; // 仙丹可以对自己或队友使用
    }

    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        if (caster.teamId.Value == target.teamId.Value)
        {
            // The heal is capped at missing HP, so a full-health ally receives 0.
            int heal = UnityEngine.Mathf.Min(card.heal + caster.currentAp, target.maxHealth.Value - target.currentHealth.Value);
            target.currentHealth.Value += heal;
            // The heal is recorded and shared only when some HP was actually restored. The combat
            // unit is synced in every case.
            if (heal > 0)
            {
                EffectUtils.RecordHealing(target.networkSeatId.Value, heal);
                EffectUtils.SyncHPShare(target, heal);
            }
            EffectUtils.SyncToCombatUnit(target);
            caster.ShowSkillTip($"仙丹！{target.RoleName} 回复 {heal} 点HP");
        }
        else
        {
            // Magic damage is the card's AP plus the caster's AP, minus the target's magic
            // defence, floored at zero.
            int damage = UnityEngine.Mathf.Max(0, card.ap + caster.currentAp - target.currentMDef);
            EffectUtils.ApplyMagicDamage(target, damage, caster.networkSeatId.Value);
            caster.ShowSkillTip($"仙丹！对{target.RoleName} 造成{damage}点法术伤害");
        }
    }
}
