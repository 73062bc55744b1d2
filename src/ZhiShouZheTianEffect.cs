/// <summary>
/// Asks the shared deck to draw 2 cards for the caster's owning client. The tip shows even when no
/// deck manager exists.
/// </summary>
public class ZhiShouZheTianEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (caster == null) return;

        if (SharedDeckManager.Instance != null)
        {
            SharedDeckManager.Instance.RequestDrawCardForPlayer(caster.OwnerClientId, 2);
        }
        caster.ShowSkillTip("只手遮天！摸2张牌");
    }
}
