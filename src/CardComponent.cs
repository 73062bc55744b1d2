/*
 * Read-only accessors over an assigned CardData, each returning a fallback when none is set: a
 * placeholder name or description, zero for numbers, Attack for the card type and Enemy for the
 * target type. The fallback also applies to a destroyed asset, because a UnityEngine.Object
 * converts to false once destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardComponent : MonoBehaviour
{
    [Header("卡牌数据引用")]
    public CardData cardData;
    
    public string GetCardName()
    {
        return cardData ? cardData.cardName : "未命名卡牌";
    }
    
    public string GetCardDescription()
    {
        return cardData ? cardData.description : "无描述";
    }
    
    public int GetCardCost()
    {
        return cardData ? cardData.cost : 0;
    }
    
    public int GetCardAttack()
    {
        return cardData ? cardData.ad : 0;
    }
    
    public int GetCardMagicPower()
    {
        return cardData ? cardData.ap : 0;
    }
    
    public int GetCardDefense()
    {
        return cardData ? cardData.dp : 0;
    }
    
    public int GetCardHeal()
    {
        return cardData ? cardData.heal : 0;
    }
    
    public CardType GetCardType()
    {
        return cardData ? cardData.cardType : CardType.Attack;
    }
    
    public TargetType GetTargetType()
    {
        return cardData ? cardData.targetType : TargetType.Enemy;
    }
}
