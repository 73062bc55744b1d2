/*
 * Lists the buff kinds as BuffType values and gives, through the serializable BuffData struct, an
 * Inspector-editable name, icon and description for one buff kind per entry.
 */
using UnityEngine;

// BuffType 枚举定义
public enum BuffType
{
    /// <summary>
    /// Burn is declared first, so it is the value a zeroed BuffType, or a new BuffData, holds.
    /// </summary>
    Burn,

    Burning,

    Poison,

    Stun,

    Weak,

    WuDingChanting,

    WuDingChanted,

    YingHuangChanting,

    YingHuangChanted,

    RequiemChanting,

    RequiemChanted,

    YanLv2Chanting,

    YanLv2Chanted,

    YanLv3Chanting,

    YanLv3Chanted,

    Unstoppable,

    Immunity,

    Afterimage,

    Block,

    Sharp,

    Confusion,

    Splash,

    Bloodthirsty,

    HPShare,

    Top,

    Bottom,

    Thorn,

    Origami,

    Silence,

    CostHalf,

    Elixir,

    ThunderGod,

    Veda,

    TaoHuaBloodthirsty,

    LuoYingBinFen,

    BoneBreak,
}
/// <summary>
/// 状态效果数据容器
/// 用于在Inspector中配置 Buff 的显示信息
/// </summary>
[System.Serializable]
public struct BuffData
{
    public BuffType type; // 对应的 BuffType 枚举

    public string buffName; // Buff名字

    public Sprite icon; // Buff图标

    /// <summary>
    /// In the Inspector the description is shown as a multi-line box between three and five lines
    /// tall.
    /// </summary>
    [TextArea(3, 5)]
    public string description; // Buff描述
}
