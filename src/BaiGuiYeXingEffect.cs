/*
 * Lowers every player's temporary attack by one, syncing each player's combat unit and stats
 * inside the loop, then flags the caster so that all temporary attack is reset next turn.
 */
using UnityEngine;

/// <summary>
/// #51 百鬼夜行 - 所有玩家攻击力-1直到回合结束
/// </summary>
public class BaiGuiYeXingEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // 所有玩家temporaryAtk -1
        foreach (var player in NetworkPlayer.GetAllPlayers())
        {
            player.temporaryAtk--;
            EffectUtils.SyncToCombatUnit(player);
            player.SyncCombatStatsToAll();
        }

        // 设置标记，使其在下回合恢复
        caster.resetAllTempAtkNextTurn = true;

        caster.ShowSkillTip("百鬼夜行！所有人攻击力-1");
    }
}
