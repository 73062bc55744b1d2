/*
 * Adds the card's cost to the caster's nextTurnManaBonus, logs the running total, and shows it in
 * a tip. For example, two cost-3 plays give +6.
 */
using UnityEngine;

/// <summary>
/// 抓住未来：
/// - 施放者下一回合能量上限额外+X（X = 卡牌费用）
/// </summary>
public class SeizeTheFutureEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // 直接累加，支持多张牌叠加
        caster.nextTurnManaBonus += card.cost;

        Debug.Log($"[SeizeTheFuture] 施法者seatId={caster.seatId}, cost={card.cost}, nextTurnManaBonus={caster.nextTurnManaBonus}");
        caster.ShowSkillTip($"抓住未来！下回合能量上限+{card.cost}（累计+{caster.nextTurnManaBonus}）");
    }
}
