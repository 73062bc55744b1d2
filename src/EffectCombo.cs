/*
 * Holds the combo forms of cards 4 and 10, which EffectRegistry stores apart from the base
 * effects. One hits every enemy for three plus attack minus that enemy's defense, floored at 0.
 * The other deals three plus attack as true damage to one target.
 */
using UnityEngine;

/// <summary>
/// #04 螺旋丸 - combo版（前置：释放震地）
/// 效果：全体敌人造成 3+AD-DP 物理伤害
/// </summary>
public class ComboRasenganEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        var allEnemies = caster.GetAllEnemies();

        // The tip shows this pre-defense base, so an enemy's actual damage may be lower.
        int baseDamage = 3 + caster.currentAtk;

        caster.ShowSkillTip($"大玉螺旋丸！对所有敌人造成{baseDamage}点物理伤害");

        foreach (var enemy in allEnemies)
        {
            int damage = Mathf.Max(0, baseDamage - enemy.currentDef);
            EffectUtils.ApplyDamageToTarget(enemy, damage, false, caster.seatId);
        }
    }
}

/// <summary>
/// #10 双倍斩 - combo版（前置：释放侦探）
/// 效果：造成 3+AD 真实伤害
/// </summary>
public class ComboDoubleBladeSlashEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        int realDmg = 3 + caster.currentAtk;
        EffectUtils.ApplyDamageToTarget(target, realDmg, true, caster.seatId);

        caster.ShowSkillTip($"巨刃斩击！造成{realDmg}点真实伤害");
    }
}
