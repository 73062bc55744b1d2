/*
 * Applies HPShare to every player, with the caster's seat as the source. It then sets a flag on
 * the caster so that all sharing is reset next turn.
 */
using UnityEngine;

/// <summary>
/// 平行宇宙：所有玩家的角色HP连接以分担伤害（使用后立即为所有玩家施加HPShare状态，下一回合自动重置）。
/// </summary>
public class PingXingYuZhouEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        foreach (var player in NetworkPlayer.GetAllPlayers())
        {
            BuffManager.Instance?.ApplyBuff(player.seatId, BuffType.HPShare, 1, 0, caster.seatId, 0, 0);
        }
        // The reset request is stored only on the caster.
        caster.resetAllHPShareNextTurn = true;
        caster.ShowSkillTip("平行宇宙！所有玩家HP已连接");
    }
}
