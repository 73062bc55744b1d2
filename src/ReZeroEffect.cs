using UnityEngine;

/// <summary>
/// Re.0：
/// - 消耗自身全部法力+弃掉自身全部手牌
/// - 随机弃掉目标玩家（消耗法力数 - 2）张手牌
///
/// 参数说明：
/// - 消耗 = 全部法力 + 全部手牌
/// - 对手弃牌 = 消耗法力 - 2，随机弃手牌
/// </summary>
public class ReZeroEffect : ICardEffect
{
    /// <summary>
    /// Empties the caster's mana and temporary mana, then discards the caster's whole hand. It then
    /// randomly removes up to total mana minus 2 cards from the target's hand. Each removed card is
    /// announced to the target's clients and synced to the discard pile. Tips explain why no
    /// opponent cards were discarded when that happens.
    /// </summary>
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        Debug.Log($"[ReZeroEffect] Execute 开始: caster={caster?.seatId}, target={target?.seatId}");
        if (target == null) { Debug.LogWarning($"[ReZeroEffect] target is null, 退出"); return; }

        // 1. 消耗全部法力
        int totalMana = caster.currentMana.Value + caster.temporaryMana.Value;
        Debug.Log($"[ReZeroEffect] totalMana={totalMana}");
        // The mana is spent even if the later steps remove nothing from the target.
        caster.currentMana.Value = 0;
        caster.temporaryMana.Value = 0;

        // 2. 弃掉自己所有手牌
        Debug.Log($"[ReZeroEffect] DiscardAllHands 前: casterHandCount={caster.HandCards.Count}");
        caster.DiscardAllHands();
        Debug.Log($"[ReZeroEffect] DiscardAllHands 后");

        // 3. 弃掉对手 (消耗法力 - 2) 张牌
        int discardCount = totalMana - 2;
        // For example, 5 mana gives 3 discards. With 2 mana or fewer, the effect ends here and
        // only the caster loses anything.
        if (discardCount <= 0)
        {
            caster.ShowSkillTip($"Re.0！弃掉所有手牌（法力不足，无法弃对方牌）");
            return;
        }

        int targetHandCount = target.HandCards.Count;
        // Capped by the target's hand size. For example, 3 wanted with 1 card in hand gives 1.
        int actualDiscard = UnityEngine.Mathf.Min(discardCount, targetHandCount);
        Debug.Log($"[ReZeroEffect] targetHandCount={targetHandCount}, discardCount={actualDiscard}");
        if (actualDiscard <= 0)
        {
            caster.ShowSkillTip($"Re.0！弃掉所有手牌（{target.RoleName}没有手牌可弃）");
            return;
        }

        // 随机弃对手手牌
        for (int i = 0; i < actualDiscard; i++)
        {
            // Stops early if the hand empties during the loop.
            if (target.HandCards.Count == 0) break;
            int randomIndex = UnityEngine.Random.Range(0, target.HandCards.Count);
            var cardData = target.HandCards[randomIndex];
            Debug.Log($"[ReZeroEffect] 弃牌 {i + 1}/{actualDiscard}: randomIndex={randomIndex}, cardId={cardData.cardId}, targetHandCount={target.HandCards.Count}");
            target.RemoveCardFromHandByIndex(randomIndex);
            // The card id is read before removal so that it can be sent to both client
            // notifications.
            target.NotifyCardStolenClientRpc(cardData.cardId);
            target.SyncDiscardPileClientRpc(cardData.cardId);
        }

        caster.ShowSkillTip($"Re.0！消耗所有法力，弃掉{target.RoleName}的{actualDiscard}张手牌");
        Debug.Log($"[ReZeroEffect] Execute 完成");
    }
}
