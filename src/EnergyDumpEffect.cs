/*
 * Restores 2 plus the card's AP in mana, clamped to max mana. With AP 1 at 8 of 10 it ends at 10,
 * though the tip reports 3.
 */
using UnityEngine;

/// <summary>
/// 第46卡 - 能量倾泻
/// 费用：2 | 回复2+AP点能量
/// </summary>
public class EnergyDumpEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        int manaToRestore = 2 + card.ap;
        caster.currentMana.Value = Mathf.Min(caster.currentMana.Value + manaToRestore, caster.maxMana.Value);
        caster.ShowSkillTip($"能量倾泻！回复{manaToRestore}点能量");
    }
}
