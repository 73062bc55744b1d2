/*
 * Deals physical damage to every enemy, each reduced by that enemy's own defense. It then removes
 * any of five Chanted buffs from the caster. The tip reports only the first enemy's damage.
 */
using UnityEngine;

/// <summary>
/// 【回天】「这是自诩神族中的甩神P」- 对所有敌方角色造成其攻击力的物理伤害，解除被引导效果
/// 
/// 伤害公式：
///   1. 对每个敌方目标造成 (1-d) + 攻击力 的物理伤害（类似螺旋丸）
///   2. 解除施放者身上所有被引导的状态
/// </summary>
public class ReturnToHeavenEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        var enemies = caster.GetAllEnemies();
        // Keeps only the first enemy's damage for the tip. With no enemies it stays 0.
        int firstDamage = 0;
        bool isFirst = true;

        foreach (var enemy in enemies)
        {
            // 公式：(1-d) + 攻击力，物理伤害
            int dmg = UnityEngine.Mathf.Max(0, card.ad + caster.currentAtk - enemy.currentDef);
            EffectUtils.ApplyDamageToTarget(enemy, dmg, false, caster.seatId);
            if (isFirst)
            {
                firstDamage = dmg;
                isFirst = false;
            }
        }

        // 解除所有被引导效果
        bool hasRemovedChant = false;
        BuffType[] chantedBuffTypes = new BuffType[]
        {
            BuffType.WuDingChanted,
            BuffType.YingHuangChanted,
            BuffType.RequiemChanted,
            BuffType.YanLv2Chanted,
            BuffType.YanLv3Chanted
        };

        foreach (var buffType in chantedBuffTypes)
        {
            // Each type is checked separately, so every Chanted buff on the caster is removed. A
            // null BuffManager removes nothing.
            if (BuffManager.Instance?.HasBuff(caster.seatId, buffType) == true)
            {
                BuffManager.Instance.RemoveBuff(caster.seatId, buffType);
                hasRemovedChant = true;
            }
        }

        // The tip mentions removal only when at least one Chanted buff was found.
        if (hasRemovedChant)
        {
            caster.ShowSkillTip($"回天！造成{firstDamage}点物理伤害，解除被引导效果");
        }
        else
        {
            caster.ShowSkillTip($"回天！造成{firstDamage}点物理伤害");
        }

    }
}
