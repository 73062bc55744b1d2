/*
 * Moves one random card from the target's hand to the caster's hand. The card is removed by index
 * and the target's client is told to drop it; the caster gets the card, its UI card and a steal
 * animation; a tip then names the card. An empty hand only shows a tip.
 */
using UnityEngine;

/// <summary>
/// #57 别天神（别那殿贼）
/// 目标随机偷取1张手牌，立即加入己方手牌
/// </summary>
public class BieTianShenEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        if (target.HandCards.Count == 0)
        {
            caster.ShowSkillTip("目标没有手牌");
            return;
        }

        // 随机选一张手牌
        int randomIndex = Random.Range(0, target.HandCards.Count);
        // Random.Range with int bounds excludes the upper bound, so the index stays inside the
        // hand. The card is read before removal so it is still held afterwards.
        NetworkCardData stolenCard = target.HandCards[randomIndex];

        // 从目标手牌中移除
        target.RemoveCardFromHandByIndex(randomIndex);

        // 通知目标移除UI卡牌
        target.NotifyCardStolenClientRpc(stolenCard.cardId);

        // 加入己方手牌
        caster.AddCardToHandDirectly(stolenCard);

        // 通知施法者添加UI卡牌
        caster.AddStolenCardUIClientRpc(stolenCard.cardId);

        // 播放偷卡动画（目标牌库→施法者牌库）
        caster.NotifyStealAnimClientRpc(target.seatId, caster.seatId);

        var cardData = DeckManager.Instance?.GetCardDataById(stolenCard.cardId);
        string cardName = cardData != null ? cardData.cardName : $"卡牌{stolenCard.cardId}";
        caster.ShowSkillTip($"别天神！偷取了{target.RoleName}的【{cardName}】");
    }
}
