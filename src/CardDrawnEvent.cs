// 卡牌抽取事件 - 针对具体目标玩家
public class CardDrawnEvent
{
    public NetworkCardData CardData { get; private set; }
    /// <summary>
    /// Seat of the player the drawn card is meant for; only the constructor sets it.
    /// </summary>
    public int TargetSeatId { get; private set; }

    public CardDrawnEvent(NetworkCardData cardData, int targetSeatId)
    {
        CardData = cardData;
        TargetSeatId = targetSeatId;
    }
}
