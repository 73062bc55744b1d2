/*
 * Each test starts a fresh match, plays one card by id and compares health, shield, buffs, mana,
 * hand sizes, team ids or log text before and after. Begin fixes me (the seat whose turn it is
 * once the Play phase is reached) and foe, and Seat, Cast, Play and Pass all read those two
 * fields, so each test calls Begin first. Play casts through the server RPC command, checks that
 * mana fell, lets responders pass through Pass and returns only the log text written since it
 * began. The last four tests cover refused targets, a nullify played in the response window and a
 * play made by clicking through the hand UI.
 */
using System.Linq;
using Xunit;

/// <summary>Job M4 for every registered card id: each card, drawn into the acting player's hand and played through
/// PlayCardServerRpc (Function cards after the foe passes the response window), does what its effect class says.
/// Target column: 'f' the foe's seat, 's' the own seat, 'n' -1 (what the hand sends for AllEnemies/AllAllies).</summary>
public class CardEffectTests : GameTest
{
    /// <summary>
    /// Set by Begin and read by every helper: me is the seat TurnManager names as active after the
    /// wait loop, and foe is what me.GetOpponent returns.
    /// </summary>
    private NetworkPlayer me, foe;

    /// <summary>
    /// Starts a match with one name per seat, all the same, then sends up to 20 "wait 0.5" commands
    /// and stops early once the phase is Play; nothing here asserts that Play was reached.
    /// </summary>
    private void Begin(int players = 2)
    {
        StartMatch(Enumerable.Repeat("五秒真华人", players).ToArray());
        for (int i = 0; i < 20 && TurnManager.Instance.currentPhase.Value != TurnPhase.Play; i++) Do("wait 0.5");
        me = NetworkPlayer.GetBySeatId(TurnManager.Instance.activePlayerSeatId.Value);
        foe = me.GetOpponent();
    }

    /// <summary>
    /// Any letter other than 'f' or 's' gives -1, not only 'n'.
    /// </summary>
    private int Seat(char t) => t == 'f' ? foe.seatId : t == 's' ? me.seatId : -1;

    /// <summary>
    /// Sends the RPC as the client that owns the caster: a caster at seat 1 owned by client 2,
    /// playing card 44 on -1, gives "as 2 NetworkPlayer#1.PlayCardServerRpc 44 -1".
    /// </summary>
    private string Cast(NetworkPlayer by, int id, int target) =>
        Do($"as {by.OwnerClientId} NetworkPlayer#{by.seatId}.PlayCardServerRpc {id} {target}");

    /// <summary>Gives the card to the acting player, who plays it (the mana must be paid); each enemy passes the
    /// response window by End turn. Returns what was printed meanwhile.</summary>
    private string Play(int id, int target)
    {
        // Log length and mana are taken before Draw, so the returned substring holds only what
        // this play printed, and the mana check compares against the value from before the play.
        int start = Log.Length, mana = me.currentMana.Value;
        Draw(me.seatId, id);
        Cast(me, id, target);
        // Mana is read right after the cast, before the response window is passed; the message
        // carries the card id so a failing row can be found.
        Assert.True(me.currentMana.Value < mana, $"card {id} refused");
        Pass();
        return Log.Substring(start);
    }

    /// <summary>Each enemy in turn passes the response window by End turn.</summary>
    private void Pass()
    {
        // At most three rounds, each skipped once the phase leaves OutOfTurnPlay, so a window that
        // stays open cannot loop forever; if no window opened, the body never runs.
        for (int i = 0; i < 3 && TurnManager.Instance.currentPhase.Value == TurnPhase.OutOfTurnPlay; i++)
        {
            // The responding seat is read again each round instead of using foe, so each pass goes
            // to whichever seat holds the window at that moment.
            var c = NetworkPlayer.GetBySeatId(TurnManager.Instance.CurrentCounterSeatId);
            Do($"as {c.OwnerClientId} NetworkPlayer#{c.seatId}.EndPlayPhaseEarlyServerRpc", "wait 0.1");
        }
        // This closing wait runs in every case, also when no window was open.
        Do("wait 1");
    }

