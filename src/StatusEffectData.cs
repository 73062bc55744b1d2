using Unity.Netcode;
using UnityEngine;

public enum Gender { Male, Female }

public enum TurnState
{
    Wait,
    Play,
    End,
    Prepare,
}

public enum TargetType
{
    /// <summary>
    /// Self is the zero value, so an unset TargetType field defaults to Self, not None.
    /// </summary>
    Self,       // 仅自己
    Enemy,      // 仅敌方 (Optional)
    Ally,       // 仅友方 (Optional)
    AllEnemies, // 全体敌方 (Optional)
    AllAllies,  // 全体友方 (Optional)
    All,         // 全体玩家 (Optional)
    DeadAlly,    // 亡者领域
    None
}

public enum StatusEffect
{
    None,
    Poison,
    Burn,
    Freeze,
    Stun,
    Silence,
    Taunt,
    Haste,
    Regeneration,
    Shield,
    StrengthUp,
    DefenseUp,
    Weakness,
    Vulnerable,
}
