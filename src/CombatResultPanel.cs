/*
 * Shows per-seat combat statistics in up to four result sections, each with six slider-and-text
 * rows: physical, magic and true damage dealt, damage taken, healing and shield. Stats arrive
 * through the static ReceiveStats as flat arrays and are kept in a static dictionary, so they
 * outlive any single panel instance. RefreshData scales every slider against the largest value in
 * its category. TogglePanel, ShowPanel and HidePanel open and close the panel through PanelManager
 * and track isVisible. Only ShowPanel with gameOver true reveals the return-to-lobby button, which
 * shuts down networking and loads RoomScene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine.SceneManagement;

/// <summary>
/// 单个玩家的战绩区块数据
/// </summary>
[System.Serializable]
public class PlayerResultSection
{
    [Header("区块根节点")]
    public GameObject root;

    [Header("英雄头像")]
    public Image heroImage;

    [Header("标题（角色名）")]
    public Text titleText;

    [Header("物理伤害")]
    public Slider physicalSlider;
    public Text physicalText;

    [Header("法术伤害")]
    public Slider magicSlider;
    public Text magicText;

    [Header("真实伤害")]
    public Slider realSlider;
    public Text realText;

    [Header("承受伤害")]
    public Slider takenSlider;
    public Text takenText;

    [Header("治疗量")]
    public Slider healingSlider;
    public Text healingText;

    [Header("有效护盾")]
    public Slider shieldSlider;
    public Text shieldText;
}

/// <summary>
/// 战斗结算面板控制器 — 显示四个玩家的战绩（每局重置）
/// Tab 键开关，ESC 关闭设置面板，田忌赛马模式自动过滤 P3/P4
/// </summary>
public class CombatResultPanel : MonoBehaviour
{
    public static CombatResultPanel Instance { get; private set; }

    [Header("面板根节点")]
    public GameObject panelRoot;

    [Header("玩家战绩区块（P1-P4）")]
    public PlayerResultSection[] playerSections = new PlayerResultSection[4];

    [Header("返回大厅按钮")]
    public Button returnLobbyButton;

    [Header("关闭按钮")]
    public Button closeButton;

    // 缓存从服务器收到的统计数据 (seatId → [物理, 法术, 真实, 承受, 治疗, 护盾])
    private static Dictionary<int, int[]> receivedStats = new Dictionary<int, int[]>();

    /// <summary>
    /// Records whether this component last opened or closed the panel, so ReceiveStats knows
    /// whether to reopen it after refreshing.
    /// </summary>
    private bool isVisible = false;
    /// <summary>
    /// Set on the first return-to-lobby click, so later clicks do nothing while the network shuts
    /// down and the scene loads.
    /// </summary>
    private bool isReturning = false;

    // ========== 静态方法：用于从 NetworkVisualManager 接收服务器数据 ==========
    public static void ReceiveStats(int[] seatIds, int[] values)
    {
        // Each call replaces all earlier stats, so seats missing from this batch disappear from
        // the panel on the next refresh.
        receivedStats.Clear();
        for (int i = 0; i < seatIds.Length; i++)
        {
            // values holds six ints per seat in seat order, so it needs at least 6 ×
            // seatIds.Length entries. For example, the second seat (i = 1) reads values[6] through
            // values[11].
            int off = i * 6;
            receivedStats[seatIds[i]] = new int[] {
                values[off],     // 物理
                values[off + 1], // 法术
                values[off + 2], // 真实
                values[off + 3], // 承受
                values[off + 4], // 治疗
                values[off + 5]  // 护盾
            };
        }
        Debug.Log($"[CombatResultPanel] ReceiveStats: {seatIds.Length} 个玩家, 数据量={values.Length}");
        foreach (var kvp in receivedStats)
            Debug.Log($"  P{kvp.Key}: 物理={kvp.Value[0]} 法术={kvp.Value[1]} 真实={kvp.Value[2]} 承受={kvp.Value[3]} 治疗={kvp.Value[4]} 护盾={kvp.Value[5]}");

        // Refreshes in place when a panel exists and calls Open again only if the panel was
        // visible, so incoming data never pops a hidden panel open.
        if (Instance != null && Instance.panelRoot != null)
        {
            Instance.RefreshData();
            if (Instance.isVisible) PanelManager.Instance?.Open("CombatResultPanel");
        }
    }

    public static void EnsureInstance()
    {
        if (Instance != null) return;
        if (PanelManager.Instance == null)
        {
            Debug.LogError("[CombatResultPanel] PanelManager.Instance is null!");
            return;
        }
        // Opening and closing the registered panel is how an Instance is expected to appear here.
        // The check below logs an error if none did.
        PanelManager.Instance.Open("CombatResultPanel");
        PanelManager.Instance.Close("CombatResultPanel");

        if (Instance == null)
        {
            Debug.LogError("[CombatResultPanel] EnsureInstance 失败！请检查 PanelManager 是否注册了 CombatResultPanel prefab");
        }
    }

    void Awake()
    {
        Instance = this;

        // 初始状态隐藏
        PanelManager.Instance?.Close("CombatResultPanel");
        isVisible = false;

        // 绑定按钮
        if (returnLobbyButton != null)
        {
            returnLobbyButton.onClick.AddListener(OnClickReturnLobby);
            // Stays hidden until ShowPanel is called with gameOver true.
            returnLobbyButton.gameObject.SetActive(false); // 默认隐藏
        }
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(HidePanel);
        }

        // 初始化滑块
        foreach (var section in playerSections)
        {
            if (section == null) continue;
            InitSlider(section.physicalSlider);
            InitSlider(section.magicSlider);
            InitSlider(section.realSlider);
            InitSlider(section.takenSlider);
            InitSlider(section.healingSlider);
            InitSlider(section.shieldSlider);
        }
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// Gives each slider a 0 to 1 range and an empty fill until SetStat replaces the range with the
    /// category maximum.
    /// </summary>
    private void InitSlider(Slider slider)
    {
        if (slider == null) return;
        slider.minValue = 0;
        slider.maxValue = 1;
        slider.value = 0;
    }

    /// <summary>切换面板显示/隐藏</summary>
    public void TogglePanel()
    {
        if (panelRoot == null) return;
        isVisible = !isVisible;
        if (isVisible)
        {
            // Shows whatever stats are cached now, then asks the server for fresh ones. Anything
            // later passed to ReceiveStats refreshes the panel while it stays open.
            RefreshData();
            PanelManager.Instance?.Open("CombatResultPanel");
            // 手动开启时只看战绩，不返回大厅（仅真正游戏结束时显示）
            if (returnLobbyButton != null)
                returnLobbyButton.gameObject.SetActive(false);
            // 请求服务器同步聚合统计
            NetworkPlayer.LocalInstance?.RequestResultStatsServerRpc();
        }
        else
        {
            PanelManager.Instance?.Close("CombatResultPanel");
        }
    }

    /// <summary>显示面板（由 NetworkVisualManager 调用）</summary>
    /// <param name="gameOver">true = 真正游戏结束（显示返回大厅），false = 击杀提示（隐藏返回大厅）</param>
    public void ShowPanel(bool gameOver = false)
    {
        if (panelRoot == null)
        {
            Debug.LogWarning("[CombatResultPanel] ShowPanel: panelRoot is null");
            return;
        }
        Debug.Log($"[CombatResultPanel] ShowPanel: gameOver={gameOver}, receivedStats={receivedStats.Count}, returnLobbyButton={(returnLobbyButton != null ? "OK" : "NULL")}");
        RefreshData();
        PanelManager.Instance?.Open("CombatResultPanel");
        isVisible = true;
        // 返回大厅按钮仅在游戏结束时显示
        if (returnLobbyButton != null)
            returnLobbyButton.gameObject.SetActive(gameOver);
    }

    /// <summary>隐藏面板</summary>
    public void HidePanel()
    {
        if (panelRoot == null) return;
        PanelManager.Instance?.Close("CombatResultPanel");
        isVisible = false;
    }

    /// <summary>刷新 UI 数据</summary>
    private void RefreshData()
    {
        Debug.Log($"[CombatResultPanel] RefreshData: receivedStats={receivedStats.Count}, playerSections={playerSections.Length}");

        // 计算共享滑动条的最大值
        bool tianji = receivedStats.Count == 2;
        // Exactly two seats in the stats is treated as the two-player layout. The maxima start at
        // 0, so negative values never raise them. For example, seats with physical 300 and 150
        // give maxPhys 300, with bars at full and half.
        int maxPhys = 0, maxMag = 0, maxReal = 0, maxTaken = 0, maxHeal = 0, maxShield = 0;
        foreach (var kvp in receivedStats)
        {
            int[] d = kvp.Value;
            if (d[0] > maxPhys) maxPhys = d[0];
            if (d[1] > maxMag) maxMag = d[1];
            if (d[2] > maxReal) maxReal = d[2];
            if (d[3] > maxTaken) maxTaken = d[3];
            if (d[4] > maxHeal) maxHeal = d[4];
            if (d[5] > maxShield) maxShield = d[5];
        }
        // A category where every seat has 0 gets a maximum of 1 instead, so its sliders keep a
        // nonzero range and show empty.
        if (maxPhys == 0) maxPhys = 1;
        if (maxMag == 0) maxMag = 1;
        if (maxReal == 0) maxReal = 1;
        if (maxTaken == 0) maxTaken = 1;
        if (maxHeal == 0) maxHeal = 1;
        if (maxShield == 0) maxShield = 1;

        for (int i = 0; i < playerSections.Length; i++)
        {
            PlayerResultSection section = playerSections[i];
            if (section == null || section.root == null)
            {
                Debug.LogWarning($"[CombatResultPanel] playerSections[{i}] is null or root is null");
                continue;
            }

            // Sections are matched to seats by position: index 0 shows seat 1 and index 3 shows
            // seat 4.
            int player = i + 1;

            // 田忌赛马模式：隐藏 P3/P4(索引2,3)，P1/P2(索引0,1) 左右排列
            if (tianji)
            {
                // In the two-seat layout the third and fourth sections are hidden, even if those
                // are the seats that have stats.
                if (i == 2 || i == 3) { section.root.SetActive(false); continue; }
            }

            // 田忌赛马模式：P1/P2 Y坐标一致(左右排列)
            if (tianji)
            {
                RectTransform rt = section.root.GetComponent<RectTransform>();
                if (rt != null)
                {
                    var pos = rt.anchoredPosition;
                    // Zeroing only y puts the first two sections on one row and keeps whatever x
                    // positions they already have.
                    pos.y = 0f;
                    rt.anchoredPosition = pos;
                }
            }

            // 检查服务器是否返回了该玩家的数据
            if (!receivedStats.ContainsKey(player))
            {
                // A seat without stats is hidden rather than left showing numbers from an earlier
                // refresh.
                section.root.SetActive(false);
                continue;
            }

            section.root.SetActive(true);
            int[] data = receivedStats[player]; // [0]=Phys, [1]=Mag, [2]=Real, [3]=Taken, [4]=Heal, [5]=Shield

            // 标题 — 使用玩家在房间内的名称（RoleName），而非角色名
            if (section.titleText != null)
            {
                NetworkPlayer np = NetworkPlayer.GetBySeatId(player);
                // Falls back to P plus the seat number when no player is found for the seat or its
                // RoleName is empty.
                string playerName = (np != null && !string.IsNullOrEmpty(np.RoleName))
                    ? np.RoleName
                    : $"P{player}";
                section.titleText.text = playerName;
            }

            // 头像
            if (section.heroImage != null)
            {
                CombatUnit unit = CombatUnit.GetBySeatId(player);
                // The portrait changes only when an icon is found; otherwise the previous sprite
                // stays.
                if (unit != null && unit.data != null && unit.data.characterIcon != null)
                    section.heroImage.sprite = unit.data.characterIcon;
            }

            // 六项统计（所有区块共享最大值）
            SetStat(section.physicalSlider, section.physicalText, "物理伤害", data[0], maxPhys);
            SetStat(section.magicSlider, section.magicText, "法术伤害", data[1], maxMag);
            SetStat(section.realSlider, section.realText, "真实伤害", data[2], maxReal);
            SetStat(section.takenSlider, section.takenText, "承受伤害", data[3], maxTaken);
            SetStat(section.healingSlider, section.healingText, "治疗量", data[4], maxHeal);
            SetStat(section.shieldSlider, section.shieldText, "有效护盾", data[5], maxShield);
        }
    }

    /// <summary>设置数据项显示</summary>
    private void SetStat(Slider slider, Text text, string label, int value, int max)
    {
        if (slider != null)
        {
            slider.minValue = 0;
            // max is at least 1 after RefreshData, so a value equal to its category maximum fills
            // the bar completely.
            slider.maxValue = max;
            slider.value = value;
        }
        if (text != null)
        {
            text.text = $"{label}：{value}";
        }
    }

    /// <summary>返回大厅</summary>
    private void OnClickReturnLobby()
    {
        if (isReturning) return;
        isReturning = true;

        // 先关闭网络连接，再加载场景
        if (NetworkManager.Singleton != null)
        {
            // The network session is shut down and its manager object destroyed before RoomScene
            // is loaded.
            NetworkManager.Singleton.Shutdown();
            Destroy(NetworkManager.Singleton.gameObject);
        }
        SceneManager.LoadScene("RoomScene");
    }
}
