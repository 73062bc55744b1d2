using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>Starts the program as the start does (data, scenes, "RoomScene") and drives it by its input commands,
/// capturing what it prints.</summary>
public abstract class GameTest : IDisposable
{
    private readonly StringWriter _log = new StringWriter();
    private readonly TextWriter _console = Console.Out;

    protected GameTest(bool batchMode = false)
    {
        Engine.Reset();
        Console.SetOut(_log);
        UnityEngine.Random.InitState(7);
        Program.Boot(batchMode);
    }

    /// <summary>Runs the command lines in order; returns what they printed.</summary>
    protected string Do(params string[] lines) => string.Join("\n", lines.Select(Commands.Run));

    /// <summary>Hosts, lets simulated clients join a room and start it, picks the heroes (the host's by the hero
    /// panel, the others by their confirm RPC) and waits until the cards are dealt and the first turn runs.</summary>
    protected void StartMatch(params string[] heroes)
    {
        Do("click StartHostBtn", "type RoomNameInput r1", "click CreateBtn");
        for (int i = 1; i < heroes.Length; i++) Do("client", $"as {i} RoomRpcHandler.JoinRoomServerRpc r1");
        Do("click StartGameBtn", "wait 0.2", $"click {heroes[0]}", "click HeroSelectPanel/confirmButton");
        for (int i = 1; i < heroes.Length; i++) Do($"as {i} HeroSelectionManager.ConfirmSelectionServerRpc {heroes[i]}");
        Do("wait 8");
    }

    /// <summary>Puts the cards on top of the shared deck and lets the seat draw them, as 肩炮 does.</summary>
    protected static void Draw(int seat, params int[] ids)
    {
        foreach (int id in ids.Reverse()) SharedDeckManager.Instance.InsertCardAtTop(DeckManager.Instance.GetCardDataById(id));
        SharedDeckManager.Instance.RequestDrawCardForPlayer(NetworkPlayer.GetBySeatId(seat).OwnerClientId, ids.Length);
    }

    /// <summary>Everything printed so far (game logs and command output).</summary>
    protected string Log => _log.ToString();

    public void Dispose()
    {
        Engine.Reset();
        Console.SetOut(_console);
    }
}
