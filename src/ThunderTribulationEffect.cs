/*
 * Deals physical damage to each enemy, reduced by that enemy's defense, plus 1 true damage to any
 * transformed enemy. It builds a tip that lists every amount.
 */
using UnityEngine;

/// <summary>
/// 【雷劫】「地界坎」- 对敌方所有角色造成(1-6)攻击力的物理伤害
/// 若目标处于变身状态，额外造成1点真实伤害
/// 
/// 实现逻辑概述：
/// 1. 遍历所有敌方玩家
/// 2. 每人造成 (1-d) + 施放者攻击力 的物理伤害
/// 3. 在技能提示中统一显示合并的伤害公式
/// </summary>
public class ThunderTribulationEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        var enemies = caster.GetAllEnemies();
        bool isFirst = true;
        string formula = "雷劫！";

        foreach (var enemy in enemies)
        {
            int dmg = Mathf.Max(0, card.ad + caster.currentAtk - enemy.currentDef);
            EffectUtils.ApplyDamageToTarget(enemy, dmg, false, caster.seatId);
            // For example, two enemies taking 2 and 0, with the second one transformed, give
            // 雷劫！2+0+1真实.
            formula += isFirst ? $"{dmg}" : $"+{dmg}";
            isFirst = false;

            if (enemy.isTransformed)
            {
                EffectUtils.ApplyDamageToTarget(enemy, 1, true, caster.seatId);
                formula += "+1真实";
            }
        }

        caster.ShowSkillTip(formula);
    }
}
