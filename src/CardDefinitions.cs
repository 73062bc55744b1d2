/*
 * Declares shared card-game types: the effect interface that cards run against a caster and a
 * target, the card rarity, card type and damage categories, the deck-entry and rarity-count
 * structs, and fixed turn timings and hand-size constants.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core.Enums;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public struct CardEntry
{
    public CardData cardData;
    [Tooltip("填0代表使用稀有度默认值，填其他数字代表强制指定张数")]
    public int overrideCount;
}

[Serializable]
public struct RarityRule
{
    public CardRarity rarity;
    public int defaultCount;
}

// ----------------------------------------------------
// 定义效果接口
// 凡是继承这个接口的类，都必须实现 Execute 方法
// ----------------------------------------------------
public interface ICardEffect
{
    /// <summary>
    /// Receives the caster, the target and the card's network data, so one implementation can act
    /// on either player using the card's values.
    /// </summary>
    void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card);
}

public enum CardRarity
{
    Common,// 普通
    Uncommon,// 少见
    Rare,// 稀有
    Legendary,//传说
}

public enum CardType { Attack, Defense, Function, Recovery, Trap, Equipment }

public enum DamageType
{
    Physical, // 物理
    Magic,    // 魔法
    Real      // 真实 (无视防御)
}
public static class TurnPhaseSettings
{
    // --- 阶段时间常量 ---
    public const float PREPARE_DURATION = 1.0f;  // 筹备阶段 1秒
    public const float PLAY_DURATION = 30.0f;     // 主要操作期 30秒
    public const float DISCARD_DURATION = 30.0f; // 弃牌阶段 30秒
    public const float OUT_OF_TURN_DURATION = 5.0f; // 会话(极速反应)阶段 5秒
    public const float COUNTER_DURATION = 10.0f; // 应战窗口 10秒

    // --- 规则常量 ---
    public const int MAX_HAND_SIZE = 5;
}
