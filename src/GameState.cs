// 游戏整体状态
public enum GameState
{
    /// <summary>
    /// Lobby is declared first, so it is the default GameState value.
    /// </summary>
    Lobby,
    Room,
    Loading,
    Playing,
    GameOver
}
