/*
 * Drives whole matches through the GameTest helpers and checks hero passives, buff ticking and how
 * buffs are shown. Some tests script the UI and RPCs as Do command strings and then read the
 * "show" dump or the printed Log. Others call EffectUtils, BuffManager or NetworkPlayer.StartTurn
 * directly and then read NetworkPlayer and CombatUnit state. Every test starts its own match.
 * Seats are counted from 1 in P, GetBySeatId and the BuffManager calls, while the "as" prefix
 * names the acting client, which here is one below the seat.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PassiveBuffTests : GameTest
{
    static NetworkPlayer P(int seat) => NetworkPlayer.GetBySeatId(seat);

    // Runs frames until the seat's Play phase (at most 3 minutes of game time).
    void WaitForPlay(int seat)
    {
        // If the phase never comes, the loop just ends, so a caller's asserts fail instead of the
        // test hanging.
        for (int i = 0; i < 180 && !(TurnManager.Instance.currentPhase.Value == TurnPhase.Play
            && TurnManager.Instance.activePlayerSeatId.Value == seat); i++) Do("wait 1");
    }

    [Fact]
    public void IndraPlaysThunderTribulationWithItsPassives()
    {
        StartMatch("因陀罗", "桃花");
        Draw(1, 6);
        // Lowers seat 1's HP by 2 so the passive heal asserted below has room to show; the wait
        // lets the RPC land.
        Do("as 0 NetworkPlayer#1.TakeFatigueDamageServerRpc 2", "wait 2");

        // Selects the card by its id and name, confirms it on the turn panel, then dumps the
        // screen for the buff check.
        string screen = Do("click Card_6_雷劫", "click PlayerTurnPanel/confirmButton", "show");

        Assert.Equal(6, P(1).currentMana.Value);          // 雷劫 3, 雷狱 -1
        Assert.Equal(19, P(1).currentHealth.Value);       // 万雷天牢引 HP+1
        // 桃花's shield starts at 10 (see PassiveShieldsStartRed), so 2 + 1 damage leaves 7.
        Assert.Equal(7, P(2).currentShield.Value);        // 2 + 追加 1
        Assert.Contains("buffName: \"吠陀经·2\"", screen);
    }

    [Fact]
    public void ThunderGodFiresAtTheCastersNextPlayPhaseAndLeavesThePanel()
    {
        StartMatch("因陀罗", "桃花");
        // Casts skill slot 1 through the action panel; the buff is on the status panel straight
        // after the cast.
        string cast = Do("wait 2", "click skillButton1", "click ActionPanel/confirmButton", "show");
        Assert.Contains("buffName: \"雷电之神\"", cast);

        // Seat 1 ends its turn by button and seat 2 ends Play early by RPC, so control comes back
        // to seat 1's Play, where the buff acts.
        Do("click endTurnButton");
        WaitForPlay(2);
        Do("as 1 NetworkPlayer#2.EndPlayPhaseEarlyServerRpc");
        WaitForPlay(1);

        // 9 is one below 桃花's starting shield of 10.
        Assert.Equal(9, P(2).currentShield.Value);
        // Only the dump before "ActionPanel" is searched, so the skill's own name on the action
        // panel does not count; the closing quote matches a quoted buff name.
        Assert.DoesNotContain("雷电之神\"", Do("show").Split("ActionPanel")[0]);
    }

    [Fact]
    public void HoveringABuffIconShowsItsNameAndDescription()
    {
        StartMatch("因陀罗", "桃花");
        Draw(1, 6);
        Do("wait 2", "click Card_6_雷劫", "click PlayerTurnPanel/confirmButton", "click skillButton1", "click ActionPanel/confirmButton");

        // BuffIcon is the first icon and BuffIcon#2 the second, in the order the card and then the
        // skill put them on.
        string veda = Do("hover StatusPanel/BuffIcon", "show");
        string god = Do("hover StatusPanel/BuffIcon#2", "show");
        string left = Do("leave StatusPanel/BuffIcon#2", "show");

        Assert.Contains("nameText: \"吠陀经\"", veda);
        Assert.Contains("descText: \"吠陀经·2层，每3次伤害消耗所有层数追加1点物理伤害\"", veda);
        Assert.Contains("nameText: \"雷电之神\"", god);
        Assert.Contains("descText: \"出牌阶段开始时敌方全体受法术伤害，自身HP+1\"", god);
        Assert.DoesNotContain("BuffTooltip", left);
    }

    [Fact]
    public void CardsSkillsHurtAndDeathAskForTheirVoicesAndTheDomainShowsItsEffectForItsTurn()
    {
        StartMatch("葬天帝", "桃花");
        string domain = Do("wait 2", "click skillButton1", "click ActionPanel/confirmButton", "show");
        Do("click endTurnButton");
        WaitForPlay(2);
        // The dump is taken at seat 2's Play, one turn after the cast, to show the domain
        // background is gone.
        string domainEnded = Do("show", "as 1 NetworkPlayer#2.EndPlayPhaseEarlyServerRpc");
        WaitForPlay(1);
        Draw(1, 7);
        // Fatigue damage skips the shield (17 HP after 3 in the turn-start test), so 19 leaves 桃花
        // at 1 HP and the card's hit gives both the hurt and the death voice.
        Do("as 1 NetworkPlayer#2.TakeFatigueDamageServerRpc 19");
        Do("click Card_7_渡客", "click OppositePanel", "click PlayerTurnPanel/confirmButton");

        Assert.Contains("VFX_DomainBg", domain);
        Assert.DoesNotContain("VFX_DomainBg", domainEnded);
        // The audio checks read Log, the game's printed output, not the screen dump.
        Assert.Contains("[Audio] sfxSource: 领域展开", Log);
        Assert.Contains("[Audio] voiceSource: 渡客（男）", Log);
        Assert.Contains("[Audio] voiceSource: femaleHurtVoice", Log);
        Assert.Contains("[Audio] voiceSource: femaleDeathVoice", Log);
    }

    // ---- passives, by trigger ----

    [Fact]
    public void TurnStartHealsWuMiaoAndGivesTaoHuaHerLifesteal()
    {
        StartMatch("五秒真华人", "桃花");
        Do("as 0 NetworkPlayer#1.TakeFatigueDamageServerRpc 3", "as 1 NetworkPlayer#2.TakeFatigueDamageServerRpc 3");
        // StartTurn is called directly, so both turn-start passives fire without running the turn
        // loop.
        P(1).StartTurn(); P(2).StartTurn();
        // The last argument, 2, is the dealing seat; the asserts show 桃花·渴血 turns the 2 damage
        // into HP for seat 2.
        EffectUtils.ApplyDamageToTarget(P(1), 2, true, 2);

        Assert.Equal(16, P(1).currentHealth.Value);   // 17 +1 at turn start, -2
        Assert.Equal(19, P(2).currentHealth.Value);   // 17 +2 drained
        Assert.Contains("buffName: \"桃花·渴血\"", Do("show"));
    }

    [Theory]
    [InlineData("葬天帝", 1)]
    [InlineData("铁血战士", 0)]
    public void TaoHuaGainsDefenceAfterFiveDamageInATurnOnlyBesideZangTianDi(string ally, int def)
    {
        // In a four-seat match seats 1 and 3 share a side, so the ally row decides which hero
        // stands beside 桃花.
        StartMatch(ally, "黄止水", "桃花", "五秒真华人");
        P(3).StartTurn();
        EffectUtils.ApplyDamageToTarget(P(3), 14, false, 2);   // 10 shield, 4 HP
        // Only 4 of the 14 reached HP, so the five-damage passive has not fired yet; the next
        // point makes 5.
        Assert.Equal(0, P(3).currentDef);
        EffectUtils.ApplyDamageToTarget(P(3), 1, false, 2);
        Assert.Equal(def, P(3).currentDef);
    }

    [Fact]
    public void ZangTianDiHitHealsThenShieldsUpToSeven()
    {
        StartMatch("葬天帝", "五秒真华人");
        Do("as 0 NetworkPlayer#1.TakeFatigueDamageServerRpc 1");
        // 葬天帝 starts with 5 shield. The test expects the hits to first fill the 1 lost HP and then
        // stop the shield at 7.
        for (int i = 0; i < 4; i++) EffectUtils.ApplyDamageToTarget(P(2), 1, false, 1);

        Assert.Equal(20, P(1).currentHealth.Value);
        Assert.Equal(7, P(1).currentShield.Value);
    }

    [Fact]
    public void HuangZhiShuiRevivesOnceAtTenWithWeak()
    {
        StartMatch("葬天帝", "黄止水");
        // Damage enough to kill triggers the revive, which sets HP to 10 and adds 虚弱.
        EffectUtils.ApplyDamageToTarget(P(2), 25, false, 1);
        Assert.Equal(10, P(2).currentHealth.Value);
        Assert.Contains("buffName: \"虚弱\"", Do("show"));

        // Weak doubles 5 to 10, exactly the revived HP, and the revive does not fire a second
        // time.
        EffectUtils.ApplyDamageToTarget(P(2), 5, false, 1);   // ×2
        Assert.Equal(0, P(2).currentHealth.Value);
    }

    [Theory]
    [InlineData("玉黄大帝", 6)]
    [InlineData("五秒真华人", 5)]
    public void DiscardPhaseKeepsTheHeroesHandCap(string hero, int kept)
    {
        StartMatch(hero, "桃花");
        // Seat 1 reaches Play with 5 dealt plus 2 drawn. Ending the turn discards down to the cap,
        // which is read once seat 2's Play begins.
        WaitForPlay(1);
        Do("click endTurnButton");
        WaitForPlay(2);
        Assert.Equal(kept, P(1).HandCards.Count);
    }

    [Theory]
    [InlineData("葬天帝", 5, true)]
    [InlineData("桃花", 10, true)]
    [InlineData("玉黄大帝", 0, false)]
    public void PassiveShieldsStartRed(string hero, int shield, bool red)
    {
        StartMatch(hero, "五秒真华人");
        Assert.Equal(shield, P(1).currentShield.Value);
        // A passive shield turns the unit's shield colour red; a hero with no passive shield keeps
        // white.
        Assert.Equal(red ? Color.red : Color.white, CombatUnit.GetBySeatId(1).shieldColor);
    }

    [Theory]
    [InlineData("铁血战士", 20)]
    [InlineData("五秒真华人", 18)]
    public void TieXueIsImmuneToDuKe(string hero, int hp)
    {
        StartMatch("葬天帝", hero);
        Draw(1, 7);
        Do("wait 2", "click Card_7_渡客", "click OppositePanel", "click PlayerTurnPanel/confirmButton");
        // 铁血战士 keeps all 20 HP, while 五秒真华人 loses 2 to the card.
        Assert.Equal(hp, P(2).currentHealth.Value);
    }

    // ---- buffs: tick and expiry at turn start (TurnManager's Prepare), acting at Play ----

    static void TurnStart(int seat)
    {
        // Stands in for the turn-start tick without running a turn: the first call ticks buffs
        // owned by the seat, the second those the seat cast.
        BuffManager.Instance.TickBuffsOnTurnStart(seat);
        BuffManager.Instance.TickCasterBuffsOnTurnStart(seat);
    }

    [Theory]
    [InlineData(BuffType.Sharp, 0, 0, 2, false)]      // turns 0: until the owner's next turn start
    [InlineData(BuffType.Splash, 1, 0, 2, false)]
    [InlineData(BuffType.Burn, 2, 1, 2, true)]        // a caster's buff is not ticked by its owner
    [InlineData(BuffType.Silence, 1, 1, 1, false)]    // but at the caster's turn start
    [InlineData(BuffType.Burn, 2, 1, 1, true)]
    [InlineData(BuffType.ThunderGod, 1, 0, 2, true)]  // kept to act at Play
    public void BuffsTickAtTurnStartAndTheirIconsLeave(BuffType type, int turns, int caster, int turnOf, bool kept)
    {
        StartMatch("五秒真华人", "铁血战士");
        // Puts the buff on seat 2 with the row's turns and caster. With caster 0 the owner's own
        // turn start ticks it.
        BuffManager.Instance.ApplyBuff(2, type, 1, turns, caster, 0, 0);
        Assert.True(CombatUnit.GetBySeatId(2).HasBuff(type));

        TurnStart(turnOf);

        // The manager's record and the unit's icon state must agree after the tick.
        Assert.Equal(kept, BuffManager.Instance.HasBuff(2, type));
        Assert.Equal(kept, CombatUnit.GetBySeatId(2).HasBuff(type));
    }

    [Theory]
    [InlineData(false, 19)]
    [InlineData(true, 20)]
    public void BurnHurtsAtPlayUnlessBlocked(bool block, int hp)
    {
        StartMatch("五秒真华人", "铁血战士");
        BuffManager.Instance.ApplyBuff(2, BuffType.Burn, 1, 2, 1, 0, 0);
        if (block) BuffManager.Instance.ApplyBuff(2, BuffType.Block, 1, 0);

        // Runs the buffs as the Play phase does. Block takes one Burn hit and is used up, while
        // Burn stays for its remaining turns.
        BuffManager.Instance.TryExecuteBuffs(2);

        Assert.Equal(hp, P(2).currentHealth.Value);
        Assert.True(BuffManager.Instance.HasBuff(2, BuffType.Burn));
        Assert.False(BuffManager.Instance.HasBuff(2, BuffType.Block));
    }

    [Fact]
    public void UnstoppableRefusesNegativeBuffs()
    {
        StartMatch("五秒真华人", "铁血战士");
        BuffManager.Instance.ApplyBuff(2, BuffType.Unstoppable, 1, 0);
        // Silence is the negative buff here; with Unstoppable on, it never reaches the unit.
        BuffManager.Instance.ApplyBuff(2, BuffType.Silence, 1, 1, 1, 0, 0);
        Assert.False(CombatUnit.GetBySeatId(2).HasBuff(BuffType.Silence));
    }
}
