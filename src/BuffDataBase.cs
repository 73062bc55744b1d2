/*
 * Scene singleton that looks up the registered BuffData for a BuffType and hands out one shared
 * prefab for buff icons.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuffDataBase : MonoBehaviour
{
    public static BuffDataBase Instance;

    [Header("📚 Buff 数据注册")]
    public List<BuffData> buffDataList;

    [Header("⚙️ 通用 Buff 模版")]
    [Tooltip("请拖入一个只带 Image 和 BuffHover 的简单预制体")]
    public GameObject commonBuffPrefab;

    private void Awake()
    {
        // A later Awake overwrites Instance; OnDestroy clears it only if this object still holds
        // it.
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public BuffData GetBuffData(BuffType type)
    {
        // Linear search that returns the first entry whose type matches.
        foreach (var data in buffDataList)
        {
            if (data.type == type) return data;
        }
        // With no match it logs a warning and returns a new placeholder entry instead of null.
        Debug.LogWarning($"⚠️ 找不到 Buff 数据: {type}");
        return new BuffData { buffName = "未知", description = "暂无描述" };
    }

    public GameObject GetBuffPrefab()
    {
        return commonBuffPrefab;
    }
}
