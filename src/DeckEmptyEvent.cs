// 牌库为空事件
public class DeckEmptyEvent
{
}
