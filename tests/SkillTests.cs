/*
 * Checks hero skills end to end for seat 1 and seat 2, plus the hero info panel. PlayOf moves
 * turns on to a seat's Play. Cast calls PlayOf and then fires the skill. Said appends the Log text
 * printed during its commands, so tip messages can be matched. AssertCast checks the cooldown and
 * the tip every successful cast leaves. Most tests loop over Seats in one match, so seat 2 casts
 * on a later turn, with whatever seat 1's turn left behind.
 */
using System.Linq;
using Xunit;

/// <summary>Hero skills (M10, M11) and the hero panel (I3). Seat 1 is the host, who casts by the skill bar; seat 2 is
/// a simulated client, who casts by its RPC. Each skill group runs with the same hero in both seats.</summary>
public class SkillTests : GameTest
{
    /// <summary>
    /// Order matters: seat 1 acts first, and PlayOf then runs on to seat 2's Play in the same
    /// match.
    /// </summary>
    private static readonly int[] Seats = { 1, 2 };

    private static NetworkPlayer P(int seat) => NetworkPlayer.GetBySeatId(seat);

    /// <summary>
    /// Slots count from 1; any slot other than 1 or 2 reads skill3.
    /// </summary>
    private static SkillData Skill(int seat, int slot) =>
        slot == 1 ? P(seat).characterData.skill1 : slot == 2 ? P(seat).characterData.skill2 : P(seat).characterData.skill3;

    /// <summary>
    /// currentCooldowns counts from 0, so slot 1 reads index 0.
    /// </summary>
    private static int Cooldown(int seat, int slot) => CombatUnit.GetBySeatId(seat).currentCooldowns[slot - 1];

    /// <summary>Runs the turns, ending other seats' play phases by their RPC, until SEAT's play phase.</summary>
    private void PlayOf(int seat)
    {
        var tm = TurnManager.Instance;
        for (int i = 0; i < 400 && !(tm.currentPhase.Value == TurnPhase.Play && tm.activePlayerSeatId.Value == seat); i++)
        {
            int active = tm.activePlayerSeatId.Value;
            // Each step either ends the active seat's Play by its own client (seat - 1) or waits
            // half a second, up to 400 steps.
            Do(tm.currentPhase.Value == TurnPhase.Play ? $"as {active - 1} NetworkPlayer#{active}.EndPlayPhaseEarlyServerRpc" : "wait 0.5");
        }
    }

    /// <summary>Runs the lines; returns their output and what the game printed meanwhile.</summary>
    private string Said(params string[] lines)
    {
        // Log only grows, so the substring from its length before the commands is exactly what
        // they printed.
        int mark = Log.Length;
        string output = Do(lines);
        return output + Log.Substring(mark);
    }

    /// <summary>In SEAT's play phase casts its skill SLOT at seat TARGET (0: none): the host by skill button, the
    /// opponent's panel and Confirm, the client by its RPC.</summary>
    private string Cast(int seat, int slot, int target = 0)
    {
        PlayOf(seat);
        // In the host branch, a target above 1 clicks OppositePanel, since seat 2 is the host's
        // only opponent here; "wait 0" fills the slot otherwise. The RPC takes the slot from 0 and
        // the target seat as is.
        return seat == 1
            ? Said($"click skillButton{slot}", target > 1 ? "click OppositePanel" : "wait 0", "click ActionPanel/confirmButton")
            : Said($"as {seat - 1} NetworkPlayer#{seat}.CastSkillServerRpc {slot - 1} {target}");
    }

    /// <summary>The rule every successful cast shares: the data's cooldown starts and the skill's tip shows.</summary>
    private void AssertCast(string said, int seat, int slot, bool tip = true)
    {
        SkillData skill = Skill(seat, slot);
        // Straight after a cast the cooldown equals the data's full value, before any turn start
        // lowers it.
        Assert.Equal(skill.cooldown, Cooldown(seat, slot));
        if (tip) Assert.Matches($"提示: .*{skill.skillName}！", said);
    }

