/*
 * Adds 1 temporary attack to each ally that GetAllAllies returns, with no health check, then
 * pushes the stats to the combat unit and all clients.
 */
using UnityEngine;

/// <summary>
/// 第48卡 - （被动）狂风之力
/// 费用：46 | 本回合己方单位攻击力+1
/// </summary>
public class KuangFengZhiLiEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // 遍历己方所有玩家，每人攻击力+1
        foreach (var ally in caster.GetAllAllies())
        {
            // Repeated plays stack, one point each.
            ally.temporaryAtk = ally.temporaryAtk + 1;
            EffectUtils.SyncToCombatUnit(ally);
            ally.SyncCombatStatsToAll();
        }
        
        caster.ShowSkillTip("狂风之力！己方所有单位攻击力+1");
    }
}
