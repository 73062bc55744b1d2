/*
 * Drives the local player's hand UI in a networked card game: it animates cards flying from the
 * deck, to the discard pile and between players, tracks which hand cards are raised as selected,
 * highlights opponent panels that are valid targets, and turns a confirmation into a play,
 * two-card combo, discard or mode callback. A click goes through OnCardClicked into SelectCard,
 * which lifts the card and sets the target seat and confirm button from the turn phase and mode
 * flags. SelectCardTarget then narrows the target, and OnClickConfirmBtn checks mana, destroys the
 * UI card and calls a server RPC. The selected list, target seat and mode flags are shared by
 * these methods, and each successful confirm path clears them.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public partial class HandManager : MonoBehaviour
{
    /// <summary>
    /// Scene-wide singleton set in Awake and cleared in OnDestroy, so it is null whenever no
    /// HandManager is alive.
    /// </summary>
    public static HandManager Instance;

    [Header("UI 引用")]
    public Transform handArea;      // 拖入根对象 HandManager
    /// <summary>
    /// Start point of the draw animation. When it is unassigned, the flying card starts wherever
    /// InstantiateCard placed it.
    /// </summary>
    public Transform deckTransform;   // 牌堆骨骼节点（Deck_Point）
    /// <summary>
    /// Parent of the card while it is drawn in flight. When it is unassigned, the parent of
    /// handArea is used instead.
    /// </summary>
    public GameObject canvasObj;    // Canvas根对象，用于飞牌动画挂载

    [Header("动画参数")]
    public float flySpeed = 4f;     // 飞牌速度

    [Header("手牌选择")]
    private List<GameObject> selectedCards = new List<GameObject>();
    /// <summary>
    /// Each selected card's anchoredPosition from before the 50-unit lift. It is filled together
    /// with selectedCards and cleared alongside it.
    /// </summary>
    private Dictionary<GameObject, Vector3> selectedCardOriginalPos = new Dictionary<GameObject, Vector3>();

    public GameObject SelectedCard => selectedCards.Count > 0 ? selectedCards[0] : null;
    public int SelectedCount => selectedCards.Count;

    /// <summary>
    /// Target seat for the selected card. 0 means no target chosen; -1 is set for area cards that
    /// hit every valid target; any other value is a seat ID.
    /// </summary>
    public int selectedCardTargetSeatId = 0;
    public bool skillDiscardMode = false;      // 技能弃牌选牌模式
    public System.Action<int> skillDiscardCallback;  // 技能弃牌回调
    public bool multiSelectDiscardMode = false;
    private List<int> multiSelectedCardIds = new List<int>();
    private List<GameObject> multiSelectedCardObjects = new List<GameObject>();
    /// <summary>
    /// Maximum cards in a multi-select discard. 0 means no limit; otherwise the oldest pick is
    /// dropped once the limit is reached.
    /// </summary>
    private int multiSelectMaxCount = 0;
    private bool multiSelectRequireTarget = true;
    /// <summary>
    /// Receives the picked card IDs and the target seat. Returning true commits the discard, and
    /// false leaves the selection in place.
    /// </summary>
    private System.Func<List<int>, int, bool> multiSelectDiscardCallback;

    /// <summary>
    /// Lets the player select and target while it is not their turn. DeselectAll resets it.
    /// </summary>
    public bool isCounterMode = false;

    /// <summary>
    /// Player whose networked HandCards list is observed. It is held so the handler can be detached
    /// again later.
    /// </summary>
    private NetworkPlayer subscribedPlayer;

    private void Awake()
    {
        // A second instance destroys its own GameObject, so Instance keeps pointing at the first
        // one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        EventBus.Subscribe<CardDrawnEvent>(OnCardDrawn);
    }

    private void OnDestroy()
    {
        EventBus.Unsubscribe<CardDrawnEvent>(OnCardDrawn);
        UnsubscribeHandCards();
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void SubscribeToLocalPlayer(NetworkPlayer np)
    {
        // Detach from any previous player first, so re-subscribing never leaves two handlers
        // attached to HandCards lists.
        UnsubscribeHandCards();
        subscribedPlayer = np;
        np.HandCards.OnListChanged += OnHandCardsNetworkChanged;
    }

    private void UnsubscribeHandCards()
    {
        if (subscribedPlayer != null)
        {
            subscribedPlayer.HandCards.OnListChanged -= OnHandCardsNetworkChanged;
            subscribedPlayer = null;
        }
    }

    private void OnCardDrawn(CardDrawnEvent e)
    {
        // The seat falls back to 0 when HeroSelectionManager is absent. Only an event targeting
        // seat 0 then animates.
        int mySeatId = 0;
        if (HeroSelectionManager.Instance != null)
        {
            ulong localId = NetworkManager.Singleton.LocalClientId;
            mySeatId = HeroSelectionManager.Instance.GetPlayerSeatId(localId);
        }

        if (e.TargetSeatId != mySeatId)
            return;

        if (DeckManager.Instance != null)
        {
            // Card data is looked up again by ID through DeckManager rather than taken straight
            // from the event. No animation plays for an unknown ID.
            CardData card = DeckManager.Instance.GetCardDataById(e.CardData.cardId);
            if (card != null)
            {
                PlayDrawCardAnimation(card);
            }
        }
    }

    public void PlayDrawCardAnimation(CardData cardData)
    {
        StartCoroutine(FlyCardAnimation(cardData));
    }

    public void OnCardClicked(GameObject card)
    {
        // Multi-select discard ignores the combo rules below: any number of cards can be toggled,
        // up to multiSelectMaxCount.
        if (multiSelectDiscardMode)
        {
            if (selectedCards.Contains(card))
            {
                DeselectCard(card);
                var display = card.GetComponent<CardDisplay>();
                if (display == null) display = card.GetComponentInChildren<CardDisplay>();
                if (display != null)
                    multiSelectedCardIds.Remove(display.cardData.cardID);
                multiSelectedCardObjects.Remove(card);
            }
            else
            {
                // FIFO replacement. With a max of 2 and cards A and B picked, clicking C deselects
                // A and removes it from both lists, leaving B and C.
                if (multiSelectMaxCount > 0 && multiSelectedCardIds.Count >= multiSelectMaxCount)
                {
                    var oldest = multiSelectedCardObjects[0];
                    DeselectCard(oldest);
                    var oldDisplay = oldest.GetComponent<CardDisplay>();
                    if (oldDisplay == null) oldDisplay = oldest.GetComponentInChildren<CardDisplay>();
                    if (oldDisplay != null)
                        multiSelectedCardIds.Remove(oldDisplay.cardData.cardID);
                    multiSelectedCardObjects.RemoveAt(0);
                }
                var display2 = card.GetComponent<CardDisplay>();
                if (display2 == null) display2 = card.GetComponentInChildren<CardDisplay>();
                if (display2 != null)
                    multiSelectedCardIds.Add(display2.cardData.cardID);
                multiSelectedCardObjects.Add(card);
                SelectCard(card);
            }
            if (PlayerTurnPanelController.Instance != null && PlayerTurnPanelController.Instance.confirmButton != null)
                PlayerTurnPanelController.Instance.confirmButton.interactable = multiSelectedCardIds.Count > 0;
            return;
        }

        // A normal card click leaves a pending skill targeting mode, unless a skill is itself
        // asking for a discard.
        if (SkillManager.Instance != null && SkillManager.Instance.isSkillMode && !skillDiscardMode)
        {
            SkillManager.Instance.ExitSkillMode();
        }

        if (selectedCards.Contains(card))
        {
            DeselectCard(card);
            return;
        }

        if (selectedCards.Count == 0)
        {
            SelectCard(card);
            return;
        }

        var first = selectedCards[0].GetComponent<CardDisplay>();
        if (first == null) first = selectedCards[0].GetComponentInChildren<CardDisplay>();
        var newCard = card.GetComponent<CardDisplay>();
        if (newCard == null) newCard = card.GetComponentInChildren<CardDisplay>();

        // A second card joins the selection only when it has the same card ID as the first and
        // just one card is selected, forming a combo pair. A third click of the same ID falls into
        // the replace branch instead.
        bool canCombo = first != null && newCard != null
            && first.cardData.cardID == newCard.cardData.cardID
            && selectedCards.Count < 2;

        if (canCombo)
        {
            SelectCard(card);
        }
        else
        {
            // Replace the selection. The old cards are removed from the lists before SelectCard so
            // it starts fresh. Only their layout flag is reset afterwards, which returns them to
            // the layout group's placement.
            var toDeselect = new List<GameObject>(selectedCards);
            selectedCards.Clear();
            selectedCardOriginalPos.Clear();
            SelectCard(card);
            foreach (var sc in toDeselect)
            {
                if (sc == null) continue;
                var le = sc.GetComponent<LayoutElement>();
                if (le != null) le.ignoreLayout = false;
            }
        }
    }

    /// <summary>
    /// Decides whether selecting may enable the confirm button. Both discard modes always allow it;
    /// otherwise it depends on phase and whose turn it is, and a missing TurnManager or local
    /// player disallows it.
    /// </summary>
    private bool CanActivateConfirmButton()
    {
        if (multiSelectDiscardMode || skillDiscardMode) return true;

        if (TurnManager.Instance == null) return false;
        if (NetworkPlayer.LocalInstance == null) return false;

        var phase = TurnManager.Instance.currentPhase.Value;
        var activeSeatId = TurnManager.Instance.activePlayerSeatId.Value;
        var mySeatId = NetworkPlayer.LocalInstance.networkSeatId.Value;

        switch (phase)
        {
            case TurnPhase.Play:
                return activeSeatId == mySeatId;
            case TurnPhase.OutOfTurnPlay:
                // Outside the player's own turn, plays are only confirmable while countering.
                return isCounterMode;
            case TurnPhase.Discard:
                return activeSeatId == mySeatId;
            default:
                return false;
        }
    }

    private void SelectCard(GameObject card)
    {
        selectedCards.Add(card);
        // Remember the position before lifting, so the exact slot is known while the card sits
        // outside the layout.
        selectedCardOriginalPos[card] = card.GetComponent<RectTransform>().anchoredPosition;

        LayoutElement le = card.GetComponent<LayoutElement>();
        if (le == null)
        {
            le = card.AddComponent<LayoutElement>();
        }
        // ignoreLayout stops the layout group from snapping the card back, which keeps the 50-unit
        // lift visible.
        le.ignoreLayout = true;
        card.GetComponent<RectTransform>().anchoredPosition = selectedCardOriginalPos[card] + new Vector3(0f, 50f, 0f);

        if (PlayerTurnPanelController.Instance != null && TurnManager.Instance != null)
        {
            TurnPhase currentPhase = TurnManager.Instance.currentPhase.Value;
            
            // The branch order sets precedence: the Discard phase wins over skill discard mode,
            // which wins over multi-select. Play-phase targeting runs only when none of these
            // applies.
            if (currentPhase == TurnPhase.Discard)
            {
                selectedCardTargetSeatId = 0;
                if (CanActivateConfirmButton() && PlayerTurnPanelController.Instance.confirmButton != null)
                {
                    PlayerTurnPanelController.Instance.confirmButton.interactable = true;
                }
            }
            else if (skillDiscardMode)
            {
                selectedCardTargetSeatId = 0;
                if (CanActivateConfirmButton() && PlayerTurnPanelController.Instance.confirmButton != null)
                {
                    PlayerTurnPanelController.Instance.confirmButton.interactable = true;
                }
            }
            else if (multiSelectDiscardMode)
            {
                // The ID list is updated before this call, so the highlights show as soon as the
                // first card is picked.
                if (multiSelectedCardIds.Count > 0)
                    UpdateMultiSelectTargetHighlights();
                else
                    ClearCardTargetHighlights();
            }
            else if (currentPhase == TurnPhase.Play || currentPhase == TurnPhase.OutOfTurnPlay)
            {
                int turnSeatId = TurnManager.Instance.activePlayerSeatId.Value;
                int mySeatId = 0;
                if (HeroSelectionManager.Instance != null && NetworkManager.Singleton != null)
                {
                    mySeatId = HeroSelectionManager.Instance.GetPlayerSeatId(NetworkManager.Singleton.LocalClientId);
                }
                bool isMyTurn = (turnSeatId == mySeatId);
                
                // A card selected outside the player's turn, or during OutOfTurnPlay, stays lifted
                // but gets no target or confirm state unless counter mode is on.
                if (currentPhase == TurnPhase.OutOfTurnPlay && !isCounterMode)
                    return;
                if (!isMyTurn && !isCounterMode)
                    return;
                
                var cardDisplay = card.GetComponent<CardDisplay>();
                if (cardDisplay == null)
                {
                    cardDisplay = card.GetComponentInChildren<CardDisplay>();
                }
                if (cardDisplay != null && cardDisplay.cardData != null && NeedsTargetSelection(cardDisplay.cardData.targetType))
                {
                    // Area cards need no click on a target. Highlights are shown at once and
                    // confirm is enabled.
                    if (cardDisplay.cardData.targetType == TargetType.AllEnemies || cardDisplay.cardData.targetType == TargetType.AllAllies || cardDisplay.cardData.targetType == TargetType.All)
                    {
                        var cardEffect = EffectRegistry.Get(cardDisplay.cardData.cardID);
                        // An All-type card whose effect validates targets is played on a single
                        // chosen seat, so it starts with no target; 0 later resolves to the
                        // player's own seat on confirm.
                        if (cardDisplay.cardData.targetType == TargetType.All && cardEffect is IValidatableTarget)
                        {
                            selectedCardTargetSeatId = 0;
                            UpdateCardTargetHighlights(cardDisplay.cardData);
                            if (CanActivateConfirmButton() && PlayerTurnPanelController.Instance.confirmButton != null)
                            {
                                PlayerTurnPanelController.Instance.confirmButton.interactable = true;
                            }
                        }
                        else
                        {
                            // -1 marks a card that hits every valid target. OnClickConfirmBtn
                            // passes it on unchanged to PlayCardServerRpc.
                            selectedCardTargetSeatId = -1;
                            UpdateCardTargetHighlights(cardDisplay.cardData);
                            if (CanActivateConfirmButton() && PlayerTurnPanelController.Instance.confirmButton != null)
                            {
                                PlayerTurnPanelController.Instance.confirmButton.interactable = true;
                            }
                        }
                    }
                    else
                    {
                        selectedCardTargetSeatId = 0;
                        // Single-target cards with nobody to aim at are dropped right away with a
                        // tip, instead of leaving an unconfirmable selection.
                        if (!HasAnyValidTarget(cardDisplay.cardData))
                        {
                            PlayerTurnPanelController.Instance?.ShowTip("无有效目标");
                            DeselectCard(card);
                            return;
                        }
                        UpdateCardTargetHighlights(cardDisplay.cardData);
                        // Only Ally cards can confirm without choosing a target, because confirm
                        // falls back to the player's own seat. Enemy and other single-target cards
                        // wait for SelectCardTarget.
                        if (cardDisplay.cardData.targetType == TargetType.Ally && CanActivateConfirmButton()
                            && PlayerTurnPanelController.Instance.confirmButton != null)
                        {
                            PlayerTurnPanelController.Instance.confirmButton.interactable = true;
                        }
                    }
                }
                else
                {
                    // Cards that need no target are aimed at the player's own seat, or 0 when
                    // there is no local player.
                    selectedCardTargetSeatId = NetworkPlayer.LocalInstance?.networkSeatId.Value ?? 0;
                    if (CanActivateConfirmButton() && PlayerTurnPanelController.Instance.confirmButton != null)
                    {
                        PlayerTurnPanelController.Instance.confirmButton.interactable = true;
                    }
                }
            }
        }
    }

    public void DeselectCard(GameObject card)
    {
        // A card that is not selected is a no-op, apart from removing it again. A null argument
        // instead purges destroyed cards, which compare equal to null in Unity, from the
        // selection.
        if (card == null || !selectedCards.Contains(card))
        {
            if (card != null)
            {
                selectedCards.Remove(card);
                return;
            }
            selectedCards.RemoveAll(c => c == null);
            return;
        }

        // Lowering does not restore the stored position. Turning ignoreLayout off hands the card
        // back to the layout group to place.
        card.SetActive(true);

        LayoutElement le = card.GetComponent<LayoutElement>();
        if (le != null)
        {
            le.ignoreLayout = false;
        }

        selectedCards.Remove(card);
        selectedCardOriginalPos.Remove(card);

        if (selectedCards.Count == 0 && PlayerTurnPanelController.Instance != null)
        {
            if (PlayerTurnPanelController.Instance.confirmButton != null)
            {
                PlayerTurnPanelController.Instance.confirmButton.interactable = false;
            }
            selectedCardTargetSeatId = 0;
            // In multi-select with IDs still picked, the enemy highlights stay visible after the
            // last card is lowered.
            if (!multiSelectDiscardMode || multiSelectedCardIds.Count == 0)
                ClearCardTargetHighlights();
        }
    }

    public void DeselectAll()
    {
        // Iterate over a copy, because DeselectCard removes entries from selectedCards.
        var cardsCopy = new List<GameObject>(selectedCards);
        foreach (var card in cardsCopy)
        {
            DeselectCard(card);
        }
        selectedCardTargetSeatId = 0;
        ClearCardTargetHighlights();
        // Counter mode ends with any full deselect, including cancel and leaving multi-select.
        isCounterMode = false;
    }

    public void EnterSkillDiscardMode(System.Action<int> onCardDiscarded)
    {
        skillDiscardMode = true;
        skillDiscardCallback = onCardDiscarded;
    }

    public void ExitSkillDiscardMode()
    {
        skillDiscardMode = false;
        skillDiscardCallback = null;
    }

    /// <summary>
    /// requireTarget=false lets confirm go ahead with target seat 0. maxSelect=0 allows any number
    /// of cards.
    /// </summary>
    public void EnterMultiSelectDiscardMode(System.Func<List<int>, int, bool> onConfirm, int maxSelect = 0, bool requireTarget = true)
    {
        multiSelectDiscardMode = true;
        multiSelectDiscardCallback = onConfirm;
        multiSelectMaxCount = maxSelect;
        multiSelectRequireTarget = requireTarget;
        multiSelectedCardIds.Clear();
        multiSelectedCardObjects.Clear();
        selectedCardTargetSeatId = 0;
    }

    public void ExitMultiSelectDiscardMode()
    {
        multiSelectDiscardMode = false;
        multiSelectDiscardCallback = null;
        multiSelectedCardIds.Clear();
        multiSelectedCardObjects.Clear();
        multiSelectMaxCount = 0;
        // DeselectAll runs after the ID lists are cleared, so it lowers any still-lifted cards and
        // also resets counter mode and the target.
        DeselectAll();
        ClearCardTargetHighlights();
    }

    /// <summary>
    /// Multi-select highlighting marks every living player on another team as targetable, and marks
    /// the chosen seat as selected.
    /// </summary>
    private void UpdateMultiSelectTargetHighlights()
    {
        var localPlayer = NetworkPlayer.LocalInstance;
        if (localPlayer == null) return;

        foreach (var kvp in CombatUnit.GetAllUnits())
        {
            var panel = FindPanelForSeat(kvp.Key);
            if (panel == null) continue;

            var targetUnit = NetworkPlayer.GetBySeatId(kvp.Key);
            bool isOpponent = targetUnit != null && localPlayer.teamId.Value != targetUnit.teamId.Value && targetUnit.currentHealth.Value > 0;
            bool isSelected = isOpponent && kvp.Key == selectedCardTargetSeatId;
            panel.SetTargetHighlight(isOpponent, isSelected);
        }
    }

    public void OnClickConfirmBtn()
    {
        // Confirm needs a selected card and a spawned local player. Otherwise the click is
        // ignored.
        if (selectedCards.Count == 0) return;
        var me = NetworkPlayer.LocalInstance;
        if (me == null) return;

        if (multiSelectDiscardMode)
        {
            if (multiSelectedCardIds.Count == 0) return;
            // A target seat of 0 or -1 counts as missing when a target is required.
            if (multiSelectRequireTarget && selectedCardTargetSeatId <= 0)
            {
                PlayerTurnPanelController.Instance?.ShowTip("请选择一个敌方目标！");
                return;
            }
            var cardIds = new List<int>(multiSelectedCardIds);
            // Selection state is cleared and the UI cards destroyed only when the callback
            // accepts. A rejected confirm keeps everything selected so the player can adjust.
            if (multiSelectDiscardCallback != null && multiSelectDiscardCallback(cardIds, selectedCardTargetSeatId))
            {
                var cardsCopy = new List<GameObject>(selectedCards);
                selectedCards.Clear();
                selectedCardOriginalPos.Clear();
                selectedCardTargetSeatId = 0;
                multiSelectedCardIds.Clear();
                multiSelectedCardObjects.Clear();
                ClearCardTargetHighlights();
                foreach (var obj in cardsCopy)
                    Destroy(obj);
                ExitMultiSelectDiscardMode();
            }
            return;
        }

        // Skill discard hands the card ID to the skill's callback instead of sending a server RPC.
        // The mode then turns itself off after a single card.
        if (skillDiscardMode)
        {
            var display = selectedCards[0].GetComponent<CardDisplay>();
            if (display == null) display = selectedCards[0].GetComponentInChildren<CardDisplay>();
            if (display == null || display.cardData == null) return;

            int cardId = display.cardData.cardID;
            Vector3 cardStartPos = selectedCards[0].transform.position;
            // The animation spawns its own copy of the card, so the hand card can be destroyed
            // right after.
            PlayDiscardAnimation(cardId, cardStartPos);

            var cardToDestroy = selectedCards[0];
            selectedCards.Clear();
            selectedCardOriginalPos.Clear();
            Destroy(cardToDestroy);

            selectedCardTargetSeatId = 0;
            if (PlayerTurnPanelController.Instance != null && PlayerTurnPanelController.Instance.confirmButton != null)
            {
                PlayerTurnPanelController.Instance.confirmButton.interactable = false;
            }

            // The callback runs after local cleanup, so it sees an empty selection and a disabled
            // confirm button.
            skillDiscardCallback?.Invoke(cardId);

            skillDiscardMode = false;
            skillDiscardCallback = null;
            return;
        }

        // During the Discard phase, only the first selected card is discarded, and the server is
        // told by ID.
        if (TurnManager.Instance != null && TurnManager.Instance.currentPhase.Value == TurnPhase.Discard)
        {
            var discardCard = selectedCards[0].GetComponent<CardDisplay>();
            if (discardCard == null) discardCard = selectedCards[0].GetComponentInChildren<CardDisplay>();
            if (discardCard == null || discardCard.cardData == null) return;

            int discardCardId = discardCard.cardData.cardID;
            Vector3 cardStartPos = selectedCards[0].transform.position;
            PlayDiscardAnimation(discardCardId, cardStartPos);
            var discardCardToDestroy = selectedCards[0];
            selectedCards.Clear();
            selectedCardOriginalPos.Clear();
            Destroy(discardCardToDestroy);

            selectedCardTargetSeatId = 0;
            ClearCardTargetHighlights();
            if (PlayerTurnPanelController.Instance != null && PlayerTurnPanelController.Instance.confirmButton != null)
            {
                PlayerTurnPanelController.Instance.confirmButton.interactable = false;
            }
            me.DiscardCardServerRpc(discardCardId);
            
            return;
        }

        // Fewer than two cards is a normal play. Exactly two is the same-ID combo pair built in
        // OnCardClicked.
        if (selectedCards.Count != 2)
        {
            var cardDisplay = selectedCards[0].GetComponent<CardDisplay>();
            if (cardDisplay == null) cardDisplay = selectedCards[0].GetComponentInChildren<CardDisplay>();
            if (cardDisplay == null || cardDisplay.cardData == null) return;

            // The effective cost is 1 while domainActive is on. CostHalf rounds up for costs of 10
            // or less: 5 becomes 3, 1 stays 1, and a cost of 11 is left unchanged.
            int realCost = me.domainActive.Value ? 1 : cardDisplay.cardData.cost;
            if (BuffManager.Instance != null && BuffManager.Instance.HasBuff(me.networkSeatId.Value, BuffType.CostHalf) && realCost <= 10)
                realCost = (realCost + 1) / 2;
            // Mana is the sum of current and temporary mana. Failing the check keeps the selection
            // so another card can be chosen.
            if (me.currentMana.Value + me.temporaryMana.Value < realCost)
            {
                PlayerTurnPanelController.Instance?.ShowTip("法力值不足！");
                return;
            }

            int targetSeatId = selectedCardTargetSeatId;
            // Ally cards confirmed without a chosen ally target the player's own seat, which is
            // why HasAnyValidTarget always passes them.
            if (targetSeatId == 0 && cardDisplay.cardData.targetType == TargetType.Ally)
            {
                targetSeatId = me.networkSeatId.Value;
            }
            // Validatable All-type cards left untargeted also fall back to the player's own seat.
            // The -1 area marker is passed through unchanged.
            if (targetSeatId == 0 && cardDisplay.cardData.targetType == TargetType.All)
            {
                var normalCardEffect = EffectRegistry.Get(cardDisplay.cardData.cardID);
                if (normalCardEffect is IValidatableTarget)
                {
                    targetSeatId = me.networkSeatId.Value;
                }
            }

            int cardId = cardDisplay.cardData.cardID;
            Vector3 cardStartPos = selectedCards[0].transform.position;
            PlayDiscardAnimation(cardId, cardStartPos);

            var cardToDestroy = selectedCards[0];
            selectedCards.Clear();
            selectedCardOriginalPos.Clear();
            // The UI card is destroyed before the RPC, so the local hand updates even while the
            // server is still processing the play.
            Destroy(cardToDestroy);

            selectedCardTargetSeatId = 0;
            ClearCardTargetHighlights();
            if (PlayerTurnPanelController.Instance != null && PlayerTurnPanelController.Instance.confirmButton != null)
            {
                PlayerTurnPanelController.Instance.confirmButton.interactable = false;
            }

            me.PlayCardServerRpc(cardId, targetSeatId);
        }
        else
        {
            var firstCardDisplay = selectedCards[0].GetComponent<CardDisplay>();
            if (firstCardDisplay == null) firstCardDisplay = selectedCards[0].GetComponentInChildren<CardDisplay>();
            if (firstCardDisplay == null || firstCardDisplay.cardData == null) return;

            int realCost = me.domainActive.Value ? 1 : firstCardDisplay.cardData.cost;
            if (BuffManager.Instance != null && BuffManager.Instance.HasBuff(me.networkSeatId.Value, BuffType.CostHalf) && realCost <= 10)
                realCost = (realCost + 1) / 2;
            // Both cards cost the same, so the combo costs twice the effective single cost. A cost
            // of 3 under CostHalf becomes 2, and the combo needs 4 mana.
            int doubleCost = realCost * 2;
            if (me.currentMana.Value + me.temporaryMana.Value < doubleCost)
            {
                PlayerTurnPanelController.Instance?.ShowTip("法力值不足！");
                return;
            }

            int cardId = firstCardDisplay.cardData.cardID;
            Vector3 cardStartPos = selectedCards[0].transform.position;
            // Only one discard animation plays, even though both cards are destroyed.
            PlayDiscardAnimation(cardId, cardStartPos);

            var cardsCopy = new List<GameObject>(selectedCards);
            selectedCards.Clear();
            selectedCardOriginalPos.Clear();

            foreach (var obj in cardsCopy)
                Destroy(obj);

            selectedCardTargetSeatId = 0;
            ClearCardTargetHighlights();
            if (PlayerTurnPanelController.Instance != null && PlayerTurnPanelController.Instance.confirmButton != null)
            {
                PlayerTurnPanelController.Instance.confirmButton.interactable = false;
            }

            // The combo RPC carries only the card ID. Any target chosen earlier is dropped here.
            me.PlayComboCardServerRpc(cardId);
        }
    }

    public void OnClickCancelBtn()
    {
        DeselectAll();
    }

    /// <summary>
    /// Called when an opponent or ally panel is clicked. In multi-select mode, only living players
    /// on another team are accepted; in normal mode, the seat must pass the card's target-type and
    /// effect checks.
    /// </summary>
    public void SelectCardTarget(int targetSeatId)
    {
        if (multiSelectDiscardMode)
        {
            var localPlayer = NetworkPlayer.LocalInstance;
            var target = NetworkPlayer.GetBySeatId(targetSeatId);
            if (localPlayer == null || target == null) return;
            if (localPlayer.teamId.Value == target.teamId.Value) return;
            if (target.currentHealth.Value <= 0) return;

            selectedCardTargetSeatId = targetSeatId;
            UpdateMultiSelectTargetHighlights();
            if (PlayerTurnPanelController.Instance != null && PlayerTurnPanelController.Instance.confirmButton != null)
                PlayerTurnPanelController.Instance.confirmButton.interactable = multiSelectedCardIds.Count > 0;
            return;
        }

        if (selectedCards.Count == 0) return;

        // Outside counter mode, targets can only be chosen on the player's own turn. A missing
        // TurnManager or local player skips this check.
        if (!isCounterMode && TurnManager.Instance != null && NetworkPlayer.LocalInstance != null)
        {
            int turnSeatId = TurnManager.Instance.activePlayerSeatId.Value;
            int mySeatId = NetworkPlayer.LocalInstance.networkSeatId.Value;
            if (turnSeatId != mySeatId)
                return;
        }

        var cardDisplay = selectedCards[0].GetComponent<CardDisplay>();
        if (cardDisplay == null) cardDisplay = selectedCards[0].GetComponentInChildren<CardDisplay>();
        if (cardDisplay == null || cardDisplay.cardData == null) return;

        // Area cards already highlight every target, so clicks on individual panels are ignored.
        if (cardDisplay.cardData.targetType == TargetType.AllEnemies || cardDisplay.cardData.targetType == TargetType.AllAllies)
        {
            return;
        }

        if (cardDisplay.cardData.targetType == TargetType.All)
        {
            var cardEffect = EffectRegistry.Get(cardDisplay.cardData.cardID);
            if (!(cardEffect is IValidatableTarget))
                return;
        }

        if (!IsValidCardTarget(cardDisplay.cardData.targetType, targetSeatId))
        {
            return;
        }

        // Target-type rules pass, but the card effect's own condition rejects this seat, so the
        // player is shown a tip instead of a silent ignore.
        if (!IsTargetValidForEffect(cardDisplay.cardData, targetSeatId))
        {
            PlayerTurnPanelController.Instance?.ShowTip("该目标不满足使用条件");
            return;
        }

        selectedCardTargetSeatId = targetSeatId;
        UpdateCardTargetHighlights(cardDisplay.cardData);

        if (CanActivateConfirmButton() && PlayerTurnPanelController.Instance != null && PlayerTurnPanelController.Instance.confirmButton != null)
        {
            PlayerTurnPanelController.Instance.confirmButton.interactable = true;
        }

        Debug.Log($"[HandManager] 选中出牌目标 seatId={targetSeatId}");
        Debug.Log($"[HandManager] 选中出牌目标 serverSeatId={selectedCardTargetSeatId}");
    }

    private bool NeedsTargetSelection(TargetType targetType)
    {
        // DeadAlly is not in this set, so a DeadAlly card is played like an untargeted card aimed
        // at the player's own seat.
        return targetType == TargetType.Enemy || targetType == TargetType.AllEnemies ||
               targetType == TargetType.Ally || targetType == TargetType.AllAllies ||
               targetType == TargetType.All;
    }

    /// <summary>
    /// Checks only the team and self rules for a seat. Effect-specific conditions are checked
    /// separately in IsTargetValidForEffect.
    /// </summary>
    private bool IsValidCardTarget(TargetType targetType, int targetSeatId)
    {
        var localPlayer = NetworkPlayer.LocalInstance;
        if (localPlayer == null) return false;

        int mySeatId = localPlayer.networkSeatId.Value;
        var target = NetworkPlayer.GetBySeatId(targetSeatId);
        bool isSameTeam = target != null && localPlayer.teamId.Value == target.teamId.Value;

        switch (targetType)
        {
            case TargetType.Enemy:
            case TargetType.AllEnemies:
                // A validatable effect on an Enemy or AllEnemies card may also target teammates;
                // its own IsValidTarget then decides.
                if (isSameTeam && selectedCards.Count > 0)
                {
                    var checkCardDisplay = selectedCards[0].GetComponent<CardDisplay>() ?? selectedCards[0].GetComponentInChildren<CardDisplay>();
                    if (checkCardDisplay != null && checkCardDisplay.cardData != null)
                    {
                        var checkEffect = EffectRegistry.Get(checkCardDisplay.cardData.cardID);
                        if (checkEffect is IValidatableTarget) return true;
                    }
                }
                return !isSameTeam;
            case TargetType.Ally:
            case TargetType.AllAllies:
                // Allies exclude the player's own seat; Ally cards reach the own seat only through
                // the confirm fallback.
                return isSameTeam && targetSeatId != mySeatId;
            case TargetType.DeadAlly:
                return isSameTeam && target != null && target.currentHealth.Value <= 0;
            case TargetType.All:
                // All-type cards may target anyone but the player; a validatable effect also
                // allows the player's own seat.
                if (targetSeatId == mySeatId && selectedCards.Count > 0)
                {
                    var checkCardDisplay = selectedCards[0].GetComponent<CardDisplay>() ?? selectedCards[0].GetComponentInChildren<CardDisplay>();
                    if (checkCardDisplay != null && checkCardDisplay.cardData != null)
                    {
                        var checkEffect = EffectRegistry.Get(checkCardDisplay.cardData.cardID);
                        if (checkEffect is IValidatableTarget) return true;
                    }
                }
                return targetSeatId != mySeatId;
            default:
                return false;
        }
    }

    private void UpdateCardTargetHighlights(CardData cardData)
    {
        // Validatable All-type cards are treated as single-target, so only the clicked seat is
        // shown as selected.
        bool hasValidatableTarget = cardData.targetType == TargetType.All
            && EffectRegistry.Get(cardData.cardID) is IValidatableTarget;
        bool autoHighlight = (cardData.targetType == TargetType.AllEnemies
            || cardData.targetType == TargetType.AllAllies
            || cardData.targetType == TargetType.All) && !hasValidatableTarget;
        int mySeatId = NetworkPlayer.LocalInstance?.networkSeatId.Value ?? -1;

        foreach (var kvp in CombatUnit.GetAllUnits())
        {
            // The player's own seat has no panel, so it is skipped.
            if (kvp.Key == mySeatId) continue;
            var panel = FindPanelForSeat(kvp.Key);
            if (panel == null) continue;

            bool isValidTarget = IsValidCardTarget(cardData.targetType, kvp.Key) && IsTargetValidForEffect(cardData, kvp.Key);
            // Area cards mark every valid seat as selected. Single-target cards mark only
            // selectedCardTargetSeatId.
            bool isSelected = autoHighlight ? isValidTarget : (isValidTarget && kvp.Key == selectedCardTargetSeatId);
            panel.SetTargetHighlight(isValidTarget, isSelected);
        }
    }

    /// <summary>
    /// Effects that do not implement IValidatableTarget accept every seat. Validatable ones also
    /// need both players to exist.
    /// </summary>
    private bool IsTargetValidForEffect(CardData cardData, int targetSeatId)
    {
        var effect = EffectRegistry.Get(cardData.cardID);
        if (effect is IValidatableTarget validatable)
        {
            var source = NetworkPlayer.LocalInstance;
            var target = NetworkPlayer.GetBySeatId(targetSeatId);
            return source != null && target != null && validatable.IsValidTarget(source, target);
        }
        return true;
    }

    private bool HasAnyValidTarget(CardData cardData)
    {
        // Ally cards can always fall back to the player's own seat on confirm, so they never count
        // as lacking a target.
        if (cardData.targetType == TargetType.Ally)
            return true;

        foreach (var kvp in CombatUnit.GetAllUnits())
        {
            if (IsValidCardTarget(cardData.targetType, kvp.Key) && IsTargetValidForEffect(cardData, kvp.Key))
                return true;
        }
        return false;
    }

    private void ClearCardTargetHighlights()
    {
        foreach (var kvp in CombatUnit.GetAllUnits())
        {
            var panel = FindPanelForSeat(kvp.Key);
            if (panel != null)
            {
                panel.SetTargetHighlight(false, false);
            }
        }
    }

    /// <summary>
    /// Maps a seat to one of the three opponent panels by offset from the player's seat. Seats are
    /// treated as 1 to 4, and the player's own seat maps to no panel.
    /// </summary>
    private OtherPlayerPanelController FindPanelForSeat(int seatId)
    {
        var localPlayer = NetworkPlayer.LocalInstance;
        if (localPlayer == null) return null;

        int mySeatId = localPlayer.networkSeatId.Value;
        if (seatId == mySeatId) return null;

        int totalPlayers = CombatUnit.GetAllUnits().Count;
        // With two units, the only other seat uses panel position 0, whatever its number.
        if (totalPlayers == 2)
        {
            return OtherPlayerPanelController.GetByPosition(0);
        }

        // The seat two steps ahead uses position 0, one step ahead position 1, and three steps
        // ahead position 2. With mySeatId 1 that gives seats 3, 2 and 4; with mySeatId 4 it gives
        // 2, 1 and 3.
        int oppositeSeat = (mySeatId + 1) % 4 + 1;
        int rightSeat = (mySeatId % 4) + 1;
        int leftSeat = ((mySeatId + 2) % 4) + 1;

        if (seatId == oppositeSeat) return OtherPlayerPanelController.GetByPosition(0);
        if (seatId == rightSeat) return OtherPlayerPanelController.GetByPosition(1);
        if (seatId == leftSeat) return OtherPlayerPanelController.GetByPosition(2);

        return null;
    }

    /// <summary>
    /// Finds the first hand card with card ID 41, selects it alone in counter mode with the
    /// player's own seat as target, and enables confirm. It returns false when there is no such
    /// card or no local player.
    /// </summary>
    public bool AutoSelectNullifyCard()
    {
        var np = NetworkPlayer.LocalInstance;
        if (np == null || handArea == null)
        {
            Debug.Log($"[HandManager] AutoSelectNullifyCard 失败: np={np != null}, handArea={handArea != null}");
            return false;
        }

        isCounterMode = true;

        GameObject nullifyObj = null;
        Debug.Log($"[HandManager] AutoSelectNullifyCard: handArea.childCount={handArea.childCount}, HandCards.Count={np.HandCards.Count}");
        for (int h = 0; h < np.HandCards.Count; h++)
        {
            Debug.Log($"[HandManager] HandCards[{h}]: cardId={np.HandCards[h].cardId}");
        }
        for (int i = 0; i < handArea.childCount; i++)
        {
            var child = handArea.GetChild(i).gameObject;
            var cd = child.GetComponent<CardDisplay>();
            if (cd == null) cd = child.GetComponentInChildren<CardDisplay>();
            Debug.Log($"[HandManager] handArea[{i}]: name={child.name}, display={cd != null}, cardData={cd?.cardData != null}, cardID={cd?.cardData?.cardID}");
            // Only the first matching card in hand order is chosen.
            if (cd != null && cd.cardData != null && cd.cardData.cardID == 41)
            {
                nullifyObj = child;
                break;
            }
        }

        if (nullifyObj == null)
        {
            Debug.Log("[HandManager] AutoSelectNullifyCard: 未找到无懈可鸡卡牌UI对象");
            return false;
        }

        DeselectAll();
        // DeselectAll turns counter mode off, so it has to be set again here.
        isCounterMode = true;

        // Selection is done by hand instead of through SelectCard, so no phase or target logic can
        // override the fixed self-target below.
        selectedCards.Add(nullifyObj);
        selectedCardOriginalPos[nullifyObj] = nullifyObj.GetComponent<RectTransform>().anchoredPosition;

        var le = nullifyObj.GetComponent<LayoutElement>();
        if (le == null)
        {
            le = nullifyObj.AddComponent<LayoutElement>();
        }
        le.ignoreLayout = true;
        nullifyObj.GetComponent<RectTransform>().anchoredPosition = selectedCardOriginalPos[nullifyObj] + new Vector3(0f, 50f, 0f);

        // The player's own seat is the target, set directly without a targeting step.
        selectedCardTargetSeatId = np.networkSeatId.Value;

        if (PlayerTurnPanelController.Instance != null && PlayerTurnPanelController.Instance.confirmButton != null)
        {
            PlayerTurnPanelController.Instance.confirmButton.interactable = true;
        }

        Debug.Log("[HandManager] 自动选中无懈可鸡进行反制");
        return true;
    }

    public void RemoveCardById(int cardId)
    {
        if (handArea == null) return;
        for (int i = 0; i < handArea.childCount; i++)
        {
            var child = handArea.GetChild(i).gameObject;
            var display = child.GetComponent<CardDisplay>();
            if (display == null) display = child.GetComponentInChildren<CardDisplay>();
            if (display != null && display.cardData != null && display.cardData.cardID == cardId)
            {
                // Only the list entries are dropped, because the object is destroyed anyway. The
                // confirm button and highlights are left as they are.
                if (selectedCards.Contains(child))
                {
                    selectedCards.Remove(child);
                    selectedCardOriginalPos.Remove(child);
                }
                Destroy(child);
                return;
            }
        }
    }

    public void RemoveCardsFromEnd(int count)
    {
        if (handArea == null) return;
        // Unity's Destroy is deferred until the end of the frame, so childCount does not shrink
        // during the loop and childCount-1-i walks back from the last card. A count larger than
        // the hand stops at the child count.
        for (int i = 0; i < count && i < handArea.childCount; i++)
        {
            Destroy(handArea.GetChild(handArea.childCount - 1 - i).gameObject);
        }
    }

    public void PlayDiscardAnimation(int cardId, Vector3 startPos)
    {
        if (DeckManager.Instance == null) return;
        CardData cardData = DeckManager.Instance.GetCardDataById(cardId);
        if (cardData == null) return;
        StartCoroutine(DiscardFlyAnimation(cardData, startPos));
    }

    private IEnumerator DiscardFlyAnimation(CardData cardData, Vector3 startPos)
    {
        // A separate face-down copy flies to the discard pile. Raycasts are disabled so it cannot
        // catch clicks on the way.
        var card = DeckManager.Instance.InstantiateCard(cardData, transform);
        if (card == null) yield break;

        card.transform.position = startPos;
        card.transform.localScale = Vector3.one * 0.6f;

        var cardDisplay = card.GetComponent<CardDisplay>();
        if (cardDisplay == null) cardDisplay = card.GetComponentInChildren<CardDisplay>();
        if (cardDisplay != null) cardDisplay.SetCardFace(false);

        foreach (var img in card.GetComponentsInChildren<UnityEngine.UI.Image>())
            img.raycastTarget = false;

        // Without a discard pile controller, the target is the start point and the copy just stays
        // put for 0.3 seconds.
        Vector3 targetPos = DiscardPileController.Instance != null ? DiscardPileController.Instance.GetDiscardPilePosition() : startPos;
        float duration = 0.3f;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            // Vector3.Lerp clamps t to 1, so overshooting the duration on the last frame still
            // ends exactly on the target.
            card.transform.position = Vector3.Lerp(startPos, targetPos, t);
            yield return null;
        }

        Destroy(card);
    }

    private IEnumerator FlyCardAnimation(CardData cardData)
    {
        Transform animParent = canvasObj != null ? canvasObj.transform : handArea.parent;
        GameObject newCard = DeckManager.Instance.InstantiateCard(cardData, animParent);

        if (newCard == null) yield break;

        CardDisplay display = newCard.GetComponent<CardDisplay>();
        if (display == null) display = newCard.GetComponentInChildren<CardDisplay>();
        Debug.Log($"[FlyCardAnimation] display={display}, Back={display?.Back}");
        if (display != null)
        {
            display.SetCardFace(false);
        }

        if (deckTransform != null)
        {
            newCard.transform.position = deckTransform.position;
        }

        // The landing spot is one slot to the right of the current last hand card, using the
        // layout's cell width plus its largest spacing scaled into world units. With an empty hand
        // it is the hand area's pivot.
        Vector3 targetPos = handArea.position;
        DynamicLayoutSpacing dynamicSpacing = handArea.GetComponent<DynamicLayoutSpacing>();
        if (handArea.childCount > 0 && dynamicSpacing != null)
        {
            var lastChild = handArea.GetChild(handArea.childCount - 1);
            float cardWidth = (dynamicSpacing.cellSize.x + dynamicSpacing.maxSpacing) * handArea.lossyScale.x;
            targetPos = lastChild.position + new Vector3(cardWidth, 0f, 0f);
        }

        RectTransform handAreaRect = handArea.GetComponent<RectTransform>();
        Vector3[] handAreaCorners = new Vector3[4];
        handAreaRect.GetWorldCorners(handAreaCorners);
        // Corner index 2 of GetWorldCorners is the top-right corner, so this is the world X of the
        // hand area's right edge.
        float handAreaRightEdge = handAreaCorners[2].x;

        float halfCardWidth = 0f;
        if (dynamicSpacing != null)
        {
            halfCardWidth = dynamicSpacing.cellSize.x / 2f * handArea.lossyScale.x;
        }

        // Clamp so the card's centre stays half a card plus 10 units inside the right edge. With
        // an edge at 900 and a 100-wide cell at scale 1, the limit is 840.
        float maxAllowedX = handAreaRightEdge - halfCardWidth - 10f;

        if (targetPos.x > maxAllowedX)
        {
            targetPos.x = maxAllowedX;
        }

        // The loop ends within 0.5 units of the target instead of at an exact match.
        while (Vector3.Distance(newCard.transform.position, targetPos) > 0.5f)
        {
            newCard.transform.position = Vector3.MoveTowards(
                newCard.transform.position,
                targetPos,
                flySpeed * Time.deltaTime * 300f
            );
            yield return null;
        }

        // Reparenting into the hand lets its layout take over the final position. Scale and
        // rotation are reset so the card matches the other hand cards.
        newCard.transform.SetParent(handArea);
        newCard.transform.localScale = Vector3.one;
        newCard.transform.localRotation = Quaternion.identity;

        // The card flips face up only after a short delay once it has landed.
        yield return new WaitForSeconds(0.2f);

        if (display != null)
        {
            display.SetCardFace(true);
        }
    }

    /// <summary>
    /// Puts the card straight into the hand, face up, with no flight animation.
    /// </summary>
    public void AddStolenCardToHandUI(int cardId)
    {
        if (handArea == null || DeckManager.Instance == null) return;

        CardData cardData = DeckManager.Instance.GetCardDataById(cardId);
        if (cardData == null) return;

        GameObject newCard = DeckManager.Instance.InstantiateCard(cardData, handArea);
        if (newCard != null)
        {
            newCard.transform.localScale = Vector3.one;
            newCard.transform.localRotation = Quaternion.identity;

            CardDisplay display = newCard.GetComponent<CardDisplay>();
            if (display == null) display = newCard.GetComponentInChildren<CardDisplay>();
            if (display != null)
            {
                display.SetCardFace(true);
            }
        }
    }

    public void PlayStealAnim(int targetSeatId, int casterSeatId)
    {
        StartCoroutine(StealAnimCoroutine(targetSeatId, casterSeatId));
    }

    private IEnumerator StealAnimCoroutine(int targetSeatId, int casterSeatId)
    {
        // Runs only when the victim has a panel with at least one card back. The local player's
        // own seat has no panel, so nothing plays when the local player is the victim.
        OtherPlayerPanelController targetPanel = FindPanelForSeat(targetSeatId);
        if (targetPanel == null || targetPanel.handGrid == null || targetPanel.handGrid.childCount == 0)
            yield break;

        Transform lastCard = targetPanel.handGrid.GetChild(targetPanel.handGrid.childCount - 1);
        Vector3 animStartPos = lastCard.position;

        GameObject animCard = new GameObject("StealAnimCard");
        // A bare Image under the scene root stands in for the card. It shows the victim panel's
        // card-back sprite when the prefab has one.
        animCard.transform.SetParent(transform.root, false);

        RectTransform rt = animCard.AddComponent<RectTransform>();
        UnityEngine.UI.Image img = animCard.AddComponent<UnityEngine.UI.Image>();

        GameObject cardBackPrefab = targetPanel.cardBackPrefab;
        if (cardBackPrefab != null)
        {
            UnityEngine.UI.Image prefabImg = cardBackPrefab.GetComponent<UnityEngine.UI.Image>();
            if (prefabImg != null)
            {
                img.sprite = prefabImg.sprite;
            }
        }

        rt.sizeDelta = new Vector2(80f, 110f);
        rt.position = animStartPos;
        animCard.transform.localScale = Vector3.one;

        // End point order: the hand area by default, then the hand panel of a matching anchor for
        // the caster's seat, and finally the local hand area when the caster is the local player.
        Vector3 endPos = handArea != null ? handArea.position : animStartPos;
        var anchors = FindObjectsByType<PlayerUIAnchor>(FindObjectsSortMode.None);
        foreach (var anchor in anchors)
        {
            if (anchor.seatId == casterSeatId && anchor.handPanel != null)
            {
                endPos = anchor.handPanel.position;
                break;
            }
        }
        if (casterSeatId == NetworkPlayer.LocalInstance?.seatId && handArea != null)
        {
            endPos = handArea.position;
        }

        float duration = 2f;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            // SmoothStep eases the start and end of the 2-second flight, while the card shrinks to
            // 0.8 scale.
            t = Mathf.SmoothStep(0f, 1f, t);
            rt.position = Vector3.Lerp(animStartPos, endPos, t);
            rt.localScale = Vector3.one * Mathf.Lerp(1f, 0.8f, t);
            yield return null;
        }

        Destroy(animCard);
    }
}