    [Fact]
    public void SkillBarCastsOnATargetAndCountsTheCooldownDown()
    {
        StartMatch("黄止水", "黄止水");
        PlayOf(1);
        Do("click skillButton1");
        // 断骨 needs a target, so Confirm stays disabled until the opponent's panel is clicked.
        Assert.False(ActionPanelController.Instance.confirmButton.interactable);

        string said = Said("click OppositePanel", "click ActionPanel/confirmButton", "show");

        // Mana drops from the first turn's 8 to 6.
        Assert.Equal(6, P(1).currentMana.Value);
        Assert.True(BuffManager.Instance.HasBuff(2, BuffType.BoneBreak));
        Assert.Contains("tipText: \"断骨！", said);
        Assert.Contains("skillButton1: button \"断骨 / 冷却 3\" [disabled]", said);

        // Seat 2 casts the same skill on seat 1, by RPC this time.
        said = Cast(2, 1, 1);
        AssertCast(said, 2, 1);
        Assert.True(BuffManager.Instance.HasBuff(1, BuffType.BoneBreak));
        // Back at seat 1's next Play, one turn start has lowered the cooldown from 3 to 2.
        PlayOf(1);
        Assert.Contains("断骨 / 冷却 2", Do("show"));
    }

    [Theory]
    [InlineData("桃花", 3, "冷却", "技能冷却中！")]
    [InlineData("桃花", 3, "法力", "法力值不足！")]
    [InlineData("桃花", 3, "沉默", "被沉默，无法使用技能！")]
    [InlineData("铁血战士", 1, "生命", "HP不足，无法使用该技能！")]
    public void RefusedCastPaysNothingAndTipsWhy(string hero, int slot, string why, string tip)
    {
        StartMatch(hero, hero);
        foreach (int seat in Seats)
        {
            PlayOf(seat);
            NetworkPlayer me = P(seat);
            // A first cast puts the skill on cooldown, so the cast below is the refused one.
            if (why == "冷却") Cast(seat, slot);
            // The test expects 2 mana to be under the skill's cost.
            if (why == "法力") me.currentMana.Value = 2;
            if (why == "沉默") BuffManager.Instance.ApplyBuff(seat, BuffType.Silence, 1, 1);
            if (why == "生命") me.currentHealth.Value = 1;
            // The snapshot is taken after the setup, so only the refused cast is measured.
            int mana = me.currentMana.Value, hp = me.currentHealth.Value, shield = me.currentShield.Value, cd = Cooldown(seat, slot);

            string said = Cast(seat, slot);

            // the host's skill bar greys the button on cooldown, without mana or HP; a silenced click tips
            Assert.Contains(seat == 1 && why != "沉默" ? $"skillButton{slot} is not interactable" : tip, said);
            // A refused cast changes no mana, HP, shield or cooldown.
            Assert.Equal((mana, hp, shield, cd), (me.currentMana.Value, me.currentHealth.Value, me.currentShield.Value, Cooldown(seat, slot)));
        }
    }

    [Theory]
    [InlineData("葬天帝·二", 2)] // 通宵后的悔恨
    [InlineData("铁血战士", 2)]  // 燃尽了
    [InlineData("桃花", 1)]      // 桃花年年开
    public void CooldownOnlySkillsChangeNothingElse(string hero, int slot)
    {
        StartMatch(hero, hero);
        foreach (int seat in Seats)
        {
            PlayOf(seat);
            NetworkPlayer me = P(seat);
            // Hand count is in the snapshot too, since a cooldown-only skill must draw nothing.
            var before = (me.currentMana.Value, me.currentHealth.Value, me.currentShield.Value, me.currentHandCount);
            AssertCast(Cast(seat, slot), seat, slot, tip: false);
            Assert.Equal(before, (me.currentMana.Value, me.currentHealth.Value, me.currentShield.Value, me.currentHandCount));
        }
    }

