/*
 * Shows a card's icon on cardImage and toggles the Back overlay to flip between front and back.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardDisplay : MonoBehaviour
{
    [Header("卡牌数据")]
    public CardData cardData;
    
    [Header("UI 组件")]
    public Image cardImage;
    public Image Back;
    
    /// <summary>根据 CardData 刷新牌面图像</summary>
    public void InitializeFromCardData(CardData data)
    {
        cardData = data;
        if (cardData == null) return;
        
        // A null icon leaves the previous sprite in place.
        if (cardImage != null && cardData.icon != null)
        {
            cardImage.sprite = cardData.icon;
        }
    }
    
    /// <summary>切换正反面显示：进入战斗阶段后，非己方卡牌显示背面</summary>
    public void SetCardFace(bool showFront)
    {
        if (Back != null)
        {
            // 显示背面时，Back 显示；显示正面时，Back 隐藏
            Back.gameObject.SetActive(!showFront);
        }
    }
}
