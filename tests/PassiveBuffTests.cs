using System.Linq;
using UnityEngine;
using Xunit;

public class PassiveBuffTests : GameTest
{
    static NetworkPlayer P(int seat) => NetworkPlayer.GetBySeatId(seat);

    // Puts the cards on top of the deck and lets the seat draw them, as 肩炮 does.
    static void Draw(int seat, params int[] ids)
    {
        foreach (int id in ids.Reverse()) SharedDeckManager.Instance.InsertCardAtTop(DeckManager.Instance.GetCardDataById(id));
        SharedDeckManager.Instance.RequestDrawCardForPlayer(P(seat).OwnerClientId, ids.Length);
    }

    // Runs frames until the seat's Play phase (at most 3 minutes of game time).
    void WaitForPlay(int seat)
    {
        for (int i = 0; i < 180 && !(TurnManager.Instance.currentPhase.Value == TurnPhase.Play
            && TurnManager.Instance.activePlayerSeatId.Value == seat); i++) Do("wait 1");
    }

    [Fact]
    public void IndraPlaysThunderTribulationWithItsPassives()
    {
        StartMatch("因陀罗", "桃花");
        Draw(1, 6);
        Do("as 0 NetworkPlayer#1.TakeFatigueDamageServerRpc 2", "wait 2");

        string screen = Do("click Card_6_雷劫", "click PlayerTurnPanel/confirmButton", "show");

        Assert.Equal(6, P(1).currentMana.Value);          // 雷劫 3, 雷狱 -1
        Assert.Equal(19, P(1).currentHealth.Value);       // 万雷天牢引 HP+1
        Assert.Equal(7, P(2).currentShield.Value);        // 2 + 追加 1
        Assert.Contains("buffName: \"吠陀经·2\"", screen);
    }

    [Fact]
    public void ThunderGodFiresAtTheCastersNextPlayPhaseAndLeavesThePanel()
    {
        StartMatch("因陀罗", "桃花");
        string cast = Do("wait 2", "click skillButton1", "click ActionPanel/confirmButton", "show");
        Assert.Contains("buffName: \"雷电之神\"", cast);

        Do("click endTurnButton");
        WaitForPlay(2);
        Do("as 1 NetworkPlayer#2.EndPlayPhaseEarlyServerRpc");
        WaitForPlay(1);

        Assert.Equal(9, P(2).currentShield.Value);
        Assert.DoesNotContain("雷电之神\"", Do("show").Split("ActionPanel")[0]);
    }

    [Fact]
    public void HoveringABuffIconShowsItsNameAndDescription()
    {
        StartMatch("因陀罗", "桃花");
        Draw(1, 6);
        Do("wait 2", "click Card_6_雷劫", "click PlayerTurnPanel/confirmButton", "click skillButton1", "click ActionPanel/confirmButton");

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
    public void CardsSkillsHurtAndDeathAskForTheirVoicesAndTheDomainShowsItsEffect()
    {
        StartMatch("葬天帝", "桃花");
        Draw(1, 7);
        Do("as 1 NetworkPlayer#2.TakeFatigueDamageServerRpc 19", "wait 2");

        string domain = Do("click skillButton1", "click ActionPanel/confirmButton", "show");
        Do("click Card_7_渡客", "click OppositePanel", "click PlayerTurnPanel/confirmButton");

        Assert.Contains("VFX_DomainBg", domain);
        Assert.Contains("[Audio] sfxSource: 领域展开", Log);
        Assert.Contains("[Audio] voiceSource: 渡客（男）", Log);
        Assert.Contains("[Audio] voiceSource: femaleHurtVoice", Log);
        Assert.Contains("[Audio] voiceSource: femaleDeathVoice", Log);
    }
}
