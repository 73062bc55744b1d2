/// <summary>
/// Puts a one-turn Burning buff on the target, with the caster's seat as its source, then shows a
/// tip.
/// </summary>
public class TianZhaoEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;
        BuffManager.Instance?.ApplyBuff(target.seatId, BuffType.Burning, 1, 1, caster.seatId, 0, 0);
        caster.ShowSkillTip("天照！目标进入灼烧状态");
    }
}
