/*
 * Keeps a list of the most recently discarded cards and mirrors it as card objects under a
 * grid-laid-out area, rebuilding every displayed card on each add. Network card data is resolved
 * to a CardData through DeckManager, or copied into a new CardData when none is found. Each
 * displayed card is scaled down, shown face up, and given a discard-pile interaction component in
 * place of its normal one. A second instance destroys its own GameObject in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 弃牌堆管理器 - 在牌堆右侧显示最近5张弃置的牌
/// 使用方式：
/// 1. 挂载到牌堆区域或一个独立的GameObject上
/// 2. 设置discardPileArea作为弃牌堆显示区域
/// 3. 通过AddToPile方法添加弃置的牌
/// </summary>
public class DiscardPileController : MonoBehaviour
{
    public static DiscardPileController Instance { get; private set; }

    [Header("弃牌堆区域（Grid Layout Group自动排序）")]
    public Transform discardPileArea;             // 弃牌堆显示区域（必须有Grid Layout Group组件）
    /// <summary>
    /// This also caps the stored list, not just the display: cards beyond this count are dropped
    /// from discardPile itself.
    /// </summary>
    public int maxDisplayCount = 5;                // 最多显示5张

    [Header("显示设置")]
    public float cardScale = 0.6f;                 // 弃牌堆中的牌缩放

    // 弃牌堆数据
    private List<CardData> discardPile = new List<CardData>();
    private List<GameObject> displayedCards = new List<GameObject>();

    void Awake()
    {
        // 保证只有一个弃牌堆实例
        if (Instance != null && Instance != this)
        {
            // Destroys the whole GameObject rather than just this component, so any other
            // components on that object go with it.
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    void Start()
    {
        // 初始化弃牌堆显示
        ClearPile();
    }

    /// <summary>
    /// 添加一张牌到弃牌堆
    /// </summary>
    /// <param name="card">弃置的牌</param>
    public void AddToPile(CardData card)
    {
        discardPile.Add(card);
        UpdateDisplay();
    }

    /// <summary>
    /// 将网络卡牌数据添加到弃牌堆并显示
    /// </summary>
    public void AddToPile(NetworkCardData card)
    {
        CardData cardData = DeckManager.Instance?.GetCardDataById(card.cardId);
        if (cardData == null)
        {
            // The network fields are copied into a new CardData named Card_ plus the id, for
            // example Card_12 for id 12.
            cardData = ScriptableObject.CreateInstance<CardData>();
            cardData.cardID = card.cardId;
            cardData.cardName = $"Card_{card.cardId}";
            cardData.cost = card.cost;
            cardData.ad = card.ad;
            cardData.ap = card.ap;
            cardData.dp = card.dp;
            cardData.heal = card.heal;
            cardData.cardType = card.cardType;
            cardData.targetType = card.targetType;
        }
        AddToPile(cardData);
    }

    /// <summary>
    /// 清空弃牌堆
    /// </summary>
    public void ClearPile()
    {
        discardPile.Clear();
        DestroyDisplayedCards();
    }

    // 更新显示
    private void UpdateDisplay()
    {
        // 只保留最近maxDisplayCount张
        while (discardPile.Count > maxDisplayCount)
        {
            // The oldest card sits at index 0, so with the default cap of 5 a sixth add drops the
            // first card.
            discardPile.RemoveAt(0);
        }

        // 销毁之前显示的牌
        DestroyDisplayedCards();

        // 显示新的牌（右侧堆叠）
        for (int i = 0; i < discardPile.Count; i++)
        {
            GameObject cardObj = CreateCardObject(discardPile[i]);
            displayedCards.Add(cardObj);
        }
    }

    // 销毁已生成的牌对象
    private void DestroyDisplayedCards()
    {
        foreach (var card in displayedCards)
        {
            if (card != null) Destroy(card);
        }
        displayedCards.Clear();
    }

    // 创建弃牌堆中的牌显示
    private GameObject CreateCardObject(CardData card)
    {
        GameObject cardObj = null;

        // 优先从 DeckManager 获取对应的卡牌Prefab
        if (DeckManager.Instance != null)
        {
            // Looks the card up again by id, so the displayed object comes from DeckManager's
            // prefab even for cards passed in directly.
            CardData prefabData = DeckManager.Instance.GetCardDataById(card.cardID);
            if (prefabData != null)
            {
                cardObj = DeckManager.Instance.InstantiateCard(prefabData, discardPileArea);
            }
        }

        if (cardObj == null)
        {
            // Without a prefab, a bare light-gray Image is created instead. Passing false to
            // SetParent keeps its local transform, so the grid layout positions it.
            cardObj = new GameObject("DiscardCard");
            cardObj.transform.SetParent(discardPileArea, false);
            cardObj.AddComponent<UnityEngine.UI.Image>().color = new Color(0.8f, 0.8f, 0.8f);
        }

        cardObj.name = "DiscardCard_" + card.cardName;
        cardObj.transform.localScale = Vector3.one * cardScale;

        // 设置卡牌数据
        CardDisplay display = cardObj.GetComponent<CardDisplay>();
        if (display == null) display = cardObj.GetComponentInChildren<CardDisplay>();
        if (display != null)
        {
            display.cardData = card;
            // 确保显示正面
            display.SetCardFace(true);
        }

        // 移除CardInteraction，让弃牌堆牌不响应点击/悬停
        CardInteraction interaction = cardObj.GetComponent<CardInteraction>();
        if (interaction != null)
        {
            // Destroy takes effect at the end of the frame. The discard-pile interaction added
            // below then handles the card in place of the hand's interaction.
            Destroy(interaction);
        }

        // 添加弃牌堆专用交互组件（Grid Layout Group会管理位置）
        DiscardPileCardInteraction fixedInteraction = cardObj.AddComponent<DiscardPileCardInteraction>();
        // display is null here when neither the object nor any of its children has a CardDisplay.
        fixedInteraction.display = display;

        return cardObj;
    }

    /// <summary>
    /// 获取弃牌堆位置（用于多人同步动画起点）
    /// </summary>
    public Vector3 GetDiscardPilePosition()
    {
        // Falls back to this object's own position when no display area is assigned.
        return discardPileArea != null ? discardPileArea.position : transform.position;
    }

    /// <summary>
    /// 获取当前弃牌堆中的牌数量
    /// </summary>
    public int GetPileCount()
    {
        return discardPile.Count;
    }
}
