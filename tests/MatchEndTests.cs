using Unity.Netcode;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>End of the match and the remaining calls: M14–M16, I6–I8.</summary>
public class MatchEndTests : GameTest
{
    private static NetworkPlayer Seat(int seat) => NetworkPlayer.GetBySeatId(seat);
    private static TurnPhase Phase => TurnManager.Instance.currentPhase.Value;

    /// <summary>Four players (seats 1,3 vs 2,4); dealing to four takes longer than StartMatch waits.</summary>
    private void StartFour()
    {
        StartMatch("葬天帝", "桃花", "黄止水", "因陀罗");
        Do("wait 6");
    }

    // ---------- M14 surrender ----------

    [Fact]
    public void SurrenderSetsHpToZeroAndEndsTheTwoPlayerMatch()
    {
        StartMatch("葬天帝", "桃花");

        Do("as 1 NetworkPlayer#2.SurrenderServerRpc", "wait 0.2");

        Assert.Equal(0, Seat(2).currentHealth.Value);
        Assert.Equal(TurnPhase.GameOver, Phase);
        Assert.Contains("玩家 2 投降", Log);
    }

    [Fact]
    public void InFourPlayersTheMatchEndsOnlyWhenTheWholeTeamIsOut()
    {
        StartFour();

        Do("as 1 NetworkPlayer#2.SurrenderServerRpc", "wait 0.5");
        Assert.NotEqual(TurnPhase.GameOver, Phase);

        Do("as 3 NetworkPlayer#4.SurrenderServerRpc", "wait 0.5");
        Assert.Equal(TurnPhase.GameOver, Phase);
    }

    // ---------- M15 drop and reconnect ----------

    [Fact]
    public void DroppedSeatIsSkippedOnceTimedOutAndAReconnectByHeroNameTakesItBack()
    {
        StartFour();
        Do("drop 2", "wait 130");
        Assert.Contains("跳过断线超时玩家 座位3", Log);

        Do("client", "as 4 NetworkPlayer#3.ReconnectRequestServerRpc 黄止水");

        Assert.Equal(4ul, Seat(3).OwnerClientId);
        Assert.Same(Seat(1), NetworkPlayer.LocalInstance);
        int skips = Log.Split("跳过断线超时玩家").Length;
        Do("wait 200");
        Assert.Equal(skips, Log.Split("跳过断线超时玩家").Length);
        Assert.Contains("阶段开始: Prepare, 回合玩家=4", Log);
    }

    [Theory]
    [InlineData("黄止水", true)]
    [InlineData("无名", false)]
    public void ReconnectWithinTheTimeoutKeepsTheSeatOnlyForTheHerosName(string name, bool back)
    {
        StartFour();
        Do("drop 2", "wait 5", "client", $"as 4 NetworkPlayer#3.ReconnectRequestServerRpc {name}", "wait 250");

        Assert.Equal(back ? 4ul : 0ul, Seat(3).OwnerClientId);
        Assert.Equal(!back, Log.Contains("跳过断线超时玩家 座位3"));
        Assert.Contains(back ? "重连成功: 黄止水" : "重连失败: 未找到断线玩家 无名", Log);
    }
}