    [Theory]
    [InlineData("五秒真华人", 1, 1, 0)] // 二次元教主
    [InlineData("桃花", 2, 2, 0)]       // 那里根本没有桃花
    [InlineData("黄止水", 2, 1, 7)]     // 肩炮：渡客置顶再摸
    [InlineData("桃花·二", 2, 1, 58)]   // 落英缤纷：千纸鹤置顶再摸
    public void DrawSkillsPayAndDraw(string hero, int slot, int drawn, int cardId)
    {
        StartMatch(hero, hero);
        foreach (int seat in Seats)
        {
            PlayOf(seat);
            NetworkPlayer me = P(seat);
            // In the two rows with a card id, that card is put on top of the deck before the draw,
            // so it becomes the last card in hand.
            int hand = me.currentHandCount, mana = me.currentMana.Value;
            AssertCast(Cast(seat, slot), seat, slot);
            Assert.Equal(hand + drawn, me.currentHandCount);
            // Draw skills pay mana by the data's ppCost.
            Assert.Equal(mana - Skill(seat, slot).ppCost, me.currentMana.Value);
            if (cardId > 0) Assert.Equal(cardId, me.HandCards[me.currentHandCount - 1].cardId);
        }
    }

    [Theory]
    [InlineData("桃花", 3, 5)]     // 我爱桃花
    [InlineData("玉黄大帝", 1, 1)] // 真龙出世（另摸1张）
    [InlineData("葬天帝·二", 3, 1)] // 休眠（另使通宵冷却-1）
    public void ShieldSkillsPayAndShield(string hero, int slot, int gain)
    {
        StartMatch(hero, hero);
        foreach (int seat in Seats)
        {
            PlayOf(seat);
            NetworkPlayer me = P(seat);
            // The shield is cleared first, so afterwards it equals exactly what the skill gave.
            me.currentShield.Value = 0; // 桃花's passive shield is at its cap of 10 until broken
            int mana = me.currentMana.Value;
            AssertCast(Cast(seat, slot), seat, slot);
            Assert.Equal(gain, me.currentShield.Value);
            Assert.Equal(mana - Skill(seat, slot).ppCost, me.currentMana.Value);
        }
    }

    [Theory]
    [InlineData("铁血战士", 1, 10, "刀客塔！")] // +3 能量，不超过上限 10
    [InlineData("葬天帝·二", 1, 8, "熬夜")]     // 通宵：能量回满到本回合的 8
    public void ManaSkillsPayHealthAndRestoreMana(string hero, int slot, int mana, string tip)
    {
        StartMatch(hero, hero);
        foreach (int seat in Seats)
        {
            PlayOf(seat);
            NetworkPlayer me = P(seat);
            // Starting both rows at 7 makes each result differ from the start: 7 + 3 = 10 at the
            // cap, or a refill to 8.
            me.currentMana.Value = 7;
            int hp = me.currentHealth.Value;
            string said = Cast(seat, slot);
            AssertCast(said, seat, slot, tip: false);
            Assert.Contains("提示: " + tip, said);
            Assert.Equal(mana, me.currentMana.Value);
            // These skills pay by the data's hpCost rather than mana.
            Assert.Equal(hp - Skill(seat, slot).hpCost, me.currentHealth.Value);
        }
    }

    [Fact]
    public void CalligraphyRaisesNextTurnsMana()
    {
        StartMatch("葬天帝", "葬天帝");
        // Both seats cast slot 3 in turn order before either one's next Play.
        foreach (int seat in Seats) AssertCast(Cast(seat, 3), seat, 3);
        foreach (int seat in Seats)
        {
            PlayOf(seat);
            Assert.Equal(10, P(seat).currentMana.Value); // 8 + 1 per turn + 1 from 书法
        }
    }

