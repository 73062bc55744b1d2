/*
 * Forces every chant aimed at a target to resolve early. Execute repeatedly scans the target's
 * Chanted buffs and maps each one to its Chanting type. It then finds a player holding that
 * Chanting buff whose value is the target's seat or -1, and calls ExecuteImmediately with that
 * player as the caster. IsValidTarget checks the combat unit's hasChanted flag, while ValidatePlay
 * uses the same Chanted scan that Execute uses.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 【丝碧夺】「喜欢吗？喜欢就多看看」- 解除任意被引导角色的引导状态，并立即解决该引导效果
/// 
/// 实现逻辑：
/// 1. 目标验证：必须选定一个带有 Chanted Buff（WuDing/YingHuang/Requiem/YanLv2/YanLv3）的目标角色
/// 2. 反查引导源：根据目标的 Chanted Buff 类型得到对应的 Chanting Buff 类型，
///    在所有玩家中查找 value 指向该目标（或为 -1）的 Chanting Buff
/// 3. 调用该 ChantingBuff 的 ExecuteImmediately 方法，传入其施放者，立即结算引导效果
/// 4. 重复以上步骤，直到目标没有 Chanted Buff 或无法再解决
/// </summary>
public class SiBiDuoEffect : ICardEffect, IValidatableTarget, IPlayValidation
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        int targetSeatId = target.networkSeatId.Value;
        // Counts ExecuteImmediately calls for the final tip.
        int totalResolved = 0;

        // 循环解决所有 Chanted Buff（目标可能同时被多人引导）
        while (true)
        {
            // Rescanned on every pass, because resolving one chant can change the target's buffs.
            var chantedBuffs = FindAllChantedBuffs(targetSeatId);
            if (chantedBuffs.Count == 0) break;

            bool resolvedAny = false;
            foreach (var chantedBuffType in chantedBuffs)
            {
                var chantingBuffType = ChantingBuff.GetChantingTypeForChanted(chantedBuffType);

                // 从所有玩家中找到实际施放者
                foreach (var player in NetworkPlayer.GetAllPlayers())
                {
                    foreach (var buff in BuffManager.Instance.GetBuffs(player.seatId))
                    {
                        if (buff.buffType != chantingBuffType) continue;
                        var chantingBuff = buff as ChantingBuff;
                        if (chantingBuff == null) continue;

                        // 检查该 Buff 的 value 是否指向本目标（或 -1 表示不验证）
                        if (chantingBuff.value != targetSeatId && chantingBuff.value != -1) continue;

                        if (player == null) continue;

                        // Only one chant is resolved per pass. The breaks below exit every loop,
                        // and the outer while then rescans.
                        chantingBuff.ExecuteImmediately(player);
                        totalResolved++;
                        resolvedAny = true;
                        break;
                    }
                    if (resolvedAny) break;
                }
                if (resolvedAny) break;
            }

            // Ends the loop when a pass finds Chanted buffs but no player holds a matching
            // Chanting buff.
            if (!resolvedAny) break;
        }

        if (totalResolved > 0)
        {
            caster.ShowSkillTip($"丝碧夺！立即触发了{totalResolved}个引导效果");
        }
        else
        {
            caster.ShowSkillTip($"目标没有被引导效果");
        }
    }

    public bool IsValidTarget(NetworkPlayer caster, NetworkPlayer target)
    {
        // Reads CombatUnit.hasChanted, not the buff list that ValidatePlay checks.
        var targetUnit = CombatUnit.GetBySeatId(target.networkSeatId.Value);
        return targetUnit != null && targetUnit.hasChanted;
    }

    /// <summary>
    /// Returns an error message, or null when the target has at least one Chanted buff.
    /// </summary>
    public string ValidatePlay(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null)
            return "需要选择一个被引导的目标";

        int targetSeatId = target.networkSeatId.Value;
        var chantedBuffs = FindAllChantedBuffs(targetSeatId);
        Debug.Log($"[SiBiDuo] ValidatePlay: targetSeat={targetSeatId}, chantedCount={chantedBuffs.Count}, targetName={target.RoleName}");

        if (chantedBuffs.Count == 0)
            return "目标没有被引导效果";

        return null;
    }

    /// <summary>
    /// 从指定座位的 Buff 列表中找出所有 Chanted Buff。
    /// 支持目标被多个角色同时引导的情况。
    /// </summary>
    private List<BuffType> FindAllChantedBuffs(int seatId)
    {
        // Adds one entry per matching buff, so the same Chanted type can appear more than once.
        var result = new List<BuffType>();
        foreach (var buff in BuffManager.Instance.GetBuffs(seatId))
        {
            switch (buff.buffType)
            {
                case BuffType.WuDingChanted:
                case BuffType.YingHuangChanted:
                case BuffType.RequiemChanted:
                case BuffType.YanLv2Chanted:
                case BuffType.YanLv3Chanted:
                    result.Add(buff.buffType);
                    break;
            }
        }
        return result;
    }
}
