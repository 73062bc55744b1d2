// 回合阶段枚举
public enum TurnPhase
{
    /// <summary>
    /// None is the zero value, so an unset TurnPhase reads as None.
    /// </summary>
    None,       // 无状态
    Waiting,    // 未开始
    Prepare,    // 准备阶段
    Play,       // 出牌阶段
    Discard,    // 弃牌阶段
    OutOfTurnPlay, // 会话
    GameOver    // 游戏结束
}