    [Theory]
    [InlineData("黄止水", 1, true, BuffType.BoneBreak)]     // 断骨
    [InlineData("桃花·二", 1, false, BuffType.Sharp)]       // 十里桃花
    [InlineData("因陀罗", 1, false, BuffType.ThunderGod)]   // 雷电之神
    [InlineData("玉黄大帝·二", 3, false, BuffType.Afterimage)] // 见影
    public void BuffSkillsPayAndBuff(string hero, int slot, bool onTarget, BuffType buff)
    {
        StartMatch(hero, hero);
        foreach (int seat in Seats)
        {
            // In a two-seat match 3 - seat gives the opponent: 1 for 2 and 2 for 1.
            int other = 3 - seat;
            PlayOf(seat);
            int mana = P(seat).currentMana.Value;
            AssertCast(Cast(seat, slot, onTarget ? other : 0), seat, slot);
            // Target skills put the buff on the opponent; the others put it on the caster.
            Assert.True(BuffManager.Instance.HasBuff(onTarget ? other : seat, buff));
            Assert.Equal(mana - Skill(seat, slot).ppCost, P(seat).currentMana.Value);
        }
    }

    [Fact]
    public void ShadowSkillsStackShadowShieldAndBreakItForDoubleMagicDamage()
    {
        StartMatch("玉黄大帝·二", "五秒真华人");
        NetworkPlayer target = P(2);

        // PlayOf returns at once while still in seat 1's Play, so all four casts here happen in
        // one turn.
        AssertCast(Cast(1, 1, 2), 1, 1);          // 影役
        Assert.Equal(1, target.shadowShield);
        AssertCast(Cast(1, 3), 1, 3);             // 见影：影役冷却清零
        Assert.Equal(0, Cooldown(1, 1));
        Cast(1, 1, 2);
        Assert.Equal(2, target.shadowShield);
        // 3 shield is put on the target just before 影灭, so the break can be seen to clear both
        // shield kinds.
        target.currentShield.Value = 3;
        int hp = target.currentHealth.Value;
        AssertCast(Cast(1, 2, 2), 1, 2);          // 影灭

        Assert.Equal((0, 0), (target.shadowShield, target.currentShield.Value));
        // Two shadow-shield layers were broken, and the test expects 4 HP lost.
        Assert.Equal(hp - 4, target.currentHealth.Value);
        Assert.Equal(1, P(1).currentMana.Value);
    }

    [Theory]
    [InlineData("葬天帝", false, 2, 1, 1, 0)]   // QQ空间：弃2张，+1能量，摸1张
    [InlineData("葬天帝", true, 1, 1, 0, 0)]    // 领域展开后的 QQ空间：弃1张，回1点法力
    [InlineData("玉黄大帝", false, 2, -2, 0, 3)] // 天罡：弃2张付2点法力，对目标造成 2+AP 法术伤害
    public void DiscardSkillsDiscardTheChosenCards(string hero, bool domain, int cards, int mana, int drawn, int damage)
    {
        StartMatch(hero, hero);
        foreach (int seat in Seats)
        {
            int other = 3 - seat;
            PlayOf(seat);
            // In the domain row, 领域展开 (slot 1) is cast first, which switches slot 2 to its
            // one-card form.
            if (domain)
            {
                AssertCast(Cast(seat, 1), seat, 1); // 领域展开
                Assert.True(P(seat).domainActive.Value);
            }
            NetworkPlayer me = P(seat);
            int hand = me.currentHandCount, pp = me.currentMana.Value, hp = P(other).currentHealth.Value;
            // The first `cards` hand cards, joined with commas for the client's RPC.
            string ids = string.Join(",", Enumerable.Range(0, cards).Select(i => me.HandCards[i].cardId));

            // Casting slot 2 only opens the discard choice; the cards are picked afterwards.
            Cast(seat, 2);
            if (seat == 1)
            {
                Assert.True(domain ? HandManager.Instance.skillDiscardMode : HandManager.Instance.multiSelectDiscardMode);
                // Card_*#i picks the i-th card in hand.
                for (int i = 1; i <= cards; i++) Do($"click Card_*#{i}");
                // Only 天罡 deals damage, so only then is the opponent's panel clicked as the
                // target.
                Do(damage > 0 ? "click OppositePanel" : "wait 0", "click PlayerTurnPanel/confirmButton");
                string screen = Do("show");
                // Splitting on DiscardCard_ gives one more part than there are pile entries.
                Assert.Equal(cards, screen.Split("DiscardCard_").Length - 1);
                Assert.Contains($"skillButton2: button \"{Skill(1, 2).skillName} / 冷却 {Skill(1, 2).cooldown}\" [disabled]", screen);
            }
            else Do($"as 1 NetworkPlayer#2.{(domain ? "SkillDiscardCard" : damage > 0 ? "TianGangDiscard" : "QQSpaceDiscard")}ServerRpc {ids} {(damage > 0 ? "1" : "")}");

            // The hand loses the discarded cards and gains what the skill draws; mana moves by the
            // row's signed amount.
            Assert.Equal(hand - cards + drawn, me.currentHandCount);
            Assert.Equal(pp + mana, me.currentMana.Value);
            Assert.Equal(hp - damage, P(other).currentHealth.Value);
            Assert.Equal(Skill(seat, 2).cooldown, Cooldown(seat, 2));
            if (damage > 0)
            {
                // A second 天罡 while on cooldown must change neither hand nor mana.
                Do($"as {seat - 1} NetworkPlayer#{seat}.TianGangDiscardServerRpc {me.HandCards[0].cardId} {other}"); // 冷却中
                Assert.Equal((hand - cards + drawn, pp + mana), (me.currentHandCount, me.currentMana.Value));
            }
        }
    }

