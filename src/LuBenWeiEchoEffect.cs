/*
 * Gives the caster one stack of the Splash buff through BuffManager, then shows a skill tip. No
 * damage is dealt here.
 */
using UnityEngine;

/// <summary>
/// 【卢本伟的回声】「该死的学术垃圾」- 本回合自身的经典一拳攻击具有溅射效果
/// 每次攻击额外对1名其他敌方角色造成原本50%的伤害
/// 每人每回合仅受到一次溅射，神的（盖伦）躲避
/// 与连击系统兼容：连击次数增加时，每段都会触发溅射（如果目标本回合还没受到过溅射）
/// </summary>
public class LuBenWeiEchoEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // When BuffManager.Instance is null, no buff is applied, but the tip below still shows.
        BuffManager.Instance?.ApplyBuff(caster.seatId, BuffType.Splash, 1, 1, 0, 0);
        caster.ShowSkillTip("卢本伟的回声！本回合攻击溅射1个目标");
    }
}
