/*
 * Drives hero selection from the room scene through the command harness. OpenSelection hosts, lets
 * simulated clients join and starts the room, which leaves the hero panel open. Tests then click
 * heroes as the host or send confirmation RPCs as other clients, and advance time with "wait".
 * Assertions read each hero's outline, the tooltip, the panel buttons and the NetworkPlayer
 * spawned per seat. Timeout tests let the selection countdown expire so that random heroes are
 * assigned.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Hero selection (H1–H4) and the deal into the first turn (M1).</summary>
public class HeroSelectionTests : GameTest
{
    /// <summary>
    /// Re-fetched on every access, so it always reads the panel instance PanelManager currently
    /// holds.
    /// </summary>
    private HeroSelectPanelController Panel => PanelManager.Instance.GetInstance("HeroSelectPanel").GetComponent<HeroSelectPanelController>();
    /// <summary>
    /// First throws when no hero has that name, so a misspelt name fails the test instead of
    /// passing silently.
    /// </summary>
    private static CharacterData Hero(string name) => GameData.Heroes.First(h => h.characterName == name);
    /// <summary>
    /// The highlight is read from the enabled flag of the Outline on the hero's interaction object.
    /// </summary>
    private static bool Outlined(string name) => HeroSelectionManager.Instance.FindHeroInteractionByName(name).GetComponent<Outline>().enabled;

    /// <summary>Hosts, lets the simulated clients join the room, starts it: the hero panel is open.</summary>
    private void OpenSelection(int clients)
    {
        Do("click StartHostBtn", "type RoomNameInput r1", "click CreateBtn");
        // Ids start at 1 because the host is client 0; each "client" command adds one simulated
        // client, which "as i" then speaks for.
        for (int i = 1; i <= clients; i++) Do("client", $"as {i} RoomRpcHandler.JoinRoomServerRpc r1");
        // The short wait lets the scene change and the hero panel open before any click.
        Do("click StartGameBtn", "wait 0.2");
    }

    [Fact]
    public void H1_ClickingAHeroOutlinesItAndShowsItsPanel()
    {
        OpenSelection(1);
        // Clicking 桃花 and then 葬天帝 checks that the highlight moves rather than accumulating.
        Do("click 桃花", "click 葬天帝");

        var hero = Hero("葬天帝");
        var tip = CharacterTooltipController.Instance;
        Assert.True(Outlined("葬天帝"));
        Assert.False(Outlined("桃花"));
        Assert.True(Panel.confirmButton.interactable);
        Assert.True(PanelManager.Instance.IsOpen("TooltipPanel"));
        Assert.Equal("葬天帝", tip.roleNameText.text);
        Assert.Same(hero.characterIcon, tip.roleIcon.sprite);
        // The tooltip's slot names are compared in order against skill1 to skill3.
        Assert.Equal(new[] { hero.skill1.skillName, hero.skill2.skillName, hero.skill3.skillName },
            tip.skillSlots.Select(s => s.skillName.text));
    }

    [Theory]
    [InlineData("click HeroSelectPanel/cancelButton")]
    [InlineData("click 葬天帝")]
    public void H2_CancelOrTheSameHeroAgainClearsTheHighlight(string cancel)
    {
        OpenSelection(1);
        // Both cases must deselect: the cancel button, or a second click on the hero that is
        // already selected.
        Do("click 葬天帝", cancel);

        Assert.Null(HeroSelectionManager.Instance.GetSelectedHero());
        Assert.False(Outlined("葬天帝"));
        Assert.False(PanelManager.Instance.IsOpen("TooltipPanel"));
        Assert.False(Panel.confirmButton.interactable);
        Assert.False(Panel.cancelButton.interactable);
    }

    [Fact]
    public void H3_WhenEveryClientHasConfirmedPlayersSpawnAndBind()
    {
        OpenSelection(1);
        // Only the host has confirmed, so half a second later no player exists yet and the panel
        // stays open.
        Do("click 葬天帝", "click HeroSelectPanel/confirmButton", "wait 0.5");
        Assert.Null(NetworkPlayer.GetBySeatId(1));
        Assert.True(PanelManager.Instance.IsOpen("HeroSelectPanel"));

        Do("as 1 HeroSelectionManager.ConfirmSelectionServerRpc 桃花", "wait 0.5");

        // The host (client 0) takes seat 1 and the joined client 1 takes seat 2.
        foreach (var (seat, owner, name) in new[] { (1, 0UL, "葬天帝"), (2, 1UL, "桃花") })
        {
            var np = NetworkPlayer.GetBySeatId(seat);
            var hero = Hero(name);
            Assert.Equal(owner, np.OwnerClientId);
            Assert.Equal(name, np.RoleName);
            // A fresh player starts at full health, with both max and current equal to the hero's
            // maxHP.
            Assert.Equal((hero.maxHP, hero.maxHP, hero.maxPP), (np.maxHealth.Value, np.currentHealth.Value, np.manaCap.Value));
            Assert.Equal((hero.baseAtk, hero.baseAp), (np.baseAtk, np.baseAp));
            Assert.NotNull(np.SkillManager);
        }
        Assert.NotNull(GameObject.Find("PlayerUIAnchor1/Hero_葬天帝_Seat1"));
        // In a two-player match seat 2 is placed under PlayerUIAnchor3, so anchor numbers do not
        // follow seat numbers.
        Assert.NotNull(GameObject.Find("PlayerUIAnchor3/Hero_桃花_Seat2"));
        Assert.Equal(1, StatusPanelController.Instance.boundCombatUnit.seatId);
        Assert.Contains(Object.FindObjectsByType<OtherPlayerPanelController>(FindObjectsSortMode.None),
            p => p.boundCombatUnit != null && p.boundCombatUnit.seatId == 2);
        Assert.False(PanelManager.Instance.IsOpen("HeroSelectPanel"));
        Assert.True(PanelManager.Instance.IsOpen("TurnDisplayPanel"));
    }

    [Fact]
    public void H3_AConfirmationAfterEveryoneHasConfirmedChangesNothing()
    {
        OpenSelection(1);
        // Client 1 confirms a second time with another hero after everyone has already confirmed.
        Do("click 葬天帝", "click HeroSelectPanel/confirmButton", "as 1 HeroSelectionManager.ConfirmSelectionServerRpc 桃花",
            "as 1 HeroSelectionManager.ConfirmSelectionServerRpc 黄止水", "wait 0.5");

        Assert.Equal(2, NetworkPlayer.GetAllPlayers().Count);
        Assert.Equal("桃花", NetworkPlayer.GetBySeatId(2).RoleName);
        Assert.NotNull(GameObject.Find("PlayerUIAnchor3/Hero_桃花_Seat2"));
    }

    [Fact]
    public void H3_ANewSelectionRoundForgetsTheLastRoundsConfirmations()
    {
        OpenSelection(1);
        // StartHeroSelection restarts the round after the host confirmed, so client 1's
        // confirmation alone must not complete it.
        Do("click 葬天帝", "click HeroSelectPanel/confirmButton", "as 0 HeroSelectionManager.StartHeroSelection",
            "as 1 HeroSelectionManager.ConfirmSelectionServerRpc 桃花", "wait 0.5");

        Assert.Null(NetworkPlayer.GetBySeatId(1));
        Assert.True(PanelManager.Instance.IsOpen("HeroSelectPanel"));
    }

    [Fact]
    public void H4_OnTimeoutAJoinedPlayerGetsARandomHero()
    {
        // Joining on loopback makes the local instance client 1, the room's creator. Client 2
        // joins and picks, and "wait 31" runs past the countdown, which shows 29 one second after
        // opening.
        Do("type IPInputField 127.0.0.1", "click StartClientBtn", "client", "type RoomNameInput j1", "click CreateBtn",
            "as 2 RoomRpcHandler.JoinRoomServerRpc j1", "click StartGameBtn",
            "as 2 HeroSelectionManager.ConfirmSelectionServerRpc 桃花", "wait 31");

        var np = NetworkPlayer.GetBySeatId(1);
        Assert.Equal(1UL, np.OwnerClientId);
        Assert.Contains(np.RoleName, GameData.Heroes.Select(h => h.characterName));
        Assert.Contains($"Player 1 timed out, assigned random hero: {np.RoleName}", Log);
    }

    [Fact]
    public void H4_OnTimeoutAHighlightedButUnconfirmedHostGetsARandomHero()
    {
        OpenSelection(1);
        // The host only highlights a hero; without a confirmation it is still treated as timed
        // out.
        Do("click 葬天帝", "as 1 HeroSelectionManager.ConfirmSelectionServerRpc 桃花", "wait 31");

        var np = NetworkPlayer.GetBySeatId(1);
        Assert.NotNull(np);
        Assert.Contains($"Player 0 timed out, assigned random hero: {np.RoleName}", Log);
    }

    [Fact]
    public void M1_AfterAllPickedFiveCardsEachThenPrepareAndPlay()
    {
        StartMatch("葬天帝", "桃花");
        // The extra second lets the first turn move from Prepare into Play.
        Do("wait 1");

        int first = TurnManager.Instance.activePlayerSeatId.Value;
        var me = NetworkPlayer.GetBySeatId(1);
        var other = NetworkPlayer.GetBySeatId(2);
        // The seat that acts first holds seven cards and the other holds five.
        Assert.Equal(first == 1 ? (7, 5) : (5, 7), (me.HandCards.Count, other.HandCards.Count));
        Assert.Equal(me.HandCards.Count, GameObject.Find("HandManager/handArea").transform.childCount);
        // The opposite panel shows the other seat's hand count as text.
        Assert.Equal(other.HandCards.Count.ToString(), GameObject.Find("OppositePanel/handCountText").GetComponent<Text>().text);
        Assert.Contains("阶段开始: Prepare", Log);
        Assert.Equal(TurnPhase.Play, TurnManager.Instance.currentPhase.Value);
        string screen = Do("show");
        // The seat text reports the local seat and its turn position: 1 if seat 1 acts first,
        // otherwise 2.
        Assert.Contains($"seatText: \"座位 1 · 第 {(first == 1 ? 1 : 2)} 位行动\"", screen);
        Assert.Contains("phaseText: \"出牌阶段", screen);
        Assert.Matches("TurnDisplayPanel\\s+timerText: \"\\d+\"", screen);
    }

    [Fact]
    public void SeatsGoHostFirstThenByAscendingClientIdAndEachIsDealtFive()
    {
        // Clients 1 to 4 are added and client 1 is dropped before the room exists, so the joiners
        // are clients 2, 3 and 4.
        Do("click StartHostBtn", "client", "client", "client", "drop 1", "client", "type RoomNameInput r1", "click CreateBtn");
        foreach (int id in new[] { 2, 3, 4 }) Do($"as {id} RoomRpcHandler.JoinRoomServerRpc r1");
        Do("click StartGameBtn", "wait 0.2", "click 葬天帝", "click HeroSelectPanel/confirmButton");
        foreach (int id in new[] { 2, 3, 4 }) Do($"as {id} HeroSelectionManager.ConfirmSelectionServerRpc 桃花");
        // The wait is longer than StartMatch's because four hands are dealt.
        Do("wait 9");

        int first = TurnManager.Instance.activePlayerSeatId.Value;
        // Seats 1 to 4 map to clients 0, 2, 3 and 4: the host first, then ascending ids, skipping
        // the dropped one.
        Assert.Equal(new ulong[] { 0, 2, 3, 4 }, Enumerable.Range(1, 4).Select(s => NetworkPlayer.GetBySeatId(s).OwnerClientId));
        Assert.All(Enumerable.Range(1, 4), s => Assert.Equal(s == first ? 7 : 5, NetworkPlayer.GetBySeatId(s).HandCards.Count));
    }

    [Fact]
    public void AClientWithoutAValidPickHoldsTheStart()
    {
        OpenSelection(1);
        // An unknown hero name produces no "selected hero" log, so client 1 never counts as
        // confirmed.
        Do("click 葬天帝", "click HeroSelectPanel/confirmButton", "as 1 HeroSelectionManager.ConfirmSelectionServerRpc 无此英雄", "wait 1");

        Assert.DoesNotContain("Player 1 selected hero", Log);
        Assert.Null(NetworkPlayer.GetBySeatId(1));
        Assert.True(PanelManager.Instance.IsOpen("HeroSelectPanel"));
    }

    [Fact]
    public void AnEmptyDeckIsReportedOnlyToTheDrawingClient()
    {
        OpenSelection(1);
        var deck = SharedDeckManager.Instance;
        // The over-long request is for client 1, so the local host (client 0) prints nothing.
        deck.RequestDrawCardForPlayer(1, deck.GetRemainingCount() + 1);
        Assert.DoesNotContain("[Client] 牌库已空", Log);

        // The same shortage for client 0 prints the message locally.
        deck.RequestDrawCardForPlayer(0, 1);
        Assert.Contains("[Client] 牌库已空", Log);
    }
}