    [Theory]
    // damage (the caster at 9 HP, below half), heal of the caster
    [InlineData(1, 'f', 9, 20, 9, 18)] [InlineData(2, 'f', 9, 20, 9, 18)] [InlineData(3, 'f', 9, 20, 11, 18)]
    [InlineData(4, 'f', 9, 20, 9, 18)] [InlineData(6, 'n', 9, 20, 9, 18)] [InlineData(7, 'f', 9, 20, 9, 18)]
    [InlineData(9, 'n', 9, 20, 9, 18)] [InlineData(10, 'f', 9, 20, 9, 18)] [InlineData(12, 'f', 9, 20, 9, 16)]
    [InlineData(13, 'f', 9, 20, 9, 15)] [InlineData(14, 'f', 9, 20, 9, 19)] [InlineData(16, 'f', 9, 20, 9, 14)]
    [InlineData(17, 'f', 9, 20, 9, 16)] [InlineData(18, 'f', 9, 20, 9, 18)] [InlineData(19, 'n', 9, 20, 11, 18)]
    [InlineData(20, 'f', 9, 20, 9, 18)] [InlineData(21, 'f', 9, 20, 9, 18)] [InlineData(22, 'f', 9, 20, 13, 15)]
    [InlineData(24, 'f', 9, 20, 9, 16)] [InlineData(24, 'f', 10, 20, 10, 18)] [InlineData(26, 'f', 9, 20, 9, 18)]
    [InlineData(27, 'f', 9, 20, 9, 16)] [InlineData(28, 'f', 9, 20, 9, 18)] [InlineData(29, 'f', 9, 20, 11, 18)]
    [InlineData(30, 'n', 9, 20, 7, 18)] [InlineData(31, 'f', 9, 20, 20, 9)] [InlineData(32, 'n', 9, 20, 11, 18)]
    [InlineData(33, 'f', 9, 20, 9, 18)] [InlineData(34, 'n', 9, 20, 9, 18)] [InlineData(78, 'n', 9, 20, 11, 19)]
    [InlineData(87, 'f', 9, 20, 9, 18)] [InlineData(87, 's', 9, 20, 12, 20)]
    // 秒杀秘技 only below 5 HP: the target dies, the caster pays its HP
    [InlineData(8, 'f', 9, 4, 5, 0)] [InlineData(8, 'f', 9, 20, 9, 20)]
    // heals, capped at max HP
    [InlineData(42, 's', 9, 20, 10, 20)] [InlineData(46, 's', 9, 20, 11, 20)] [InlineData(61, 'f', 9, 20, 11, 20)]
    [InlineData(73, 's', 9, 20, 12, 20)] [InlineData(73, 's', 19, 20, 20, 20)] [InlineData(75, 'n', 9, 20, 11, 20)]
    [InlineData(76, 's', 9, 20, 12, 20)] [InlineData(77, 's', 9, 20, 13, 20)] [InlineData(80, 's', 9, 20, 13, 20)]
    [InlineData(82, 's', 9, 20, 11, 20)] [InlineData(83, 's', 9, 20, 12, 20)] [InlineData(86, 's', 9, 20, 10, 20)]
    public void HealthFollowsTheCard(int id, char target, int myHp, int foeHp, int myHpAfter, int foeHpAfter)
    {
        Begin();
        me.currentHealth.Value = myHp;
        foe.currentHealth.Value = foeHp;

        string output = Play(id, Seat(target));

        Assert.Equal((myHpAfter, foeHpAfter), (me.currentHealth.Value, foe.currentHealth.Value));
        // Only a play that changed some health must print the PlayerTurnPanel hint in this play's
        // log slice; a row such as (8, 'f', 9, 20, 9, 20) changes nothing and skips the check.
        if ((myHp, foeHp) != (myHpAfter, foeHpAfter)) Assert.Contains("[PlayerTurnPanel] 提示", output);
    }

