/*
 * Applies one Bloodthirsty stack to the caster through BuffManager and changes no health here.
 */
using UnityEngine;

/// <summary>
/// 第51卡 - （出牌）渴血战斧
/// 费用：36 | 本回合攻击100%吸血
/// </summary>
public class KeXueZhanFuEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // 施法者本回合渴血
        BuffManager.Instance?.ApplyBuff(
            caster.seatId,
            BuffType.Bloodthirsty,
            1,       // (+1渴血) — 渴血为类型级别的吸血标记
            0,
            0,
            0
        );
        
        caster.ShowSkillTip("渴血战斧！本回合攻击100%吸血");
    }
}
