/*
 * Fills a card prefab's UI from a CardData. Initialize stores the data and the owning player and
 * writes the image, name, cost and description into whichever fields are assigned; UpdateCardStats
 * then shows only the stat text that matches the card type. A click sends the card's position
 * among its siblings as the hand index to the owner's play request, and only during the owner's
 * turn.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 卡牌UI显示脚本 - 挂载在卡牌预制体上
/// </summary>
public class CardUI : MonoBehaviour
{
    /// <summary>
    /// Any of these references may be left unassigned; the code below skips each one that is null.
    /// </summary>
    [Header("UI组件")]
    public Image cardImage;
    public Text cardNameText;
    public Text cardCostText;
    public Text cardDescriptionText;
    public Text cardAttackText;
    public Text cardDefenseText;
    public Text cardHealthText;

    [Header("卡牌数据")]
    private CardData cardData;
    private NetworkPlayer owner;

    /// <summary>
    /// 初始化卡牌显示
    /// </summary>
    public void Initialize(CardData data, NetworkPlayer player)
    {
        // Initialize must run before OnCardClicked or UpdateCardStats, since both read these
        // fields.
        cardData = data;
        owner = player;

        // 显示卡牌图片
        if (cardImage != null && cardData.icon != null)
        {
            cardImage.sprite = cardData.icon;
        }

        // 显示卡牌名称
        if (cardNameText != null)
        {
            cardNameText.text = cardData.cardName;
        }

        // 显示费用
        if (cardCostText != null)
        {
            cardCostText.text = cardData.cost.ToString();
        }

        // 显示描述
        if (cardDescriptionText != null)
        {
            cardDescriptionText.text = cardData.description;
        }

        // 显示数值属性
        UpdateCardStats();
    }

    /// <summary>
    /// 更新卡牌数值显示
    /// </summary>
    private void UpdateCardStats()
    {
        // 隐藏所有数值文本
        if (cardAttackText != null) cardAttackText.gameObject.SetActive(false);
        // All three stat texts are hidden first so that re-initializing leaves no stale stat
        // visible. Function or any unmatched type ends with none shown.
        if (cardDefenseText != null) cardDefenseText.gameObject.SetActive(false);
        if (cardHealthText != null) cardHealthText.gameObject.SetActive(false);

        // 根据卡牌类型显示相应的数值
        switch (cardData.cardType)
        {
            case CardType.Attack:
                if (cardAttackText != null)
                {
                    cardAttackText.text = cardData.ad.ToString();
                    cardAttackText.gameObject.SetActive(true);
                }
                break;

            case CardType.Defense:
                if (cardDefenseText != null)
                {
                    cardDefenseText.text = cardData.dp.ToString();
                    cardDefenseText.gameObject.SetActive(true);
                }
                break;

            case CardType.Recovery:
                if (cardHealthText != null)
                {
                    cardHealthText.text = cardData.heal.ToString();
                    cardHealthText.gameObject.SetActive(true);
                }
                break;

            case CardType.Function:
                // 功能牌不显示数值
                break;
        }
    }

    /// <summary>
    /// 点击卡牌时调用
    /// </summary>
    public void OnCardClicked()
    {
        if (owner != null && owner.isPlayerTurn)
        {
            // The sibling index is used as the hand index, so card objects must stay in the same
            // order as the owner's hand cards.
            int cardIndex = transform.GetSiblingIndex();
            owner.PlayCardServerRpc(cardIndex, 0);
        }
    }
}
