/*
 * Shows a floating tooltip for one buff, registered with PanelManager as StatePanel and closed at
 * startup. ShowBuff fills the name, description and icon from BuffDataBase, opens the panel and
 * places it above the cursor. Update keeps it following the mouse while active, and HideBuff
 * closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuffTooltipController : MonoBehaviour
{
    public static BuffTooltipController Instance;

    [Header("位置设置")]
    private float yOffset = 150;

    [Header("UI 组件绑定")]
    public Text nameText;
    public Image bgImage;
    public Text descText;

    private void Awake()
    {
        Instance = this;
        PanelManager.EnsureInstance().Register("StatePanel", gameObject);
        PanelManager.Instance?.Close("StatePanel");
    }

    private void OnDestroy()
    {
        if (Instance == this) { Instance = null; }
    }

    private void Update()
    {
        if (gameObject.activeSelf)
        {
            transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y + yOffset, 0);
        }
    }

    public void ShowBuff(BuffType type, int seatId, int buffValue = 0)
    {
        if (BuffDataBase.Instance == null) return;
        var data = BuffDataBase.Instance.GetBuffData(type);
        if (nameText != null) nameText.text = data.buffName;
        
        // 吠陀经 Buff 动态描述
        string desc = data.description;
        // For Veda, the stored description is replaced by text built from buffValue. A value of 2
        // or more, such as 3, gets the full wording about the extra damage; 0 or 1 shows only the
        // layer count.
        if (type == BuffType.Veda)
        {
            if (buffValue >= 2)
                desc = $"吠陀经·{buffValue}层，每3次伤害消耗所有层数追加1点物理伤害";
            else
                desc = $"吠陀经·{buffValue}层";
        }
        if (descText != null) descText.text = desc;
        
        if (bgImage != null)
        {
            bgImage.sprite = data.icon;
            bgImage.enabled = (data.icon != null);
        }
            
        PanelManager.Instance?.Open("StatePanel");
        transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y + yOffset, 0);
    }

    public void HideBuff()
    {
        PanelManager.Instance?.Close("StatePanel");
    }
}
