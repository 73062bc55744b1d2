/*
 * Removes a fixed list of negative buff types from every ally that GetAllAllies returns. Each type
 * is checked before it is removed, and a tip is shown at the end.
 */
using UnityEngine;

/// <summary>
/// 魔女茶会：
/// - 解除己方所有消极效果（负面状态）
///
/// 参数说明：
/// - 无
/// </summary>
public class MoNvChaHuiEffect : ICardEffect
{
    /// <summary>
    /// These are the buff types treated as negative, including HPShare and the five Chanted states.
    /// Any type not listed here stays on allies.
    /// </summary>
    private readonly BuffType[] negativeBuffs = new BuffType[]
    {
        BuffType.Burn,
        BuffType.Burning,
        BuffType.Poison,
        BuffType.Stun,
        BuffType.Weak,
        BuffType.Confusion,
        BuffType.HPShare,
        BuffType.WuDingChanted,
        BuffType.YingHuangChanted,
        BuffType.RequiemChanted,
        BuffType.YanLv2Chanted,
        BuffType.YanLv3Chanted
    };

    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        var allies = caster.GetAllAllies();
        foreach (var ally in allies)
        {
            foreach (var buffType in negativeBuffs)
            {
                // The == true comparison turns a null BuffManager into false. Nothing is removed,
                // and the non-null RemoveBuff call below is never reached.
                if (BuffManager.Instance?.HasBuff(ally.seatId, buffType) == true)
                {
                    BuffManager.Instance.RemoveBuff(ally.seatId, buffType);
                }
            }
        }

        caster.ShowSkillTip("魔女茶会！解除己方所有负面效果");
    }
}
