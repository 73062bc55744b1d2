using Unity.Netcode;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void HostFromTheRoomSceneReadiesTheRoomHandler()
    {
        string screen = Do("click StartHostBtn", "show");

        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.NotNull(RoomManager.Instance.RpcHandler);
        Assert.Contains("RpcHandler 已就绪", Log);
        Assert.Contains("RoomScene · host", screen);
    }
}
