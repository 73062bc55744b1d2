/*
 * Raises the caster's temporary attack by one and puts a one-duration Unstoppable buff on the
 * caster's seat, then shows a tip and syncs combat stats.
 */
using UnityEngine;

/// <summary>
/// #45 八门遁甲·杜门（以逸待劳）
/// 攻击力+1，本回合免疫一切负面效果
/// </summary>
public class BaMenDunJiaDuMenEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        caster.temporaryAtk++;

        // 霸体BUFF：免疫一切负面效果，持续到回合结束(duration=1)
        BuffManager.Instance?.ApplyBuff(caster.seatId, BuffType.Unstoppable, 1, 0, 0, 0);

        caster.ShowSkillTip("八门遁甲·杜门！攻击力+1，霸体免疫负面");
        caster.SyncCombatStatsToAll();
    }
}
