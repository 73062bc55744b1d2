/*
 * Fills a card information panel with a card's name, description, heal, cost, armor and icon, plus
 * one tinted ball showing its attack value. It opens and closes the panel through PanelManager.
 * The template ball is hidden in Awake and cloned for each card, and earlier clones are destroyed
 * first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class InfoPanelController : MonoBehaviour
{
    public static InfoPanelController Instance;
    /// <summary>
    /// Opening then closing InfoPanel is how an instance is expected to appear; nothing here checks
    /// whether one did.
    /// </summary>
    public static void EnsureInstance()
    {
        if (Instance != null) return;
        PanelManager.Instance?.Open("InfoPanel");
        PanelManager.Instance?.Close("InfoPanel");
    }
    


    [Header("容器与模板")]
    public Transform atkContainer;    // 水平活动框 (HorizontalLayoutGroup)
    public GameObject atkBallTemplate; // 白色小球预制体

    [Header("UI 绑定")]
    public Image cardIcon;            // 卡牌专属头像
    public Text nameText;
    public Text descText;
    public Text healText;
    public Text costText;
    public Text defText;

    void Awake()
    {
        Instance = this;
        if (atkBallTemplate != null) atkBallTemplate.SetActive(false);
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    private List<GameObject> activeAtkBalls = new List<GameObject>();

    public void ShowCardInfo(CardData data)
    {
        if (data == null) return;

        nameText.text = data.cardName;
        descText.text = data.description;
        healText.text = data.heal.ToString();
        costText.text = data.cost.ToString();
        defText.text = data.armor.ToString();

        // 渲染专属头像
        if (cardIcon != null && data.icon != null)
        {
            // When the card has no icon, the previous card's icon is left in place.
            cardIcon.sprite = data.icon;
        }

        // 渲染动态白球
        UpdateAtkVisuals(data);

        PanelManager.Instance?.Open("InfoPanel");
    }

    public void HideCardInfo()
    {
        PanelManager.Instance?.Close("InfoPanel");
    }

    private void UpdateAtkVisuals(CardData data)
    {
        // 清理上一轮生成的球
        foreach (var b in activeAtkBalls) if (b != null) Destroy(b);
        activeAtkBalls.Clear();

        // The ball shows the larger of the two attack values, but its tint depends only on whether
        // ap is positive. For example, ap 3 and ad 5 shows 5 in the purple tint.
        int atkValue = Mathf.Max(data.ap, data.ad);
        if (atkValue <= 0) return; // 如果没有攻击力，不生成白球

        // 生成一个显示攻击力数值的小球
        float ballAlpha = 120f / 255f;

        // Both tints use alpha 120/255, about 0.47, so the ball stays see-through.
        Color ballColor;
        if (data.ap > 0)
            ballColor = new Color(0.6f, 0.2f, 1f, ballAlpha);
        else
            ballColor = new Color(1f, 0.3f, 0.3f, ballAlpha);

        // One ball is created per card, and tracking it in activeAtkBalls lets the next call
        // remove it.
        for (int i = 0; i < 1; i++)
        {
            GameObject newBall = Instantiate(atkBallTemplate, atkContainer);
            newBall.SetActive(true);

            // 设置圆球底色（保持半透明）
            Image bg = newBall.GetComponent<Image>();
            if (bg != null)
            {
                bg.color = ballColor;
            }
            // 设置圆球内部的数字文本
            var txt = newBall.GetComponentInChildren<Text>(true);
            if (txt != null)
            {
                txt.text = atkValue.ToString();
            }
            // 将生成的球收入追踪列表
            activeAtkBalls.Add(newBall);
        }
    }
}
