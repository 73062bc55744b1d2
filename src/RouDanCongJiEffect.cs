/*
 * Deals one physical hit to the target, then breaks its chanting. For each Chanting buff the
 * target holds, that buff is removed, and the matching Chanted buff is removed from every spawned
 * object that has a NetworkPlayer. The damage lands whether or not any chant was broken.
 */
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// 【肉蛋葱鸡】「马杀鸡~马杀鸡~」- 对1名敌方角色造成(1-d)攻击力的物理伤害，打断其引导行为
///
/// 实现逻辑概述：
/// 1. 对目标造成 (1-d) + 施放者攻击力 的物理伤害
/// 2. 移除目标所有引导 Buff（WuDingChanting, YingHuangChanting 等），使其引导行为无法完成
/// 3. 移除所有玩家身上对应的被引导状态（WuDingChanted 等）
///
/// - 如果目标没有引导 Buff，肉蛋葱鸡仍然造成伤害
/// </summary>
public class RouDanCongJiEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // card.ad plus caster attack minus target defense, floored at zero. It is computed before
        // any buff changes.
        int rolledAd = Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);

        // ==================== 阶段一：造成伤害 ====================
        EffectUtils.ApplyDamageToTarget(target, rolledAd, false, caster.seatId);

        // ==================== 阶段二：打断引导 ====================
        BuffType[] chantingBuffTypes = new BuffType[]
        {
            BuffType.WuDingChanting,
            BuffType.YingHuangChanting,
            BuffType.RequiemChanting,
            BuffType.YanLv2Chanting,
            BuffType.YanLv3Chanting
        };

        // Index-aligned with chantingBuffTypes: entry i is the Chanted state paired with Chanting
        // entry i. Both arrays must stay in the same order.
        BuffType[] chantedBuffTypes = new BuffType[]
        {
            BuffType.WuDingChanted,
            BuffType.YingHuangChanted,
            BuffType.RequiemChanted,
            BuffType.YanLv2Chanted,
            BuffType.YanLv3Chanted
        };

        bool hasRemovedChant = false;
        for (int i = 0; i < chantingBuffTypes.Length; i++)
        {
            // A null BuffManager yields false here, so removal and the non-null calls inside are
            // skipped.
            if (BuffManager.Instance?.HasBuff(target.seatId, chantingBuffTypes[i]) == true)
            {
                // 移除目标的 Chanting Buff
                BuffManager.Instance.RemoveBuff(target.seatId, chantingBuffTypes[i]);
                // 遍历所有玩家，删除对应的 Chanted Buff
                foreach (var obj in Unity.Netcode.NetworkManager.Singleton.SpawnManager.SpawnedObjectsList)
                {
                    // Objects without a NetworkPlayer component are skipped. The matching Chanted
                    // buff is removed from every player that has it, not only from the players
                    // this chant aimed at.
                    var player = obj.GetComponent<NetworkPlayer>();
                    if (player != null && BuffManager.Instance.HasBuff(player.seatId, chantedBuffTypes[i]))
                    {
                        BuffManager.Instance.RemoveBuff(player.seatId, chantedBuffTypes[i]);
                    }
                }
                hasRemovedChant = true;
            }
        }

        if (hasRemovedChant)
        {
            caster.ShowSkillTip($"肉蛋葱鸡！造成{rolledAd}点物理伤害，打断引导");
        }
        else
        {
            caster.ShowSkillTip($"肉蛋葱鸡！造成{rolledAd}点物理伤害");
        }
    }
}
