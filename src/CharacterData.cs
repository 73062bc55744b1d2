using UnityEngine;

/// <summary>
/// 英雄数据资源：英雄列表中每个 CombatUnit.data 指向一份。
/// characterName 必须与 CharacterSkill / SkillEffectRegistry 中按名字匹配的英雄名一致。
/// </summary>
[CreateAssetMenu(fileName = "NewCharacter", menuName = "Card System/Character")]
public class CharacterData : ScriptableObject
{
    [Header("角色信息")]
    public string characterName;
    public Sprite characterIcon;
    public Gender gender;

    [Header("资源上限")]
    public int maxHP;   // 生命上限
    public int maxPP;   // 能量上限（NetworkPlayer.manaCap）

    [Header("基础属性")]
    public int baseAtk;   // 攻击力
    public int baseDef;   // 防御力
    public int baseAp;    // 法术强度
    public int baseMDef;  // 魔抗

    [Header("技能（0=一技能, 1=二技能, 2=三技能）")]
    public SkillData skill1;
    public SkillData skill2;
    public SkillData skill3;
}
