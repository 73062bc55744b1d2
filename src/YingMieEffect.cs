/*
 * Skill effect that zeroes the target's regular, passive and shadow shields, then deals magic
 * damage equal to twice the old shadow shield, credited to the shadow shield's caster seat.
 */
using UnityEngine;

/// <summary>
/// 影灭：破碎。移除目标护盾与影盾，按原影盾值的两倍造成魔法伤害
/// </summary>
public class YingMieEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // A missing or dead target is skipped entirely, including the cooldown.
        if (target == null || target.currentHealth.Value <= 0) return;

        // 记录破碎前的护盾值
        int shieldBefore = target.currentShield.Value;
        // Both values are read before zeroing because the tip and the damage need them.
        int shadowBefore = target.shadowShield;

        // 破碎：护盾与影盾归零
        target.currentShield.Value = 0;
        target.passiveShield = 0;
        target.shadowShield = 0;

        // 破碎后按原影盾值的两倍造成魔法伤害
        int shadowDamage = shadowBefore * 2;
        if (shadowDamage > 0)
        {
            // Damage runs after the shields are zeroed, and the caster seat is read here before it
            // is cleared below.
            EffectUtils.ApplyMagicDamage(target, shadowDamage, target.shadowShieldCasterSeatId);
            caster.ShowSkillTip($"影灭！破除{target.RoleName} {shieldBefore}点护盾 + {shadowBefore}点影盾（破碎{shadowDamage}伤害）");
        }
        else
        {
            caster.ShowSkillTip($"影灭！破除{target.RoleName} {shieldBefore}点护盾");
        }

        // 清除影盾
        target.shadowShieldCasterSeatId = 0;
        EffectUtils.SyncToCombatUnit(target);
        target.SyncShadowShieldClientRpc(target.networkSeatId.Value, 0);

        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
    }
}
