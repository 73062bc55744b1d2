/*
 * Keeps one live object per panel name. Prefabs come from the inspector list or RegisterPrefab,
 * and live objects come from Register or from instantiating the prefab under panelParent the first
 * time one is needed. Awake fills the prefab map and creates every listed panel in an inactive
 * state, so Open, Close, Toggle and IsOpen can find them later. Open and Close hand off to a
 * PanelFade component when one is attached, and otherwise they just switch the active state. Close
 * and IsOpen never create an instance.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 通用面板管理器：统一管理面板的打开、关闭、生命周期。
/// </summary>
public class PanelManager : MonoBehaviour
{
    /// <summary>
    /// Awake sets this and OnDestroy clears it only while it still points here, so destroying an
    /// older manager cannot clear a newer one.
    /// </summary>
    public static PanelManager Instance;

    [System.Serializable]
    public class PanelEntry
    {
        public string panelName;
        public GameObject prefab;
    }

    [Header("面板父节点（实例化的面板挂在此节点下）")]
    public Transform panelParent;

    [Header("面板 Prefab 列表")]
    public PanelEntry[] panelEntries;

    private readonly Dictionary<string, GameObject> prefabMap = new Dictionary<string, GameObject>();
    private readonly Dictionary<string, GameObject> instanceMap = new Dictionary<string, GameObject>();

    private void Awake()
    {
        Instance = this;

        if (panelEntries != null)
        {
            foreach (var entry in panelEntries)
            {
                if (!string.IsNullOrEmpty(entry.panelName) && entry.prefab != null)
                {
                    prefabMap[entry.panelName] = entry.prefab;
                }
            }
        }

        // Preinstantiate panels from prefabMap so Register is not needed for regular prefabs.
        // Instances are created and immediately deactivated.
        if (panelEntries != null)
        {
            foreach (var entry in panelEntries)
            {
                if (!string.IsNullOrEmpty(entry.panelName) && entry.prefab != null)
                {
                    GetOrCreateInstance(entry.panelName);
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 按需创建全局实例：场景中不存在时自动创建。
    /// </summary>
    public static PanelManager EnsureInstance()
    {
        if (Instance == null)
        {
            // AddComponent runs Awake at once, so Instance is set before the return. This manager
            // has no panel entries, so panels must then be added through RegisterPrefab or
            // Register.
            var go = new GameObject("[PanelManager]");
            go.AddComponent<PanelManager>();
        }
        return Instance;
    }

    public void Register(string panelName, GameObject instance)
    {
        if (string.IsNullOrEmpty(panelName) || instance == null)
        {
            return;
        }
        // A name that is already registered is overwritten, and the old object is not destroyed.
        instanceMap[panelName] = instance;
    }

    public void RegisterPrefab(string panelName, GameObject prefab)
    {
        if (string.IsNullOrEmpty(panelName) || prefab == null)
        {
            return;
        }
        prefabMap[panelName] = prefab;
    }

    public void Unregister(string panelName)
    {
        if (instanceMap.TryGetValue(panelName, out GameObject instance) && instance != null)
        {
            Destroy(instance);
        }
        // Both maps drop the name, so a later Open logs a missing-prefab warning and does not
        // rebuild the panel.
        instanceMap.Remove(panelName);
        prefabMap.Remove(panelName);
    }

    public void Open(string panelName)
    {
        GameObject target = GetOrCreateInstance(panelName);
        if (target == null)
        {
            return;
        }
        // 玩家信息、技能、设置、技能说明 四类面板强制置顶，
        // 避免被场景里实例化稍晚（兄弟序靠下）的其他面板遮挡。
        if (panelName == "StatePanel" || panelName == "SkillPanel"
            || panelName == "InfoPanel" || panelName == "SettingPanel")
        {
            target.transform.SetAsLastSibling();
        }
        // UI 动效：如果挂载了 PanelFade，走淡入流程；否则退化为直接显示
        var fade = target.GetComponent<PanelFade>();
        if (fade != null)
        {
            fade.Open();
            return;
        }
        target.SetActive(true);
    }

    public void Close(string panelName)
    {
        // Close never creates anything, so an unknown name, a panel never created, or a destroyed
        // object is ignored.
        if (!instanceMap.TryGetValue(panelName, out GameObject target) || target == null)
        {
            return;
        }
        // UI 动效：挂载了 PanelFade 的面板先淡出再隐藏；否则直接隐藏
        var fade = target.GetComponent<PanelFade>();
        if (fade != null)
        {
            fade.Close();
            return;
        }
        target.SetActive(false);
    }

    public void Toggle(string panelName)
    {
        if (IsOpen(panelName))
        {
            Close(panelName);
            return;
        }
        Open(panelName);
    }

    public bool IsOpen(string panelName)
    {
        if (!instanceMap.TryGetValue(panelName, out GameObject target) || target == null)
        {
            return false;
        }
        // Only activeSelf is read, so a panel whose parent is hidden still counts as open.
        return target.activeSelf;
    }

    public GameObject GetInstance(string panelName)
    {
        instanceMap.TryGetValue(panelName, out GameObject target);
        return target;
    }

    private GameObject GetOrCreateInstance(string panelName)
    {
        // The null test uses Unity's destroyed-object check, so a panel destroyed elsewhere is
        // rebuilt from its prefab when one is registered.
        if (instanceMap.TryGetValue(panelName, out GameObject existing) && existing != null)
        {
            return existing;
        }
        if (!prefabMap.TryGetValue(panelName, out GameObject prefab) || prefab == null)
        {
            Debug.LogWarning($"[PanelManager] 面板 '{panelName}' 没有注册 prefab");
            return null;
        }
        // New instances start inactive and are cached, so the object created in Awake is the one
        // that a later Open shows.
        GameObject instance = Instantiate(prefab, panelParent);
        instance.SetActive(false);
        instanceMap[panelName] = instance;
        return instance;
    }
}
