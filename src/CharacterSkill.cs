/*
 * Defines the base types for character skills and a per-player manager that picks passive skills
 * by character name. A passive's OnActivate runs as soon as the manager adds it. OnDeactivate runs
 * only through DeactivateAll, which also empties the list. The manager's CharacterState is created
 * once per owner from its seat id.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CharacterSkill
{
    public NetworkPlayer Owner;
    public SkillData Data;
    public int SkillIndex;
    public CharacterSkill(NetworkPlayer owner) { Owner = owner; }

    public virtual void OnActivate() { }
    public virtual void OnDeactivate() { }
}

public abstract class ActiveSkill : CharacterSkill
{
    public ActiveSkill(NetworkPlayer owner) : base(owner) { }
    public abstract void Execute(NetworkPlayer target, SkillData skill);
}

public abstract class PassiveSkill : CharacterSkill
{
    public PassiveSkill(NetworkPlayer owner) : base(owner) { }
}

public class CharacterSkillManager
{
    public CharacterState State;
    public NetworkPlayer Owner;

    private List<PassiveSkill> passiveSkills = new();

    public CharacterSkillManager(NetworkPlayer owner)
    {
        Owner = owner;
        State = new CharacterState(owner.seatId);
    }

    public void Initialize(CharacterData data)
    {
        if (data == null || Owner == null) return;

        Debug.Log($"[CharacterSkillManager] Initialize: {data.characterName}, seat={Owner.seatId}");

        // Matching is on the exact character name string. A name with no case adds nothing, and
        // one name can add two passives. Calling this twice without DeactivateAll in between adds
        // and activates a second set.
        switch (data.characterName)
        {
            case "葬天帝":
                AddPassive(new DeathShyKingPassive(Owner));
                break;
            case "五秒真华人":
                AddPassive(new FiveChinesePassive(Owner));
                break;
            case "黄止水":
                AddPassive(new YellowStopWaterPassive(Owner));
                break;
            case "玉黄大帝":
                AddPassive(new LongYuanPassive(Owner));
                break;
            case "因陀罗":
                AddPassive(new VedaPassive(Owner));
                AddPassive(new ThunderPrisonPassive(Owner));
                break;
            case "桃花":
                AddPassive(new DeathWangFeiPassive(Owner));
                AddPassive(new LuoYingBinFenPassive(Owner));
                break;
            case "铁血战士":
                AddPassive(new AlienVisitorPassive(Owner));
                break;
        }
    }

    private void AddPassive(PassiveSkill skill)
    {
        passiveSkills.Add(skill);
        skill.OnActivate();
    }

    /// <summary>
    /// Deactivating before clearing lets each passive undo what its OnActivate set up, such as
    /// event subscriptions.
    /// </summary>
    public void DeactivateAll()
    {
        foreach (var p in passiveSkills)
            p.OnDeactivate();
        passiveSkills.Clear();
    }
}
