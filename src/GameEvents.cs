using System;

/// <summary>
/// 全局事件系统 - 事件驱动的中心枢纽
/// 用于连接命轮系统与其他游戏系统
/// </summary>
public static class GameEvents
{
    // ==================== 伤害相关事件 ====================

    /// <summary>
    /// 造成伤害时触发
    /// 参数：(攻击者, 受击者, 伤害值, 伤害类型)
    /// </summary>
    public static event Action<NetworkPlayer, NetworkPlayer, int, DamageType> OnDamageDealt;

    /// <summary>
    /// 受到伤害时触发
    /// 参数：(受击者, 攻击者, 伤害值)
    /// </summary>
    public static event Action<NetworkPlayer, NetworkPlayer, int> OnDamageTaken;

    /// <summary>
    /// 护盾吸收伤害时触发
    /// 参数：(护盾持有者, 吸收量, 释放者座位ID)
    /// </summary>
    public static event Action<NetworkPlayer, int, int> OnShieldAbsorbed;

    /// <summary>
    /// 攻击命中时触发（战斗类卡牌需要）
    /// 参数：(攻击者)
    /// </summary>
    public static event Action<NetworkPlayer> OnAttackLanded;

    // ==================== 回合相关事件 ====================

    /// <summary>
    /// 回合开始时触发
    /// 参数：(当前玩家)
    /// </summary>
    public static event Action<NetworkPlayer> OnTurnStart;

    /// <summary>
    /// 回合结束时触发
    /// 参数：(当前玩家)
    /// </summary>
    public static event Action<NetworkPlayer> OnTurnEnd;

    // ==================== 卡牌相关事件 ====================

    /// <summary>
    /// 打出卡牌时触发
    /// 参数：(打出者, 卡牌数据, 目标)
    /// </summary>
    public static event Action<NetworkPlayer, NetworkCardData, NetworkPlayer> OnCardPlayed;

    // ==================== 技能相关事件 ====================

    /// <summary>
    /// 释放技能时触发
    /// 参数：(释放者, 技能数据, 目标)
    /// </summary>
    public static event Action<NetworkPlayer, SkillData, NetworkPlayer> OnSkillCast;

    // ==================== 治疗相关事件 ====================

    /// <summary>
    /// 治疗时触发
    /// 参数：(治疗目标, 治疗量)
    /// </summary>
    public static event Action<NetworkPlayer, int> OnHeal;

    // ==================== 击杀相关事件 ====================

    /// <summary>
    /// 击杀时触发
    /// 参数：(击杀者, 被击杀者)
    /// </summary>
    public static event Action<NetworkPlayer, NetworkPlayer> OnKill;

    /// <summary>
    /// 死亡时触发
    /// 参数：(被击杀的玩家)
    /// </summary>
    public static event Action<NetworkPlayer> OnDeath;

    // ==================== 护盾相关事件 ====================

    /// <summary>
    /// 护盾数值增加后触发（用于钢铁护盾等效果）
    /// 参数：(护盾持有者, 获得的护盾量)
    /// </summary>
    public static event Action<NetworkPlayer, int> OnShieldGained;

    // ==================== 触发方法 ====================

    /// <summary>
    /// 触发伤害造成事件
    /// </summary>
    public static void TriggerDamageDealt(NetworkPlayer caster, NetworkPlayer target, int damage, DamageType type)
    {
        OnDamageDealt?.Invoke(caster, target, damage, type);
    }

    /// <summary>
    /// 触发受伤事件
    /// </summary>
    public static void TriggerDamageTaken(NetworkPlayer target, NetworkPlayer caster, int damage)
    {
        OnDamageTaken?.Invoke(target, caster, damage);
    }

    /// <summary>
    /// 触发护盾吸收事件
    /// </summary>
    public static void TriggerShieldAbsorbed(NetworkPlayer target, int absorbed, int casterSeatId)
    {
        OnShieldAbsorbed?.Invoke(target, absorbed, casterSeatId);
    }

    /// <summary>
    /// 触发攻击命中事件
    /// </summary>
    public static void TriggerAttackLanded(NetworkPlayer caster)
    {
        OnAttackLanded?.Invoke(caster);
    }

    /// <summary>
    /// 触发回合开始事件
    /// </summary>
    public static void TriggerTurnStart(NetworkPlayer player)
    {
        OnTurnStart?.Invoke(player);
    }

    /// <summary>
    /// 触发回合结束事件
    /// </summary>
    public static void TriggerTurnEnd(NetworkPlayer player)
    {
        OnTurnEnd?.Invoke(player);
    }

    /// <summary>
    /// 触发卡牌使用事件
    /// </summary>
    public static void TriggerCardPlayed(NetworkPlayer caster, NetworkCardData card, NetworkPlayer target)
    {
        OnCardPlayed?.Invoke(caster, card, target);
    }

    /// <summary>
    /// 触发技能释放事件
    /// </summary>
    public static void TriggerSkillCast(NetworkPlayer caster, SkillData skill, NetworkPlayer target)
    {
        OnSkillCast?.Invoke(caster, skill, target);
    }

    /// <summary>
    /// 触发治疗事件
    /// </summary>
    public static void TriggerHeal(NetworkPlayer target, int amount)
    {
        OnHeal?.Invoke(target, amount);
    }

    /// <summary>
    /// 触发击杀事件
    /// </summary>
    public static void TriggerKill(NetworkPlayer caster, NetworkPlayer killed)
    {
        OnKill?.Invoke(caster, killed);
    }

    /// <summary>
    /// 触发死亡事件
    /// </summary>
    public static void TriggerDeath(NetworkPlayer player)
    {
        OnDeath?.Invoke(player);
    }

    /// <summary>
    /// 触发护盾变化事件（获得）
    /// </summary>
    public static void TriggerShieldGained(NetworkPlayer player, int amount)
    {
        OnShieldGained?.Invoke(player, amount);
    }

    // ==================== 清理方法 ====================

    /// <summary>
    /// 清理所有事件订阅（游戏结束或切换场景时调用）
    /// </summary>
    public static void ClearAll()
    {
        OnDamageDealt = null;
        OnDamageTaken = null;
        OnShieldAbsorbed = null;
        OnAttackLanded = null;
        OnTurnStart = null;
        OnTurnEnd = null;
        OnCardPlayed = null;
        OnSkillCast = null;
        OnHeal = null;
        OnKill = null;
        OnDeath = null;
        OnShieldGained = null;
    }
}
