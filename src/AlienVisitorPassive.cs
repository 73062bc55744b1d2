/*
 * Passive skill with empty activate and deactivate hooks, so it subscribes to no events and
 * changes no owner state.
 */
using UnityEngine;

/// <summary>
/// 异乡来客被动：弃牌时可选择不弃，改为打出卡牌到弃牌堆（弃牌堆无法回收）
/// </summary>
public class AlienVisitorPassive : PassiveSkill
{
    public AlienVisitorPassive(NetworkPlayer owner) : base(owner) { }

    public override void OnActivate()
    {
    }

    public override void OnDeactivate()
    {
    }
}
