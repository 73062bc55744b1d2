/*
 * Defines a skill's Inspector-configured data (name, text, icon, target type, PP and HP costs,
 * cooldown and sound), along with the target-check and effect interfaces that skills use.
 */
using System;
using UnityEngine;
using TMPro;
using Unity.Netcode;
using Unity.Collections;
using DG.Tweening;
using DG.Tweening.Core.Enums;

[Serializable]
public struct SkillData
{
    [Header("📝 基本信息")]
    public string skillName;
    [TextArea(2, 5)]
    public string description;
    public string cost_description; // 描述消耗内容
    public Sprite icon;

    [Header("🎯 目标类型")]
    public TargetType targetType;

    [Header("⚡ 消耗与冷却")]
    public int ppCost; // PP 消耗
    public int hpCost; // HP 消耗
    public int cooldown;  // 冷却回合

    [Header("🔊 技能音效")]
    public AudioClip sfxClip; // 施法音效
}

// 额外选择条件接口
public interface IValidatableTarget
{
    bool IsValidTarget(NetworkPlayer caster, NetworkPlayer target);
}

// 游戏效果接口
public interface ISkillEffect
{
    /// <summary>
    /// The effect receives the whole SkillData value, so it can read the skill's costs, cooldown or
    /// target type directly.
    /// </summary>
    void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill);
}
