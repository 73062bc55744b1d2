/*
 * Heals the caster by 20% of the target's current HP, rounded down and capped at the caster's
 * missing HP. It then deals that healed amount plus AP minus magic defense as magic damage.
 */
using UnityEngine;

/// <summary>
/// 暗影之镰：
/// - 偷取目标血量20%（向下取整）回复自身HP
/// - 然后用偷取量对目标造成法术伤害
///
/// 参数说明：
/// - 回复 = 目标当前HP × 20%（不超过自身已损失HP）
/// - 法术伤害 = 偷取量 + 施放者AP - 目标法防
/// </summary>
public class ShadowScytheEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // For example, a target at 17 HP gives 3. If the caster is missing only 1 HP, the cap
        // makes it 1, which also lowers the damage.
        int stolenHP = Mathf.Min(
            Mathf.FloorToInt(target.currentHealth.Value * 0.2f),
            caster.maxHealth.Value - caster.currentHealth.Value
        );

        caster.currentHealth.Value += stolenHP;
        EffectUtils.SyncToCombatUnit(caster);
        EffectUtils.RecordHealing(caster.seatId, stolenHP);
        EffectUtils.SyncHPShare(caster, stolenHP);

        int magicDmg = Mathf.Max(0, stolenHP + caster.currentAp - target.currentMDef);
        EffectUtils.ApplyMagicDamage(target, magicDmg, caster.seatId);

        caster.ShowSkillTip($"暗影之镰！回复{stolenHP}HP，造成{magicDmg}点法术伤害");
    }
}
