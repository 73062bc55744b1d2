/*
 * Draws one card for the caster, adds the card's dp to the caster's shield and marks the caster as
 * that shield's source, then heals by heal plus AP capped at missing HP. The heal is recorded and
 * shared only when positive, and the caster is synced at the end.
 */
using UnityEngine;

/// <summary>
/// #46 阿拉丁神灯 - 摸一张牌，护盾+HP
/// </summary>
public class ALaDingShenDengEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // 摸一张牌
        if (SharedDeckManager.Instance != null)
            SharedDeckManager.Instance.RequestDrawCardForPlayer(caster.OwnerClientId, 1);

        // 获得护盾（使用卡牌的dp字段，与游戏中护盾的实际意义一致）
        if (card.dp > 0)
        {
            caster.currentShield.Value += card.dp;
            caster.shieldCasterSeatId = caster.seatId;
        }

        // 回复HP
        int healAmount = Mathf.Min(card.heal + caster.currentAp, caster.maxHealth.Value - caster.currentHealth.Value);
        // Example: heal 2 and AP 1 at 18 of 20 HP gives min(3, 2) = 2.
        caster.currentHealth.Value += healAmount;
        if (healAmount > 0)
        {
            EffectUtils.RecordHealing(caster.seatId, healAmount);
            EffectUtils.SyncHPShare(caster, healAmount);
        }

        caster.ShowSkillTip($"阿拉丁神灯！摸牌+护盾{card.dp}+回复{healAmount}HP");
        EffectUtils.SyncToCombatUnit(caster);
    }
}
