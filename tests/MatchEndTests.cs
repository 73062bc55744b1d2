/*
 * Plays matches to their end through the harness: surrender, HP reaching zero, disconnect timeouts
 * and reconnection. It also covers the raw stat RPCs, the stats and result panels, the settings
 * panel and auto-skip of response windows. "as N NetworkPlayer#S" calls seat S's server RPC on
 * behalf of client N, and "wait" advances game time. 黄止水's revive at 10 HP shows whether HP
 * reaching zero counted as a death. A batch-mode class checks that a dedicated server returns to
 * its rooms after game over.
 */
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
        // Clients 1 to 3 take seats 2 to 4 in joining order.
        StartMatch("葬天帝", "桃花", "黄止水", "因陀罗");
        Do("wait 6");
    }

    // ---------- M14 surrender ----------

    [Fact]
    public void SurrenderSetsHpToZeroAndEndsTheTwoPlayerMatch()
    {
        StartMatch("葬天帝", "桃花");

        // Client 1 owns seat 2 and surrenders it, which ends the match within 0.2 seconds.
        Do("as 1 NetworkPlayer#2.SurrenderServerRpc", "wait 0.2");

        Assert.Equal(0, Seat(2).currentHealth.Value);
        Assert.Equal(TurnPhase.GameOver, Phase);
        Assert.Contains("玩家 2 投降", Log);
    }

    [Fact]
    public void InFourPlayersTheMatchEndsOnlyWhenTheWholeTeamIsOut()
    {
        StartFour();

        // Seat 4 remains on seat 2's team, so the match continues until seat 4 also surrenders.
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
        // Dropping client 2 empties seat 3. The 130-second wait lets its disconnect timeout
        // expire, so its turn is skipped.
        Do("drop 2", "wait 130");
        Assert.Contains("跳过断线超时玩家 座位3", Log);

        // A new client 4 reclaims seat 3 by naming its hero. Ownership moves to client 4 while the
        // local player stays on seat 1.
        Do("client", "as 4 NetworkPlayer#3.ReconnectRequestServerRpc 黄止水");

        Assert.Equal(4ul, Seat(3).OwnerClientId);
        Assert.Same(Seat(1), NetworkPlayer.LocalInstance);
        // The skip log count must not rise over the next 200 seconds, showing that the reclaimed
        // seat is no longer skipped.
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
        // The reconnect comes 5 seconds after the drop, within the timeout. With the wrong name
        // the seat stays with client 0 and is later skipped.
        Do("drop 2", "wait 5", "client", $"as 4 NetworkPlayer#3.ReconnectRequestServerRpc {name}", "wait 250");

        Assert.Equal(back ? 4ul : 0ul, Seat(3).OwnerClientId);
        Assert.Equal(!back, Log.Contains("跳过断线超时玩家 座位3"));
        Assert.Contains(back ? "重连成功: 黄止水" : "重连失败: 未找到断线玩家 无名", Log);
    }

    // ---------- M16 raw damage, shield, heal, fatigue ----------

    [Fact]
    public void TheFourStatRpcsChangeTheValuesThatThePanelsShow()
    {
        StartMatch("五秒真华人", "黄止水");

        // Seat 2 takes 3 damage (20 to 17). Seat 1 gains 4 shield, then takes 6 fatigue that
        // bypasses the shield (20 to 14), then heals 2 to 16.
        string screen = Do("as 0 NetworkPlayer#1.DealDamageServerRpc 3", "as 0 NetworkPlayer#1.GainShieldServerRpc 4",
            "as 0 NetworkPlayer#1.TakeFatigueDamageServerRpc 6", "as 0 NetworkPlayer#1.HealPlayerServerRpc 2", "show");

        Assert.Equal(17, Seat(2).currentHealth.Value);
        Assert.Equal(4, Seat(1).currentShield.Value);
        Assert.Equal(16, Seat(1).currentHealth.Value);
        // Seat 2's health appears on the opposite panel as both a slider and text.
        Assert.Contains("OppositePanel [clickable]\n    hpSlider: slider 17 of 0..20\n    hpValueText: \"17\"", screen);
        Assert.Contains("StatusPanel\n    hpValueText: \"16\"\n    ppValueText: \"8\"\n    dpValueText: \"4\"", screen);
        // Healing 9 from 16 stops at the maximum of 20 instead of reaching 25.
        Do("as 0 NetworkPlayer#1.HealPlayerServerRpc 9");
        Assert.Equal(20, Seat(1).currentHealth.Value);
    }

    /// <summary>黄止水's passive revives him at 10 HP on his first death, so it shows whether HP 0 counted as one.</summary>
    [Theory]
    [InlineData("as 0 NetworkPlayer#1.DealDamageServerRpc 25")]
    [InlineData("as 1 NetworkPlayer#2.TakeFatigueDamageServerRpc 25")]
    public void HpAtZeroCountsAsADeath(string rpc)
    {
        StartMatch("五秒真华人", "黄止水");

        // Both cases deal 25, more than seat 2's 20 HP.
        Do(rpc);

        Assert.Contains("2 复活！HP恢复至10", Log);
        Assert.Equal(10, Seat(2).currentHealth.Value);
    }

    [Fact]
    public void FatigueStopsAtZeroAndEndsTheMatch()
    {
        StartMatch("五秒真华人", "黄止水");

        // Fatigue 30 on a seat with 20 HP floors health at 0 instead of going negative.
        Do("as 0 NetworkPlayer#1.TakeFatigueDamageServerRpc 30", "wait 0.2");

        Assert.Equal(0, Seat(1).currentHealth.Value);
        Assert.Equal(TurnPhase.GameOver, Phase);
    }

    // ---------- I6 stats mid-game ----------

    [Fact]
    public void TabOpensTheStatsPanelWithEachSeatsFiguresAndTabClosesIt()
    {
        StartMatch("葬天帝", "黄止水");
        // Seat 1 plays Card_26_巨剑术 on the opponent, recording 2 physical damage dealt by seat 1
        // and 2 taken by seat 2.
        Do("wait 1", "click Card_26_巨剑术", "click OppositePanel", "click PlayerTurnPanel/confirmButton", "wait 0.2");

        string open = Do("key Tab", "show");
        string closed = Do("key Tab", "show");

        // The slider's maximum is 2 because this is the largest physical figure recorded.
        Assert.Contains("P1\n          titleText: \"葬天帝\"\n          physicalSlider: slider 2 of 0..2\n          physicalText: \"物理伤害：2\"", open);
        Assert.Contains("takenText: \"承受伤害：2\"", open);
        foreach (string label in new[] { "法术伤害", "真实伤害", "治疗量", "有效护盾" }) Assert.Contains(label, open);
        // Mid-match the stats panel has no return button; that button belongs to the result panel.
        Assert.DoesNotContain("returnLobbyButton", open);
        Assert.DoesNotContain("CombatResultPanel", closed);
    }

    // ---------- I7 result and return to the lobby ----------

    [Fact]
    public void ReturnButtonOnTheResultPanelShutsTheSessionAndANewOneCanBeHosted()
    {
        StartMatch("葬天帝", "桃花");
        // A surrender ends the match and brings up the result panel with its return button.
        string result = Do("as 1 NetworkPlayer#2.SurrenderServerRpc", "wait 0.2", "show");
        Assert.Contains("有效护盾：", result);
        Assert.Contains("returnLobbyButton: button \"Return to lobby\" [interactable]", result);

        // Returning shuts the session down and loads RoomScene, after which a new host can start.
        Do("click returnLobbyButton", "wait 0.2");
        Assert.Equal("RoomScene", SceneManager.GetActiveScene().name);
        Assert.False(NetworkManager.Singleton.IsListening);

        string lobby = Do("click StartHostBtn", "type RoomNameInput r2", "click CreateBtn", "show");
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.Contains("Room: r2 | Players: 1/4", lobby);
    }

    // ---------- I8 settings ----------

    [Fact]
    public void EscTogglesTheSettingsPanelButNotOverTheResultPanel()
    {
        StartMatch("葬天帝", "桃花");

        Assert.Contains("SettingPanel", Do("key Escape", "show"));
        Assert.DoesNotContain("SettingPanel", Do("key Escape", "show"));
        // With the stats panel opened by Tab, Escape does not open settings and logs a refusal
        // instead.
        Assert.DoesNotContain("SettingPanel", Do("key Tab", "key Escape", "show"));
        Assert.Contains("设置面板无法打开，请先关闭战绩面板", Log);
    }

    /// <summary>Seat 1 holds no 无懈可鸡 (41); seat 2 plays 鲨！鲨！鲨！ (44), a function card, which opens a 10 s window.</summary>
    [Theory]
    [InlineData("3", TurnPhase.Play)]
    [InlineData("0", TurnPhase.OutOfTurnPlay)]
    public void AutoSkipPassesAResponseWindowTheLocalPlayerCannotAnswer(string delay, TurnPhase after)
    {
        StartMatch("葬天帝", "桃花");
        // Sets the auto-skip delay in the settings panel, ends seat 1's turn and waits until seat
        // 2 is in play.
        Do("key Escape", $"type autoSkipSlider {delay}", "key Escape", "wait 1", "click endTurnButton", "wait 33");

        // With a delay of 3, seat 1 passes the window within 3.5 seconds and play resumes. With 0
        // nothing passes it, so the response phase remains.
        Do("as 1 NetworkPlayer#2.PlayCardServerRpc 44", "wait 3.5");

        Assert.Equal(after, Phase);
    }
}

