/// <summary>
/// Deals magic damage to every living enemy, each reduced by that enemy's own magic defence. It
/// then heals the caster, capped at missing HP.
/// </summary>
public class YuHuBingEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // 全体敌人造成伤害
        var enemies = caster.GetAllEnemies();
        // Only the first living enemy's damage is kept for the tip. Enemies with higher or lower
        // magic defence may take a different amount.
        int firstDamage = 0;
        bool first = true;
        foreach (var enemy in enemies)
        {
            if (enemy.currentHealth.Value > 0)
            {
                int damage = UnityEngine.Mathf.Max(0, card.ap + caster.currentAp - enemy.currentMDef);
                EffectUtils.ApplyMagicDamage(enemy, damage, caster.seatId);
                if (first) { firstDamage = damage; first = false; }
            }
        }

        // 自身回复
        int heal = UnityEngine.Mathf.Min(card.heal + caster.currentAp, caster.maxHealth.Value - caster.currentHealth.Value);
        // The heal is applied, synced, recorded and shared in this order, even when it is zero.
        caster.currentHealth.Value += heal;
        EffectUtils.SyncToCombatUnit(caster);
        EffectUtils.RecordHealing(caster.seatId, heal);
        EffectUtils.SyncHPShare(caster, heal);

        caster.ShowSkillTip($"玉壶冰！对全体造成{firstDamage}点法术伤害，回复{heal}点HP");
    }
}
