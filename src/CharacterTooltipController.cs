/*
 * Drives a character detail tooltip that fills a name, an icon and up to three skill slots from
 * CharacterData. It opens and closes the panel through PanelManager and tells HeroSelectionManager
 * whether the panel is open. A blocker button closes everything on click, and a nested skill panel
 * follows the mouse while it is shown. ClosePanel clears the remembered data, so the next click on
 * any character reopens the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterTooltipController : MonoBehaviour
{
    public static CharacterTooltipController Instance;

    [Header("1. 主面板组件 (角色详情)")]
    public GameObject mainPanel;
    public GameObject blocker;
    public Image roleIcon;
    public Text roleNameText;
    public SkillSlot[] skillSlots;

    private CharacterData _currentData; // 记录当前正在查看的数据

    public Vector3 detailOffset = new Vector3(0, 150, 0);
    /// <summary>
    /// Opening and closing TooltipPanel once is expected to bring an instance into being. If
    /// Instance is still null after that, the first one found in the scene is used.
    /// </summary>
    public static void EnsureInstance()
    {
        if (Instance != null) return;
        var pm = PanelManager.Instance;
        if (pm != null)
        {
            pm.Open("TooltipPanel");
            pm.Close("TooltipPanel");
        }
        // FindFirstObjectByType 作为兜底
        if (Instance == null) Instance = FindFirstObjectByType<CharacterTooltipController>();
    }
    void Awake()
    {
        Instance = this;
        // 没有被联机绑定时回退到 Find（单机测试场景）
        if (blocker == null) blocker = GameObject.Find("Blocker");
        if (blocker != null)
        {
            Button btn = blocker.GetComponent<Button>();
            if (btn == null) btn = blocker.AddComponent<Button>();

            // Clearing listeners first keeps a repeat Awake on the same blocker from stacking a
            // second close handler.
            btn.onClick.RemoveAllListeners();
            // 点击半透明遮罩，关闭所有面板
            btn.onClick.AddListener(() => ClosePanel());
        }
        // Starts closed, which also reports false to HeroSelectionManager and hides the skill
        // detail.
        ClosePanel();
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    void Update()
    {
        // 跟随鼠标 (仅当详情可见时)
        if (SkillPanel.Instance != null && SkillPanel.Instance.gameObject.activeSelf)
        {
            // The offset, 150 units up by default, keeps the skill panel above the cursor instead
            // of under it.
            SkillPanel.Instance.transform.position = Input.mousePosition + detailOffset;
        }
    }

    public void ShowCharacterPanel(CharacterData data)
    {
        if (data == null) return;

        // 如果面板已经打开
        if (mainPanel != null && mainPanel.activeSelf)
        {
            // --- 智能切换逻辑 ---
            // 如果点的是同一个数据 -> 关闭 (点击同一个按钮收起)
            if (_currentData == data)
            {
                // The comparison is by reference, so only the very same CharacterData object
                // collapses the panel; other data refreshes it in place.
                ClosePanel();
                return;
            }

            // 刷新数据 (UI更新)
            RefreshPanelData(data);
            return;
        }

        PanelManager.Instance?.Open("TooltipPanel");
        RefreshPanelData(data);

        // 刷新后检查讨伐模式角色池状态
        if (HeroSelectionManager.Instance != null)
            HeroSelectionManager.Instance.UpdateConfirmCancelButtons(true);

    }

    private void RefreshPanelData(CharacterData data)
    {
        _currentData = data;

        if (roleNameText != null) roleNameText.text = data.characterName;
        if (roleIcon != null) roleIcon.sprite = data.characterIcon;

        // 刷新技能槽
        if (skillSlots.Length >= 1) skillSlots[0].Setup(data.skill1);
        // With fewer than three slots the remaining skills are not shown, and any slots past the
        // third keep their old contents.
        if (skillSlots.Length >= 2) skillSlots[1].Setup(data.skill2);
        if (skillSlots.Length >= 3) skillSlots[2].Setup(data.skill3);
    }

    // === 小面板逻辑 ===
    public void ClosePanel()
    {
        PanelManager.Instance?.Close("TooltipPanel");
        _currentData = null; // 清空状态
        HideSkillDetail();   // 顺便关掉子面板

        // 面板关闭后检查讨伐模式角色池状态
        if (HeroSelectionManager.Instance != null)
            HeroSelectionManager.Instance.UpdateConfirmCancelButtons(false);
    }

    public void ShowSkillDetail(SkillData skill)
    {
        SkillPanel.EnsureInstance();
        if (SkillPanel.Instance == null)
        {
            // 场景没有 SkillPanel Prefab → 跳过，避免异常
            return;
        }

        PanelManager.Instance?.Open("SkillPanel");
        SkillPanel.Instance.RefreshUI(skill);
    }

    public void HideSkillDetail()
    {
        PanelManager.Instance?.Close("SkillPanel");
    }
}
