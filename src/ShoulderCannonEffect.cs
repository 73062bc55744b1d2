/*
 * Skill effect that puts card 7 on top of the shared deck, then requests one draw for the caster
 * and starts the cooldown.
 */
using UnityEngine;

/// <summary>
/// 肩炮：获得一张渡客
/// </summary>
public class ShoulderCannonEffect : ISkillEffect
{
    private const int PassengerCardId = 7;

    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // A missing deck manager or missing card data shows a tip and returns early, so the
        // cooldown is not spent.
        if (SharedDeckManager.Instance == null)
        {
            caster.ShowSkillTip("牌堆管理器未就绪！");
            return;
        }

        CardData passengerCard = SharedDeckManager.Instance.GetCardDataById(PassengerCardId);
        if (passengerCard == null)
        {
            caster.ShowSkillTip("找不到渡客卡牌！");
            return;
        }

        // The insert must come before the draw request for the draw to reach the inserted card.
        SharedDeckManager.Instance.InsertCardAtTop(passengerCard);
        SharedDeckManager.Instance.RequestDrawCardForPlayer(caster.OwnerClientId, 1);

        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("肩炮！获得一张渡客");
    }
}