public class MatchEndServerTests : GameTest
{
    /// <summary>
    /// Boots as a dedicated server with no local player.
    /// </summary>
    public MatchEndServerTests() : base(batchMode: true) { }

    [Fact]
    public void DedicatedServerReturnsToItsRoomsAfterGameOver()
    {
        // Two simulated clients create, start and pick heroes with no host player.
        Do("client", "client", "as 1 RoomRpcHandler.CreateRoomServerRpc r1", "as 2 RoomRpcHandler.JoinRoomServerRpc r1",
            "as 1 RoomRpcHandler.StartGameServerRpc", "wait 0.3",
            "as 1 HeroSelectionManager.ConfirmSelectionServerRpc 葬天帝", "as 2 HeroSelectionManager.ConfirmSelectionServerRpc 桃花", "wait 8");

        Do("as 2 NetworkPlayer#2.SurrenderServerRpc", "wait 0.3");

        Assert.Contains("对局结束，服务器返回 RoomScene", Log);
        Assert.Equal("RoomScene", SceneManager.GetActiveScene().name);
        // After returning to RoomScene every client is disconnected, yet a new client 3 can still
        // connect and create a room.
        Assert.Empty(NetworkManager.Singleton.ConnectedClientsIds);
        Do("client", "as 3 RoomRpcHandler.CreateRoomServerRpc r9");
        Assert.Contains("房间创建: r9, Creator=3", Log);
    }
}
