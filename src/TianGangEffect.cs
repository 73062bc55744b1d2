/*
 * Skill effect that tells the caster's client to enter multi-select discard mode. It starts no
 * cooldown here.
 */
using UnityEngine;

/// <summary>
/// 天罡：进入多选弃牌模式
/// </summary>
public class TianGangEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        caster.EnterMultiSelectDiscardModeClientRpc();
        caster.ShowSkillTip("天罡！选择要弃掉的手牌");
    }
}
