/*
 * Asks the shared deck to draw two cards for the caster's client, raises temporary attack by one,
 * then syncs the combat unit and stats. The draw is skipped when no deck manager exists.
 */
using UnityEngine;

/// <summary>
/// #40 带孝子 - 立即摸两张牌，攻击力+1
/// temporaryAtk在回合结束时重置
/// </summary>
public class DutifulSonEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // 立即摸两张牌
        if (SharedDeckManager.Instance != null)
            SharedDeckManager.Instance.RequestDrawCardForPlayer(caster.OwnerClientId, 2);

        // 攻击力+1（回合结束时重置）
        caster.temporaryAtk++;
        EffectUtils.SyncToCombatUnit(caster);
        caster.SyncCombatStatsToAll();

        caster.ShowSkillTip("带孝子！摸两张牌，攻击力+1");
    }
}
