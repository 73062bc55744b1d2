/*
 * Requests 3 draws for the caster's client from SharedDeckManager. If that manager is absent,
 * nothing is drawn but the tip still shows.
 */
using UnityEngine;

/// <summary>
/// 双色球密码：施放者抽3张牌。
/// </summary>
public class ShuangSeQiuMiMaEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (caster == null) return;
        if (SharedDeckManager.Instance != null)
        {
            SharedDeckManager.Instance.RequestDrawCardForPlayer(caster.OwnerClientId, 3);
        }
        caster.ShowSkillTip("双色球密码！摸3张牌");
    }
}
