/*
 * Exercises the lobby as a player would: buttons on the room scene are clicked and fields typed
 * into, while simulated clients send RoomRpcHandler RPCs through the "as N" prefix. Assertions
 * read the "show" screen dump, the captured log and NetworkManager state. The tests cover the room
 * list, the four-player cap, quick match, leaving and dissolving rooms, and starting into
 * GameScene. A second class boots in batch mode so that a server runs with no local player.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Lobby jobs L1–L10 (GUIDE.md), from the room scene as a player starts them.</summary>
public class LobbyTests : GameTest
{
    /// <summary>
    /// Each read runs "show" again, so it reflects the screen after the latest commands.
    /// </summary>
    private string Show => Do("show");

    /// <summary>Hosts, creates r1 and lets n-1 simulated clients join it.</summary>
    private void HostRoomOf(int n)
    {
        Do("click StartHostBtn", "type RoomNameInput r1", "click CreateBtn");
        // Client i joins as id i because the host is 0.
        for (int i = 1; i < n; i++) Do("client", $"as {i} RoomRpcHandler.JoinRoomServerRpc r1");
    }

    [Fact]
    public void L1_HostReadiesTheHandlerAndAsksForTheRoomList()
    {
        string screen = Do("click StartHostBtn", "show");

        // Hosting alone already triggers a room list sync, which is empty at that point.
        Assert.Contains("SyncRoomListClientRpc received: count=0", Log);
        Assert.Contains("StartGameBtn: button \"等待房主开始...\" [disabled]", screen);
    }

    [Fact]
    public void L2_JoinOnLoopbackConnectsToTheSessionServedHere()
    {
        // A loopback join connects to the session served by this same process, so the local
        // instance becomes client 1 and can create a room on its own.
        Do("type IPInputField 127.0.0.1", "click StartClientBtn", "type RoomNameInput r1", "click CreateBtn");

        Assert.True(NetworkManager.Singleton.IsConnectedClient);
        Assert.Equal(1ul, NetworkManager.Singleton.LocalClientId);
        Assert.Contains("Room: r1 | Players: 1/4", Show);
    }

    [Fact]
    public void L2_JoinOnAnotherAddressFailsAfterTheTimeout()
    {
        // At 9 seconds no disconnect has been logged, and 2 seconds later it has, which places the
        // connect timeout between 9 and 11 seconds.
        Do("type IPInputField 198.51.100.7", "click StartClientBtn", "wait 9");
        Assert.DoesNotContain("[UIManager] 断开连接", Log);

        Do("wait 2");

        Assert.Contains("[UIManager] 断开连接: clientId=0", Log);
        Assert.False(NetworkManager.Singleton.IsClient);
    }

    [Fact]
    public void L4_CreateWithAnEmptyNameDoesNothingAndWithANameListsTheRoom()
    {
        // With the room name input left empty, Create adds no room item.
        Do("click StartHostBtn", "click CreateBtn");
        Assert.DoesNotContain("RoomItem", Show);

        Do("type RoomNameInput r1", "click CreateBtn");

        string screen = Show;
        Assert.Contains("RoomName: \"Room: r1 | Players: 1/4\"", screen);
        Assert.Contains("StartGameBtn: button \"等待玩家加入... (1/4)\" [disabled]", screen);
    }

    [Fact]
    public void L5_RefreshListsTheRoomsWithTheirCounts()
    {
        HostRoomOf(1);
        // Client 1 creates r2 and client 2 joins it. The host then leaves r1, its own room, which
        // dissolves it as in L8.
        Do("client", "as 1 RoomRpcHandler.CreateRoomServerRpc r2", "client", "as 2 RoomRpcHandler.JoinRoomServerRpc r2");
        Do("click LeaveRoomBtn");
        Assert.DoesNotContain("RoomItem", Show);

        Do("click RefreshBtn");

        string screen = Show;
        Assert.Contains("Room: r2 | Players: 2/4", screen);
        Assert.DoesNotContain("Room: r1", screen);
    }

    [Fact]
    public void L5_MoreThanFourRoomsAllShow()
    {
        Do("click StartHostBtn");
        // Five clients each create a room, which checks that the list is not capped at four
        // entries.
        for (int i = 1; i <= 5; i++) Do("client", $"as {i} RoomRpcHandler.CreateRoomServerRpc r{i}");

        Do("click RefreshBtn");

        string screen = Show;
        Assert.Contains("Room: r1 | Players: 1/4", screen);
        Assert.Contains("Room: r5 | Players: 1/4", screen);
    }

    [Fact]
    public void L6_JoinRaisesTheCountAndAFullRoomRefuses()
    {
        // The host clicks Join on client 1's room r2, which raises the count to 2/4.
        Do("click StartHostBtn", "client", "as 1 RoomRpcHandler.CreateRoomServerRpc r2", "click jointRoom");
        Assert.Contains("Room: r2 | Players: 2/4", Show);

        Do("client", "as 2 RoomRpcHandler.JoinRoomServerRpc r2", "client", "as 3 RoomRpcHandler.JoinRoomServerRpc r2");
        // Client 4 is the fifth player for r2 and is refused: the count stays 4/4 and no join is
        // logged for player 4.
        Do("client", "as 4 RoomRpcHandler.JoinRoomServerRpc r2");

        string screen = Show;
        Assert.Contains("Room: r2 | Players: 4/4", screen);
        Assert.Contains("jointRoom: button \"Join\" [disabled]", screen);
        Assert.DoesNotContain("玩家 4 加入房间", Log);
    }

    [Fact]
    public void L7_QuickMatchJoinsTheFirstRoomWithAFreeSlot()
    {
        Do("click StartHostBtn", "client", "as 1 RoomRpcHandler.CreateRoomServerRpc a");
        for (int i = 2; i <= 4; i++) Do("client", $"as {i} RoomRpcHandler.JoinRoomServerRpc a");
        // Room a is full with clients 1 to 4, and b holds only client 5, so quick match must skip
        // a and land in b.
        Do("client", "as 5 RoomRpcHandler.CreateRoomServerRpc b");

        Do("click MatchmakingBtn");

        string screen = Show;
        Assert.Contains("Room: a | Players: 4/4", screen);
        Assert.Contains("Room: b | Players: 2/4", screen);
    }

    [Fact]
    public void L8_LeaveRemovesThePlayerAndTheCreatorLeavingDissolvesTheRoom()
    {
        HostRoomOf(3);
        // A non-creator leaving drops the count from 3 to 2. The host, as creator, then leaves,
        // and after a refresh the room is gone.
        Do("as 1 RoomRpcHandler.LeaveRoomServerRpc");
        Assert.Contains("Room: r1 | Players: 2/4", Show);

        Do("click LeaveRoomBtn", "click RefreshBtn");

        Assert.DoesNotContain("RoomItem", Show);
    }

    [Fact]
    public void L9_StartOnTheHostMovesToTheGameSceneAndOpensHeroSelection()
    {
        HostRoomOf(2);
        // Client 1 is not the creator, so its start request leaves the scene unchanged.
        Do("as 1 RoomRpcHandler.StartGameServerRpc");
        Assert.Equal("RoomScene", SceneManager.GetActiveScene().name);

        Do("click StartGameBtn", "wait 1");

        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        // One second after the start the timer reads 29; carriage returns are stripped so the
        // indented layout matches on every platform.
        Assert.Contains("HeroSelectPanel\n      timerText: \"29\"", Show.Replace("\r", ""));
        // Splitting on the marker yields two parts only when it appears exactly once.
        Assert.Equal(2, Log.Split("[UIManager] 游戏开始").Length);
    }

    [Theory]
    [InlineData(1, false)]
    [InlineData(2, true)]
    [InlineData(3, false)]
    [InlineData(4, true)]
    public void L9_OnlyARoomOfTwoOrFourStarts(int players, bool starts)
    {
        HostRoomOf(players);
        // The button is interactable only for two or four players, and the host's start RPC is
        // refused for one or three.
        Assert.Equal(starts, GameObject.Find("StartGameBtn").GetComponent<UnityEngine.UI.Button>().interactable);

        Do("as 0 RoomRpcHandler.StartGameServerRpc");

        Assert.Equal(starts ? "GameScene" : "RoomScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void L9_AJoinedClientOpensHeroSelectionOnceAndPlays()
    {
        // The local instance joins on loopback as client 1 and creates the room; client 2 joins.
        Do("type IPInputField 127.0.0.1", "click StartClientBtn", "client", "type RoomNameInput r1", "click CreateBtn",
           "as 2 RoomRpcHandler.JoinRoomServerRpc r1", "click StartGameBtn", "wait 0.2");
        // A single controller shows that the panel opened once, even though this instance also
        // serves the session.
        Assert.Single(GameObject.FindObjectsByType<HeroSelectPanelController>(FindObjectsSortMode.None));

        Do("click 葬天帝", "click HeroSelectPanel/confirmButton", "as 2 HeroSelectionManager.ConfirmSelectionServerRpc 桃花", "wait 8");

        Assert.Equal("葬天帝", NetworkPlayer.GetBySeatId(1).RoleName);
        Assert.Contains("[TurnManager] Starting game...", Log);
    }

    [Fact]
    public void L10_ExitShutsTheSessionDownAndQuits()
    {
        // The exit button stops the network session and requests that the application quit.
        Do("click StartHostBtn", "click ExitGameBtn");

        Assert.False(NetworkManager.Singleton.IsListening);
        Assert.True(Application.QuitRequested);
    }
}

public class DedicatedServerLobbyTests : GameTest
{
    /// <summary>
    /// Batch mode boots a server that listens without being a host and prints no UIManager output.
    /// </summary>
    public DedicatedServerLobbyTests() : base(batchMode: true) { }

    [Fact]
    public void L3_BatchModeServesAndSimulatedClientsCreateJoinAndStartARoom()
    {
        Assert.True(NetworkManager.Singleton.IsServer && !NetworkManager.Singleton.IsHost);
        Assert.DoesNotContain("[UIManager]", Log);

        // Two simulated clients create, join and start the room with no local player involved.
        Do("client", "client", "as 1 RoomRpcHandler.CreateRoomServerRpc r1", "as 2 RoomRpcHandler.JoinRoomServerRpc r1",
           "as 1 RoomRpcHandler.StartGameServerRpc", "wait 0.2");

        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        Assert.Contains("HeroSelectPanel", Do("show"));
    }
}
