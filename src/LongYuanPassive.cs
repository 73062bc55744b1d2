/*
 * Passive that raises the owner's hand size cap by one on activation and lowers it by one on
 * deactivation.
 */
using UnityEngine;

/// <summary>
/// 龙渊被动：手牌上限+1
/// </summary>
public class LongYuanPassive : PassiveSkill
{
    public LongYuanPassive(NetworkPlayer owner) : base(owner) { }

    public override void OnActivate()
    {
        // 手牌上限+1
        Owner.handSizeCap++;
        Debug.Log($"[LongYuanPassive] 手牌上限+1, 当前上限={Owner.handSizeCap}");
    }

    public override void OnDeactivate()
    {
        // 被动移除时，手牌上限-1
        Owner.handSizeCap--;
        Debug.Log($"[LongYuanPassive] 手牌上限-1, 当前上限={Owner.handSizeCap}");
    }
}
