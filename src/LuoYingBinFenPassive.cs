/*
 * Passive and active skill in one class. On the owner's first turn start it checks whether the
 * ally's role name is 葬天帝, and if so it applies a LuoYingBinFen buff. Damage the owner takes is
 * tallied from each owner turn start, and once the tally reaches 5 while that buff is present,
 * base defense goes up by 1. The owner's turn end takes that point back if the grant flag is still
 * set. As an active skill it puts card 58 on top of the shared deck and draws one card for the
 * caster.
 */
using UnityEngine;
using Unity.Netcode;

public class LuoYingBinFenPassive : PassiveSkill, ISkillEffect
{
    /// <summary>
    /// Counts damage taken since the owner's last turn start, so hits taken during other players'
    /// turns also count toward the threshold.
    /// </summary>
    private int turnDamageTaken = 0;
    private bool defenseGranted = false;
    /// <summary>
    /// Makes the ally check run only on the first owner turn, so an ally present later is not
    /// rechecked.
    /// </summary>
    private bool buffChecked = false;
    private const int OrigamiCardId = 58;
    private const int DamageThreshold = 5;

    public LuoYingBinFenPassive(NetworkPlayer owner) : base(owner) { }

    public override void OnActivate()
    {
        GameEvents.OnDamageTaken += OnDamageTaken;
        GameEvents.OnTurnStart += OnTurnStart;
        GameEvents.OnTurnEnd += OnTurnEnd;
    }

    public override void OnDeactivate()
    {
        GameEvents.OnDamageTaken -= OnDamageTaken;
        GameEvents.OnTurnStart -= OnTurnStart;
        GameEvents.OnTurnEnd -= OnTurnEnd;
    }

    private void OnTurnStart(NetworkPlayer player)
    {
        if (player != Owner) return;
        if (!buffChecked)
        {
            buffChecked = true;
            NetworkPlayer ally = Owner.GetAlly();
            if (ally != null && ally.RoleName == "葬天帝")
            {
                BuffManager.Instance?.ApplyBuff(Owner.seatId, BuffType.LuoYingBinFen, 1, 999, 0, 0);
            }
        }
        turnDamageTaken = 0;
        defenseGranted = false;
    }

    private void OnTurnEnd(NetworkPlayer player)
    {
        if (player != Owner) return;

        if (defenseGranted)
        {
            Owner.baseDef--;
            defenseGranted = false;
            EffectUtils.SyncToCombatUnit(Owner);
            Owner.SyncCombatStatsToAll();
        }
    }

    private void OnDamageTaken(NetworkPlayer target, NetworkPlayer caster, int damage)
    {
        if (target != Owner) return;
        // After one grant, further damage is ignored until the flag is cleared, so each window
        // gives at most one +1.
        if (defenseGranted) return;

        turnDamageTaken += damage;

        // Example: hits of 2 and 3 bring the tally to 5 and meet the threshold. Without the buff
        // nothing happens, but the tally keeps growing and later hits retry the check.
        if (turnDamageTaken >= DamageThreshold && !defenseGranted)
        {
            if (BuffManager.Instance?.HasBuff(Owner.seatId, BuffType.LuoYingBinFen) == true)
            {
                Owner.baseDef++;
                defenseGranted = true;
                EffectUtils.SyncToCombatUnit(Owner);
                Owner.SyncCombatStatsToAll();
                Owner.ShowSkillTip("落英缤纷！防御力+1");
            }
        }
    }

    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // A missing deck manager or missing card data shows a tip and returns before the cooldown
        // starts.
        if (SharedDeckManager.Instance == null)
        {
            caster.ShowSkillTip("牌堆管理器未就绪！");
            return;
        }

        CardData origamiCard = SharedDeckManager.Instance.GetCardDataById(OrigamiCardId);
        if (origamiCard == null)
        {
            caster.ShowSkillTip("找不到千纸鹤卡牌！");
            return;
        }

        // The card is inserted on top before the single draw is requested, so the draw pulls from
        // a deck with this card on top.
        SharedDeckManager.Instance.InsertCardAtTop(origamiCard);
        SharedDeckManager.Instance.RequestDrawCardForPlayer(caster.OwnerClientId, 1);

        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("落英缤纷！获得一张千纸鹤");
    }
}
