/// <summary>
/// Asks the shared deck to deal one card to every player in order, passing the caster's network
/// seat. The tip shows even when no deck manager exists.
/// </summary>
public class YangLingShengXiEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (caster == null) return;

        if (SharedDeckManager.Instance != null)
        {
            SharedDeckManager.Instance.RequestDrawForAllInOrder(caster.networkSeatId.Value);
        }
        caster.ShowSkillTip("羊灵生息！所有人摸1张牌");
    }
}
