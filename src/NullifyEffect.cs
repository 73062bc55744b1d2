/*
 * Tells TurnManager that the caster's client played a counter, then shows a tip.
 */
using UnityEngine;

public class NullifyEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        TurnManager.Instance?.OnCounterPlayed(caster.OwnerClientId);
        caster.ShowSkillTip("无懈可鸡！对方功能牌无效");
    }
}
