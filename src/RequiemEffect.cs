/*
 * Puts a RequiemChanting buff on the caster and a RequiemChanted buff on every enemy from
 * GetAllEnemies, then shows a tip.
 */
using UnityEngine;

/// <summary>
/// 安魂曲：施放者进入引导状态，所有敌方角色获得被引导状态
/// </summary>
public class RequiemEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        BuffManager.Instance?.ApplyBuff(caster.seatId, BuffType.RequiemChanting, -1, 1, 4, 0);

        foreach (var enemy in caster.GetAllEnemies())
        {
            BuffManager.Instance?.ApplyBuff(enemy.seatId, BuffType.RequiemChanted, 0, 1, 0, 0);
        }

        caster.ShowSkillTip($"安魂曲！引导中...");
    }
}
