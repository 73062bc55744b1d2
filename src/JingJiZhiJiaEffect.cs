/*
 * Gives the caster a Thorn buff. EffectUtils reflects from it whenever a hit from a known caster
 * reaches the holder's health.
 */
using UnityEngine;

/// <summary>
/// 第49卡 - 荆棘之甲
/// 费用：16 | 本回合每次受伤反弹1点魔法伤害
/// </summary>
public class JingJiZhiJiaEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // 施法者本回合荆棘反弹
        BuffManager.Instance?.ApplyBuff(
            caster.seatId,
            BuffType.Thorn,
            1,
            0,
            0,
            0
        );
        
        caster.ShowSkillTip("荆棘之甲！本回合每次受伤反弹1点魔法伤害");
    }
}