    [Theory]
    [InlineData(28, 'f', 0, 0, 1, 0, 15)] [InlineData(46, 's', 0, 0, 1, 0, 17)] [InlineData(74, 's', 0, 0, 3, 0, 15)]
    [InlineData(79, 's', 0, 0, 3, 0, 15)] [InlineData(82, 's', 0, 0, 1, 0, 17)] [InlineData(84, 's', 0, 0, 2, 0, 15)]
    [InlineData(85, 'n', 0, 0, 2, 0, 15)] [InlineData(47, 's', 3, 0, 0, 0, 18)] [InlineData(50, 's', 2, 3, 0, 0, 15)]
    [InlineData(59, 'f', 2, 3, 2, 0, 15)]
    public void ShieldFollowsTheCard(int id, char target, int mine, int foes, int mineAfter, int foesAfter, int myHpAfter)
    {
        // A row reads (card, target, my shield, foe shield, my shield after, foe shield after, my
        // HP after). Health starts at 15 so that changes show: (47, 's', 3, ...) expects my shield
        // to go from 3 to 0 and my HP from 15 to 18.
        Begin();
        me.currentHealth.Value = 15;
        me.currentShield.Value = mine;
        foe.currentShield.Value = foes;

        Play(id, Seat(target));

        Assert.Equal((mineAfter, foesAfter, myHpAfter), (me.currentShield.Value, foe.currentShield.Value, me.currentHealth.Value));
    }

    [Theory]
    [InlineData(2, 'f', BuffType.Burn, true)] [InlineData(13, 'f', BuffType.Afterimage, false)]
    [InlineData(15, 'n', BuffType.RequiemChanted, true)] [InlineData(21, 'f', BuffType.YanLv2Chanted, true)]
    [InlineData(23, 'f', BuffType.YingHuangChanted, true)] [InlineData(25, 'n', BuffType.WuDingChanted, true)]
    [InlineData(26, 'f', BuffType.Sharp, false)] [InlineData(38, 'f', BuffType.Confusion, true)]
    [InlineData(39, 's', BuffType.Splash, false)] [InlineData(42, 's', BuffType.Block, false)]
    [InlineData(43, 's', BuffType.Bloodthirsty, false)] [InlineData(45, 's', BuffType.Unstoppable, false)]
    [InlineData(48, 's', BuffType.HPShare, true)] [InlineData(54, 'f', BuffType.Bottom, true)]
    [InlineData(55, 's', BuffType.Thorn, false)] [InlineData(56, 'f', BuffType.Burning, true)]
    [InlineData(58, 's', BuffType.Origami, false)] [InlineData(62, 'f', BuffType.Silence, true)]
    [InlineData(63, 's', BuffType.CostHalf, false)] [InlineData(81, 's', BuffType.Elixir, false)]
    public void CardAppliesItsBuff(int id, char target, BuffType buff, bool onFoe)
    {
        Begin();

        Play(id, Seat(target));

        // onFoe, not the target letter, picks whose buffs are checked: card 13 targets the foe,
        // yet Afterimage is expected on me.
        Assert.True(BuffManager.Instance.HasBuff((onFoe ? foe : me).seatId, buff));
    }

    [Theory]
    [InlineData(9, 'n', BuffType.WuDingChanted, false)] [InlineData(18, 'f', BuffType.WuDingChanting, true)]
    [InlineData(45, 's', BuffType.Burn, false)] [InlineData(53, 'n', BuffType.Burn, false)]
    [InlineData(61, 'f', BuffType.Sharp, true)] [InlineData(86, 's', BuffType.Burn, false)]
    public void CardRemovesABuff(int id, char target, BuffType buff, bool onFoe)
    {
        Begin();
        int seat = (onFoe ? foe : me).seatId;
        // The buff is put on the checked seat first, so the test passes only if the card takes it
        // away, not merely if the card leaves it off.
        BuffManager.Instance.ApplyBuff(seat, buff, 1, 1);

        Play(id, Seat(target));

        Assert.False(BuffManager.Instance.HasBuff(seat, buff));
    }

