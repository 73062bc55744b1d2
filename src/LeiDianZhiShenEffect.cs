/// <summary>
/// Returns early with no caster. Otherwise it applies a ThunderGod buff to the caster's seat,
/// skipped if BuffManager has no instance, then starts the cooldown and shows a tip.
/// </summary>
public class LeiDianZhiShenEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        if (caster == null) return;

        // 施放 ThunderGod 标签 Buff：下一回合开始时所有其他玩家受到1法术伤害
        BuffManager.Instance?.ApplyBuff(
            caster.seatId, BuffType.ThunderGod, 1, 1, 0, 0
        );

        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("雷电之神！下回合开始时敌方全体受法术伤害，自身HP+1");
    }
}
