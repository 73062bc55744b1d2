/*
 * Asset holding one card's definition: identity, display text and icon, cost, combat numbers,
 * type, rarity, weight and voice clips.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCard", menuName = "Card System/Card")]
public class CardData : ScriptableObject
{
    [Header("网络同步标识 (必须唯一)")]
    public int cardID; // 必须确保每个卡牌的 ID 独一无二，且服务器和客户端的库顺序/ID完全一致
    
    [Header("卡牌信息")]
    public string cardName;
    public string description;
    public Sprite icon;
    
    [Header("资源属性")]
    public int cost;
    
    [Header("攻击属性")]
    public int ad;
    public int ap;
    
    [Header("防御属性")]
    public int armor;
    public int magicResist;
    
    public int dp;
    
    [Header("恢复属性")]
    public int heal;
    
    [Header("类型属性")]
    public CardType cardType;
    public TargetType targetType;
    public DamageType damageType;

    [Header("卡牌属性")]
    public CardRarity rarity;
    public int weight;
    
    [Header("出牌语音")]
    public AudioClip voiceMale;
    public AudioClip voiceFemale;
    /// <summary>
    /// Per-character voice clips, each pairing a character name with a clip.
    /// </summary>
    public CharacterVoiceEntry[] characterVoices;
}

/// <summary>
/// Serializable so entries can be edited inside the CardData asset in the Inspector.
/// </summary>
[System.Serializable]
public class CharacterVoiceEntry
{
    public string characterName;
    public AudioClip voice;
}