    [Theory]
    [InlineData("葬天帝", "QQSpaceDiscardServerRpc 998,999", true)]        // cards it does not hold
    [InlineData("葬天帝", "QQSpaceDiscardServerRpc HELD", false)]          // outside its play phase
    [InlineData("玉黄大帝", "TianGangDiscardServerRpc 998,999 1", true)]
    [InlineData("玉黄大帝", "TianGangDiscardServerRpc HELD 1", false)]
    public void DiscardSkillRpcsDoNothingForCardsNotHeldOrOutsideThePlayPhase(string hero, string rpc, bool ownPhase)
    {
        StartMatch(hero, hero);
        // The cards-not-held rows run in seat 2's own Play, so only the card check can refuse
        // them; the held rows run in seat 1's Play.
        PlayOf(ownPhase ? 2 : 1);
        NetworkPlayer me = P(2);
        int hand = me.currentHandCount, pp = me.currentMana.Value, hp = P(1).currentHealth.Value;

        // HELD becomes seat 2's first two card ids.
        Do("as 1 NetworkPlayer#2." + rpc.Replace("HELD", $"{me.HandCards[0].cardId},{me.HandCards[1].cardId}"));

        // A refused RPC leaves hand, mana and the opponent's HP as they were.
        Assert.Equal((hand, pp, hp), (me.currentHandCount, me.currentMana.Value, P(1).currentHealth.Value));
    }

    [Fact]
    public void ClickingAHeroOrPanelTogglesTheHeroPanelAndHoverShowsTheSkill()
    {
        StartMatch("葬天帝", "玉黄大帝");

        // Clicking an opponent's panel opens the hero panel with its skills; clicking it again
        // closes it.
        string shown = Do("click OppositePanel", "show");
        Assert.Contains("roleNameText: \"玉黄大帝\"", shown);
        Assert.Contains("skillName: \"天罡\"", shown);
        Assert.DoesNotContain("roleNameText", Do("click OppositePanel", "show"));

        // Clicking a hero opens its panel; hovering a skill slot adds the cost and cooldown texts,
        // and leaving takes them off.
        shown = Do("click Hero_葬天帝_Seat1", "hover SkillSlot1", "show");
        Assert.Contains("roleNameText: \"葬天帝\"", shown);
        Assert.Contains("costText: \"消耗3点法力，冷却3回合 / 消耗：3 能量\"", shown);
        Assert.Contains("cooldownText: \"冷却：3 回合\"", shown);
        Assert.DoesNotContain("cooldownText", Do("leave SkillSlot1", "show"));
        Assert.DoesNotContain("roleNameText", Do("click Hero_葬天帝_Seat1", "show"));
    }
}