    [Theory]
    [InlineData(20, 'f', "next", 1)] [InlineData(36, 's', "next", 2)] [InlineData(35, 's', "mana", 0)]
    [InlineData(37, 's', "def", 2)] [InlineData(40, 's', "atk", 1)] [InlineData(44, 's', "atk", 1)]
    [InlineData(45, 's', "atk", 1)] [InlineData(66, 'n', "atk", 1)] [InlineData(51, 's', "foeAtk", -1)]
    [InlineData(14, 'f', "hand", 1)] [InlineData(40, 's', "hand", 2)] [InlineData(46, 's', "hand", 1)]
    [InlineData(57, 'f', "hand", 1)] [InlineData(57, 'f', "foeHand", -1)] [InlineData(64, 's', "hand", 2)]
    [InlineData(67, 's', "hand", 3)] [InlineData(69, 's', "hand", 1)] [InlineData(69, 's', "foeHand", 1)]
    public void CardChangesAStat(int id, char target, string stat, int change)
    {
        Begin();
        // Among the rows, only "foeHand" reaches the default arm, which reads the foe's hand
        // count; a misspelt stat name would read it too.
        System.Func<int> read = stat switch
        {
            "next" => () => me.nextTurnManaBonus,
            "mana" => () => me.currentMana.Value,
            "def" => () => me.currentDef,
            "atk" => () => me.temporaryAtk,
            "foeAtk" => () => foe.temporaryAtk,
            "hand" => () => me.HandCards.Count,
            _ => () => foe.HandCards.Count,
        };
        int before = read();

        Play(id, Seat(target));

        // The change is a difference: (57, 'f', "foeHand", -1) expects the foe to lose one card.
        // (35, 's', "mana", 0) passes only if mana, which Play requires to drop at the cast, is
        // back at its start value by the end.
        Assert.Equal(change, read() - before);
    }

    [Fact]
    public void RandomCardsStayWithinTheirRolls()
    {
        Begin();
        Play(11, foe.seatId);
        // The test takes 20 as the starting health of both seats: the foe at 14 gives a loss of 6,
        // which passes, while a loss of 7 or 12 would fail.
        int loss = 20 - foe.currentHealth.Value;
        Assert.True(loss % 2 == 0 && loss >= 2 && loss <= 10, $"魔典终章 took {loss}");

        Play(5, foe.seatId);
        // After card 5, the foe's further loss is 20 - loss - foe HP and mine is 20 - my HP;
        // together they must come to exactly 2, however the loss is split between the seats.
        Assert.Equal(2, 20 - loss - foe.currentHealth.Value + 20 - me.currentHealth.Value);
    }

    [Fact]
    public void ReZeroSpendsAllManaAndHandsAndDiscardsFromTheTarget()
    {
        Begin();
        int foeHand = foe.HandCards.Count;
        Play(68, foe.seatId);

        // The foe loses up to five cards, floored at zero: a hand of 7 ends at 2 and a hand of 3
        // at 0. My mana and hand must both end empty.
        Assert.Equal((0, 0, System.Math.Max(0, foeHand - 5)), (me.currentMana.Value, me.HandCards.Count, foe.HandCards.Count));
    }

    [Fact]
    public void TeamSwapMakesTheTargetsTeamTheCasters()
    {
        Begin();
        int mine = me.teamId.Value, foes = foe.teamId.Value;
        Play(49, foe.seatId);

        Assert.Equal((foes, mine), (me.teamId.Value, foe.teamId.Value));
    }

