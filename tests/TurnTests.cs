/*
 * Exercises the turn loop, the hand, the turn-bar UI and the server's phase rules in two- and
 * four-seat matches. T reads a UI text by path and Shown tests whether a path exists. Give fills a
 * hand either by card id through Draw or with hand-built NetworkCardData pushed through
 * SharedDeckManager's drawn-card RPC. PlayPhaseOf moves on to a seat's Play by ending other seats'
 * Play early. Play and most "as" commands act through the seat's OwnerClientId, so the server
 * checks a play as it would a remote player's. Expected values are traced from the starting 8
 * mana, 20 HP and each card's numbers.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Turns, the hand and the turn bar: jobs M2–M9, I1, I2, I5.</summary>
public class TurnTests : GameTest
{
    private static TurnManager TM => TurnManager.Instance;
    private static NetworkPlayer P(int seat) => NetworkPlayer.GetBySeatId(seat);
    /// <summary>
    /// Returns the text of a legacy Text or a TextMeshPro text on the found object, or null when
    /// the path finds nothing.
    /// </summary>
    private static string T(string path) =>
        Commands.Find(path, out _) is GameObject go ? go.GetComponent<Text>()?.text ?? go.GetComponent<TMPro.TMP_Text>()?.text : null;
    private static bool Shown(string path) => Commands.Find(path, out _) != null;
    private const string Confirm = "PlayerTurnPanel/confirmButton";
    /// <summary>
    /// Whether the turn panel's Confirm can be pressed right now.
    /// </summary>
    private static bool ConfirmOn => Commands.Find(Confirm, out _).GetComponent<Button>().interactable;

    /// <summary>Puts cards into the seat's hand as the server's draw does: the hand list, then the drawn-card RPC.</summary>
    private void Give(int seat, params NetworkCardData[] cards)
    {
        foreach (var card in cards)
        {
            P(seat).AddCardToHandDirectly(card);
            // NotifyCardDrawnClientRpc is non-public, so it is reached by reflection, with the
            // card and the seat as its arguments.
            typeof(SharedDeckManager).GetMethod("NotifyCardDrawnClientRpc", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(SharedDeckManager.Instance, new object[] { card, seat });
        }
        // One second lets the hand view catch up before the asserts.
        Do("wait 1");
    }

    private void Give(int seat, params int[] ids)
    {
        // Gives cards by id through the GameTest Draw helper.
        Draw(seat, ids);
        Do("wait 1");
    }

    /// <summary>Runs the game (ending other seats' Play early) until it is the seat's Play phase.</summary>
    private void PlayPhaseOf(int seat)
    {
        for (int i = 0; i < 400 && !(TM.currentPhase.Value == TurnPhase.Play && TM.activePlayerSeatId.Value == seat); i++)
        {
            int active = TM.activePlayerSeatId.Value;
            // Ends Play early as the active seat's owning client, so the server accepts the call.
            if (TM.currentPhase.Value == TurnPhase.Play) Do($"as {P(active).OwnerClientId} NetworkPlayer#{active}.EndPlayPhaseEarlyServerRpc");
            Do("wait 0.5");
        }
        // If 400 steps did not reach a Play phase, the test fails here.
        Assert.Equal(TurnPhase.Play, TM.currentPhase.Value);
    }

    /// <summary>
    /// PlayCardServerRpc takes the card id and the target seat.
    /// </summary>
    private void Play(int seat, int cardId, int target) => Do($"as {P(seat).OwnerClientId} NetworkPlayer#{seat}.PlayCardServerRpc {cardId} {target}");

    // ---------------------------------------------------------------- jobs

    [Fact]
    public void M2_TurnCycle()
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        Assert.Equal(7, P(1).HandCards.Count); // five dealt, two drawn in Prepare
        // Ten seconds into a 30-second Play, the timer shows 20.
        Do("wait 10");
        Assert.Equal("出牌阶段（我的回合）", T("PlayerTurnPanel/phaseText"));
        Assert.Equal("第 1 回合", T("PlayerTurnPanel/turnCountText"));
        Assert.Equal("20", T("TurnDisplayPanel/timerText"));

        Give(1, 1);
        Play(1, 1, 2);
        Assert.Equal("30", T("TurnDisplayPanel/timerText")); // a card restarts Play
        Assert.StartsWith("普通拳", T("PlayerTurnPanel/tipText"));

        // The cap is raised to the 7 cards in hand, so ending the turn skips Discard.
        P(1).handSizeCap = 7;
        Do("click PlayerTurnPanel/endTurnButton", "wait 0.2");
        Assert.Equal((TurnPhase.Prepare, 2), (TM.currentPhase.Value, TM.activePlayerSeatId.Value)); // at the cap: no Discard
        Assert.Equal("准备阶段（对手回合）", T("PlayerTurnPanel/phaseText"));

        Do("wait 32"); // seat 2's Play runs out with 7 cards over a cap of 5
        Assert.Equal((TurnPhase.Discard, 2), (TM.currentPhase.Value, TM.activePlayerSeatId.Value));
    }

    [Fact]
    public void M2_TheNextLivingSeatFollowsInAMatchOfFour()
    {
        StartMatch("葬天帝", "桃花", "因陀罗", "黄止水");
        PlayPhaseOf(1);
        // Seat 2 at 0 HP counts as dead, so after seat 1 the turn passes to seat 3.
        P(2).currentHealth.Value = 0;
        P(1).handSizeCap = 7;
        Do("click PlayerTurnPanel/endTurnButton", "wait 0.2");
        Assert.Equal(3, TM.activePlayerSeatId.Value);
    }

    [Fact]
    public void M3_CardAndTargetSelection()
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        // Cards 1, 8 and 65 each test one targeting rule.
        Give(1, 1, 8, 65);

        Assert.Contains("Hero_桃花_Seat2 [clickable] [highlighted]", Do("click Card_1_*", "show"));
        Assert.False(ConfirmOn); // an Enemy card waits for its target
        Do("click Hero_葬天帝_Seat1");
        Assert.False(ConfirmOn); // not a valid target
        Do("click OppositePanel");
        Assert.True(ConfirmOn);
        Assert.Equal(2, HandManager.Instance.selectedCardTargetSeatId);

        // Card 8 finds no target, so it is dropped from the selection with a tip.
        Do("click Card_8_*"); // needs a target under 5 HP
        Assert.Equal("无有效目标", T("PlayerTurnPanel/tipText"));
        Assert.Equal(0, HandManager.Instance.SelectedCount);

        Do("click Card_65_*", "click OppositePanel"); // needs a chanted target
        Assert.Equal("该目标不满足使用条件", T("PlayerTurnPanel/tipText"));
    }

    [Fact]
    public void M4_ConfirmPaysPlaysAndApplies()
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        Give(1, 1);
        Do("click Card_1_*", "click OppositePanel", "click " + Confirm, "wait 0.5");
        // 8 mana less the card's cost of 1.
        Assert.Equal(7, P(1).currentMana.Value);
        Assert.DoesNotContain(P(1).HandCards.ToList(), c => c.cardId == 1);
        Assert.False(Shown("handArea/Card_1_*"));
        Assert.True(Shown("discardPileArea/DiscardCard_普通拳"));
        // 桃花's shield of 10 drops by 2.
        Assert.Equal(8, P(2).currentShield.Value); // 1 + attack 1
        Assert.Equal("普通拳！造成2点物理伤害", T("PlayerTurnPanel/tipText"));

        PlayPhaseOf(2);
        Give(2, 10);
        // Card 10 costs 2, so seat 2 goes from 8 to 6 mana; its true damage skips the host's
        // shield and takes 20 HP to 18.
        Play(2, 10, 1); // a simulated client: true damage 1 + attack 1
        Assert.Equal(18, P(1).currentHealth.Value);
        Assert.Equal(6, P(2).currentMana.Value);
        Assert.Equal("18", T("StatusPanel/hpValueText"));
    }

    [Theory]
    [InlineData(CardType.Attack)]
    [InlineData(CardType.Defense)]
    [InlineData(CardType.Recovery)]
    public void M4_AnIdWithNoEffectFallsBackOnItsCardType(CardType type)
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        P(1).currentHealth.Value = 15;
        // Card id 60 is built by hand with every stat set, so only cardType decides the effect.
        Give(1, new NetworkCardData { cardId = 60, cost = 1, ad = 3, dp = 2, heal = 2, cardType = type, targetType = TargetType.Enemy });
        Play(1, 60, 2);
        var got = (P(2).currentHealth.Value, P(2).currentShield.Value, P(1).currentShield.Value, P(1).currentHealth.Value);
        // Attack takes 3 from 桃花's 10 shield, Defense adds 2 to 葬天帝's 5, and Recovery heals 15 to
        // 17.
        Assert.Equal(type == CardType.Attack ? (20, 7, 5, 15) : type == CardType.Defense ? (20, 10, 7, 15) : (20, 10, 5, 17), got); // the attack hits the target's shield
    }

    [Fact]
    public void M5_AFunctionCardOpensTheResponseWindowAndACounterVoidsIt()
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        Give(1, 44, 44);
        Give(2, 41);
        // Playing function card 44 opens OutOfTurnPlay, with seat 2 first to respond.
        Do("click Card_44_*", "click " + Confirm, "wait 0.2");
        Assert.Equal(TurnPhase.OutOfTurnPlay, TM.currentPhase.Value);
        Assert.Equal(2, TM.CurrentCounterSeatId);
        Play(2, 41, 2);
        Assert.Equal(TurnPhase.Play, TM.currentPhase.Value);
        // After the counter, Play restarts with its timer near 30 seconds.
        Assert.True(TM.phaseTimeRemaining.Value > 29);
        Assert.Equal(0, P(1).temporaryAtk); // countered: no effect
        // Both cards were still paid for: each seat is 1 below its 8.
        Assert.Equal((7, 7), (P(1).currentMana.Value, P(2).currentMana.Value));

        Do("click Card_44_*", "click " + Confirm, "wait 0.2");
        // Ending Play early during the window passes without a counter, so card 44 takes effect.
        Do("as 1 NetworkPlayer#2.EndPlayPhaseEarlyServerRpc", "wait 0.2"); // pass
        Assert.Equal(1, P(1).temporaryAtk);
        Assert.Equal("鲨！鲨！鲨！本回合攻击力+1", T("PlayerTurnPanel/tipText"));
        Assert.Equal(TurnPhase.Play, TM.currentPhase.Value);
    }

    [Fact]
    public void M5_CounterQueueRunsEnemiesInSeatOrderFromTheTrigger()
    {
        StartMatch("葬天帝", "桃花", "因陀罗", "黄止水");
        PlayPhaseOf(2);
        Give(1, 41);
        Give(2, 44, 44);
        Give(3, 1);
        Play(2, 44, 2);
        Assert.Equal(3, TM.CurrentCounterSeatId); // seat 4 is seat 2's ally
        Play(1, 41, 1);
        Play(3, 1, 2);
        // Neither card was taken: seat 1 is not yet the seat to respond, and card 1 cannot
        // counter.
        Assert.Equal((1, 1), (P(1).HandCards.Count(c => c.cardId == 41), P(3).HandCards.Count(c => c.cardId == 1))); // only 41, only in its window
        Do("wait 10.2"); // seat 3's ten seconds run out
        Assert.Equal(1, TM.CurrentCounterSeatId);
        // When the window reaches the host, the counter card is already selected and Confirm is
        // live.
        Assert.True(ConfirmOn); // card 41 selected for the host
        Assert.Equal("当前可使用无懈可鸡进行打断，点击确定反制", T("PlayerTurnPanel/tipText"));
        Do("click " + Confirm, "wait 0.2");
        Assert.Equal(0, P(2).temporaryAtk);
        Assert.Equal("无懈可鸡！对方功能牌无效", T("PlayerTurnPanel/tipText"));

        Play(2, 44, 2);
        // Seat 3 passes by RPC and the host by the end-turn button; the card resolves and seat 2
        // stays in Play.
        Do("as 2 NetworkPlayer#3.EndPlayPhaseEarlyServerRpc", "wait 0.2", "click PlayerTurnPanel/endTurnButton", "wait 0.2");
        Assert.Equal(1, P(2).temporaryAtk);
        Assert.Equal((TurnPhase.Play, 2), (TM.currentPhase.Value, TM.activePlayerSeatId.Value));
    }

    [Theory]
    [InlineData(52, "目标未死亡")]         // no dead ally
    [InlineData(65, "目标没有被引导效果")] // no chanted target
    public void M5_AnInvalidPlayIsRefusedWithTheCardAndManaBack(int cardId, string tip)
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        Give(1, cardId);
        BuffManager.Instance.ApplyBuff(1, BuffType.CostHalf, 1, 1);
        Do($"click Card_{cardId}_*", "click " + Confirm, "wait 0.5");
        Assert.Equal(tip, T("PlayerTurnPanel/tipText"));
        // Mana is back at the full 8.
        Assert.Equal(8, P(1).currentMana.Value);
        Assert.True(BuffManager.Instance.HasBuff(1, BuffType.CostHalf)); // kept for the next card
        Assert.Contains(P(1).HandCards.ToList(), c => c.cardId == cardId);
        Assert.True(Shown($"handArea/Card_{cardId}_*"));
        Assert.False(Shown("discardPileArea/DiscardCard_*")); // never announced as played
        Assert.Equal(TurnPhase.Play, TM.currentPhase.Value);
    }

    [Fact]
    public void M6_TwoCopiesMakeACombo()
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        Give(1, 4, 4);
        // Selecting two copies makes a combo, which costs 4 of the 8 mana.
        Do("click Card_4_*", "click Card_4_*#2", "click OppositePanel", "click " + Confirm, "wait 0.5");
        Assert.Equal(4, P(1).currentMana.Value);
        Assert.Equal(0, P(1).HandCards.Count(c => c.cardId == 4));
        Assert.Equal(6, P(2).currentShield.Value); // 3 + attack 1 to every enemy
        Assert.Equal("大玉螺旋丸！对所有敌人造成4点物理伤害", T("PlayerTurnPanel/tipText"));

        PlayPhaseOf(2);
        Give(2, 10, 10);
        // The combo RPC takes one card id and spends two copies from hand.
        Do("as 1 NetworkPlayer#2.PlayComboCardServerRpc 10");
        Assert.Equal(4, P(2).currentMana.Value);
        Assert.Equal(16, P(1).currentHealth.Value); // true damage 3 + attack 1
    }

    [Fact]
    public void M7_EndTurnEndsPlayEarly()
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        Do("as 1 NetworkPlayer#2.EndPlayPhaseEarlyServerRpc", "wait 0.2");
        Assert.Equal(TurnPhase.Play, TM.currentPhase.Value); // not seat 2's turn
        Do("click PlayerTurnPanel/endTurnButton", "wait 0.2");
        Assert.Equal(TurnPhase.Discard, TM.currentPhase.Value);
        // End turn is disabled once Discard begins.
        Assert.False(Commands.Find("PlayerTurnPanel/endTurnButton", out _).GetComponent<Button>().interactable);

        PlayPhaseOf(2);
        // With the cap at hand size, ending seat 2's Play goes straight to seat 1's Prepare.
        P(2).handSizeCap = 7;
        Do("as 1 NetworkPlayer#2.EndPlayPhaseEarlyServerRpc", "wait 0.2");
        Assert.Equal((TurnPhase.Prepare, 1), (TM.currentPhase.Value, TM.activePlayerSeatId.Value));
    }

    [Fact]
    public void M8_DiscardToTheCapByConfirmOrOnTimeout()
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        Do("click PlayerTurnPanel/endTurnButton", "wait 0.2");
        Assert.Equal(TurnPhase.Discard, TM.currentPhase.Value);
        // Each confirm discards one card, and Discard lasts until the hand is down from 7 to 5.
        Do("click handArea/Card_*", "click " + Confirm, "wait 0.2");
        Assert.Equal(6, P(1).HandCards.Count);
        Assert.Equal(TurnPhase.Discard, TM.currentPhase.Value);
        Do("click handArea/Card_*", "click " + Confirm, "wait 0.2");
        Assert.Equal(5, P(1).HandCards.Count);
        Assert.Equal(5, HandManager.Instance.handArea.childCount);
        Assert.Equal(2, TM.activePlayerSeatId.Value);

        PlayPhaseOf(2);
        Do("as 1 NetworkPlayer#2.EndPlayPhaseEarlyServerRpc", "wait 32"); // the server drops two cards
        Assert.Equal(5, P(2).HandCards.Count);
        Assert.Equal("5", T("OppositePanel/handCountText"));
        Assert.Equal("5", T("OtherPlayerHand/handCountText"));
        // The pile holds 4: seat 1's two discards and seat 2's two.
        Assert.Equal(4, Commands.Find("discardPileArea", out _).transform.childCount);
    }

    [Fact]
    public void M8_RemovingCardsFromTheEndRemovesThatMany()
    {
        StartMatch("葬天帝", "桃花");
        int before = HandManager.Instance.handArea.childCount;
        // The RPC's argument is how many hand views to remove from the end.
        Do("as 0 NetworkPlayer#1.RemoveHandCardClientRpc 2", "wait 0.1");
        Assert.Equal(before - 2, HandManager.Instance.handArea.childCount);
    }

    [Fact]
    public void M9_CancelLowersTheCardsAndClearsTheHighlights()
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        Give(1, 4, 4);
        Do("click Card_4_*", "click Card_4_*#2", "click OppositePanel");
        Assert.Equal(2, HandManager.Instance.SelectedCount);
        Do("click PlayerTurnPanel/cancelButton");
        Assert.Equal(0, HandManager.Instance.SelectedCount);
        // A selected card is lifted out of the layout by ignoreLayout; cancel puts each one back.
        Assert.All(HandManager.Instance.handArea.GetComponentsInChildren<LayoutElement>(), le => Assert.False(le.ignoreLayout));
        // Checks only the single dump line for 桃花's hero.
        Assert.DoesNotContain("[highlighted]", Do("show").Split('\n').Single(l => l.Contains("Hero_桃花")));
        Assert.False(ConfirmOn);
    }

    [Fact]
    public void I1_DiscardPileShowsTheLastFiveWithTooltips()
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        // Six plays while the pile keeps five, so the first 普通拳 has dropped off the front.
        Give(1, 1, 1, 1, 1, 10, 3);
        foreach (int id in new[] { 1, 1, 1, 1, 10, 3 }) Play(1, id, 2);
        Transform pile = Commands.Find("discardPileArea", out _).transform;
        Assert.Equal(new[] { "普通拳", "普通拳", "普通拳", "双刃斩击", "细雪" },
            Enumerable.Range(0, pile.childCount).Select(i => pile.GetChild(i).name.Substring("DiscardCard_".Length)));
        Do("hover DiscardCard_细雪");
        Assert.Equal("细雪", T("Tooltip/titleText"));
    }

    [Fact]
    public void I2_HoveringAHandCardShowsTooltipAndInfoPanel()
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        Give(1, 10);
        Do("hover handArea/Card_10_*");
        Assert.Equal(("双刃斩击", "2"), (T("Tooltip/titleText"), T("Tooltip/costText")));
        Assert.StartsWith("造成1+攻击力的真实伤害", T("Tooltip/descText"));
        // The info panel shows name, cost and the attack value 1.
        Assert.Equal(("双刃斩击", "2", "1"), (T("InfoPanel/nameText"), T("InfoPanel/costText"), T("InfoPanel/atkValue")));
        Do("leave handArea/Card_10_*");
        Assert.False(Shown("InfoPanel"));
        Assert.False(Shown("Tooltip/titleText"));
    }

    [Fact]
    public void I5_PanelsFollowTheGame()
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(2);
        Give(2, 44, 10, 38);
        // Card 44 gives +1 attack (shown as 2) and costs 1 (mana 7). The hand is 7 + 3 given - 1
        // played = 9.
        Play(2, 44, 2);
        Do("click PlayerTurnPanel/endTurnButton", "wait 0.2"); // the host passes
        Assert.Equal(("攻击力: 2", "7", "9"), (T("OppositePanel/atkText"), T("OppositePanel/ppValueText"), T("OppositePanel/handCountText")));
        Play(2, 10, 1);
        // Card 10 costs 2, so mana goes 7 to 5; true damage 1 + attack 2 takes the host from 20 to
        // 17.
        Assert.Equal(("17", "5"), (T("StatusPanel/hpValueText"), T("OppositePanel/ppValueText")));
        Play(2, 38, 1);
        Do("wait 10.2");
        Assert.Equal("混乱", T("StatusPanel/buffContainer/BuffIcon/buffName"));
        Assert.Equal("桃花·渴血", T("OppositePanel/buffContainer/BuffIcon/buffName"));
    }

    [Fact]
    public void I5_ShadowShieldIconsStayPurpleWhenTheShieldDrops()
    {
        StartMatch("玉黄大帝·二", "黄止水");
        PlayPhaseOf(1);
        Do("as 0 NetworkPlayer#1.CastSkillServerRpc 0 2", "as 1 NetworkPlayer#2.GainShieldServerRpc 3", "wait 0.1"); // 影役: one shadow shield
        PlayPhaseOf(2); // the shield resets at seat 2's turn start, the shadow shield stays
        Transform dp = Commands.Find("OppositePanel/dpGrid", out _).transform;
        // Only one dp icon remains, and it has the purple shadow-shield colour.
        Assert.Equal(new[] { true },
            Enumerable.Range(0, dp.childCount).Select(i => dp.GetChild(i).GetComponent<Image>().color.Equals(new Color(0.78f, 0f, 1f))));
    }

    // ---------------------------------------------------------------- rules

    [Theory]
    [InlineData("as 1 NetworkPlayer#2.PlayCardServerRpc 1 1")]   // not the active seat
    [InlineData("as 1 NetworkPlayer#2.PlayComboCardServerRpc 4")]
    [InlineData("as 1 NetworkPlayer#2.PlayCardServerRpc 41 2")]  // card 41 outside a response window
    [InlineData("as 0 NetworkPlayer#1.DiscardCardServerRpc 1")]  // discarding in Play
    [InlineData("as 1 SharedDeckManager.RequestDrawCardServerRpc")] // draws are the server's
    public void PhaseGateRefusesPlaysOutsideTheirPhase(string rpc)
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        Give(1, 1, 4, 4);
        Give(2, 1, 4, 4, 41);
        Do(rpc);
        // Hands are 7 + 3 for seat 1 and 5 + 4 for seat 2, since seat 2 has not drawn in a Prepare
        // yet; both seats still have 8 mana.
        Assert.Equal((10, 9, 8, 8), (P(1).HandCards.Count, P(2).HandCards.Count, P(1).currentMana.Value, P(2).currentMana.Value));
        Assert.False(Shown("discardPileArea/DiscardCard_*"));
    }

    [Theory]
    [InlineData(true, false, 3, 1)]  // a domain makes it cost 1
    [InlineData(false, true, 3, 2)]  // CostHalf rounds up
    [InlineData(true, false, 11, 0)] // a domain refuses cards over 10
    public void CostFollowsDomainAndCostHalf(bool domain, bool costHalf, int cost, int paid)
    {
        StartMatch("葬天帝", "桃花");
        PlayPhaseOf(1);
        P(1).domainActive.Value = domain;
        if (costHalf) BuffManager.Instance.ApplyBuff(1, BuffType.CostHalf, 1, 1);
        // Copies card 6's data with only the cost changed.
        var card = new NetworkCardData(DeckManager.Instance.GetCardDataById(6)) { cost = cost };
        Give(1, card);
        Play(1, 6, 2);
        // Domain: cost 1. CostHalf: 3 halves to 2, rounding up. A domain with cost 11: refused, 0
        // paid, and the card stays in hand.
        Assert.Equal(8 - paid, P(1).currentMana.Value);
        Assert.Equal(paid == 0 ? 1 : 0, P(1).HandCards.Count(c => c.cardId == 6));
        // CostHalf is gone in every row: used up in the second, never applied in the others.
        Assert.False(BuffManager.Instance.HasBuff(1, BuffType.CostHalf));
    }
}
