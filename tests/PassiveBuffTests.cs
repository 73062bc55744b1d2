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
}