    [Fact]
    public void NullifyInTheResponseWindowCancelsTheFunctionCard()
    {
        Begin();
        Draw(foe.seatId, 41);
        Draw(me.seatId, 44);
        Cast(me, 44, me.seatId);
        // There is no Pass here: the foe answers card 44 by casting 41 from its own seat while the
        // window is open.
        Cast(foe, 41, foe.seatId);
        Do("wait 1");

        // Card 44 adds one temporary attack when it resolves (its "atk" row in CardChangesAStat),
        // so 0 shows it was cancelled.
        Assert.Equal(0, me.temporaryAtk);
        Assert.Equal(TurnPhase.Play, TurnManager.Instance.currentPhase.Value);
        Assert.Contains("无懈可鸡！对方功能牌无效", Log);
    }

    [Fact]
    public void SiBiDuoRefusesAnUnchantedTargetAndResolvesAChantNow()
    {
        Begin();
        Draw(me.seatId, 65);
        Cast(me, 65, foe.seatId);
        // The first cast targets a foe with no chant buff: mana must still be 8 and card 65 still
        // in hand, so the refusal costs nothing.
        Assert.Equal((8, true), (me.currentMana.Value, me.HandCards.Any(c => c.cardId == 65)));
        Assert.Contains("目标没有被引导效果", Log);

        // Card 25 puts WuDingChanted on the foe (its CardAppliesItsBuff row), which gives the
        // second cast of 65 a valid target; the test then expects foe HP to fall from 20 to 18 and
        // both chant buffs to be gone.
        Play(25, -1);
        Play(65, foe.seatId);

        Assert.Equal(18, foe.currentHealth.Value);
        Assert.False(BuffManager.Instance.HasBuff(foe.seatId, BuffType.WuDingChanted));
        Assert.False(BuffManager.Instance.HasBuff(me.seatId, BuffType.WuDingChanting));
    }

    [Fact]
    public void ReviveAllyRefusesALivingTargetAndRevivesADeadOne()
    {
        // Four seats, so that me.GetAlly has a seat to return; the cast on a living ally must
        // leave mana at 8 and card 52 in hand, like the refusal above.
        Begin(4);
        NetworkPlayer ally = me.GetAlly();
        Draw(me.seatId, 52);
        Cast(me, 52, ally.seatId);
        Assert.Equal((8, true), (me.currentMana.Value, me.HandCards.Any(c => c.cardId == 52)));
        Assert.Contains("目标未死亡", Log);

        // The ally is made dead by setting its health to 0 directly; after the play the test
        // expects me at 19, the ally at 1 and three more cards in the ally's hand.
        ally.currentHealth.Value = 0;
        int hand = ally.HandCards.Count;
        Play(52, ally.seatId);

        Assert.Equal((19, 1, hand + 3), (me.currentHealth.Value, ally.currentHealth.Value, ally.HandCards.Count));
    }

    [Theory]
    [InlineData(8, 4, 0)] [InlineData(8, 20, 20)] [InlineData(65, 20, 18)] [InlineData(87, 20, 18)]
    public void HandTakesOnlyAValidTargetAndTheCardResolves(int id, int foeHp, int foeHpAfter)
    {
        Begin();
        // The clicks below act through the local player's hand, so the test first requires the
        // local NetworkPlayer to be me.
        Assert.Same(NetworkPlayer.LocalInstance, me);
        foe.currentHealth.Value = foeHp;
        // Card 65 needs a chanted target, so card 25 is played first, as in the SiBiDuo test.
        if (id == 65) Play(25, -1);
        Draw(me.seatId, id);

        // Picks the card by name pattern (Card_8_* for id 8), clicks the opposite panel as the
        // target, then confirms; rows (8, 4, 0) and (8, 20, 20) expect the kill at foe HP 4 and no
        // change at 20.
        Do($"click Card_{id}_*", "click OppositePanel", "click PlayerTurnPanel/confirmButton");
        Pass();

        Assert.Equal(foeHpAfter, foe.currentHealth.Value);
    }
}
