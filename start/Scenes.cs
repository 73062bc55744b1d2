// The two scenes the editor held, laid out in code: the components, child objects, prefabs and inspector values
// that the scripts read. Objects are named after the fields that hold them. As when the engine loads a scene,
// every object and reference exists before any Awake runs: each root is built inactive and switched on at the end.
// Prefabs are active templates parked under the scene's inactive "Prefabs" holder, so that Instantiate gives
// active copies and nothing finds the templates themselves.
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    private static readonly List<GameObject> roots = new List<GameObject>();
    private static Transform prefabs;

    public static void Register()
    {
        SceneManager.RegisterScene("RoomScene", () => Build(BuildRoomScene));
        SceneManager.RegisterScene("GameScene", () => Build(BuildGameScene));
    }

    private static void Build(System.Action layout)
    {
        roots.Clear();
        prefabs = Root("Prefabs", false).transform;
        layout();
        foreach (GameObject root in roots) root.SetActive(true);
        roots.Clear();
    }

    // ------------------------------------------------------------------ RoomScene

    private static void BuildRoomScene()
    {
        GameObject roomItem = Template("RoomItem");
        Tmp("RoomName", roomItem.transform);
        Btn("jointRoom", roomItem.transform, "Join");

        // No NetworkManager here: UIManager.Start (or, in batch mode, ServerNetworkManager.Start) makes one and keeps
        // it across scenes. ServerNetworkManager comes before UIManager, so in batch mode the server is already up
        // when UIManager.Start looks, and UIManager leaves the lobby alone.
        Add<DedicatedServerManager>(Root("DedicatedServerManager"));
        Add<ServerNetworkManager>(Root("ServerNetworkManager"));
        Add<RoomManager>(Root("RoomManager"));
        GameObject handler = Root("RoomRpcHandler");
        Add<NetworkObject>(handler);
        Add<RoomRpcHandler>(handler);

        Transform ui = UI("UIManager", Canvas()).transform;
        Add<UIManager>(ui.gameObject, m =>
        {
            m.IPInputField = TmpInput("IPInputField", ui, "");
            m.PortInputField = TmpInput("PortInputField", ui, "7777");
            m.StartHostBtn = Btn("StartHostBtn", ui, "Host");
            m.StartClientBtn = Btn("StartClientBtn", ui, "Join");
            m.RoomNameInput = Add<InputField>(UI("RoomNameInput", ui));
            m.CreateBtn = Btn("CreateBtn", ui, "Create room");
            m.RefreshBtn = Btn("RefreshBtn", ui, "Refresh");
            m.MatchmakingBtn = Btn("MatchmakingBtn", ui, "Quick match");
            m.StartGameBtn = Btn("StartGameBtn", ui, null);
            Tmp("Text", m.StartGameBtn.transform, "Start game");
            m.LeaveRoomBtn = Btn("LeaveRoomBtn", ui, "Leave room");
            m.ExitGameBtn = Btn("ExitGameBtn", ui, "Exit");
            m.RoomListParent = UI("RoomListParent", ui).transform;
            m.RoomItemPrefab = roomItem;
        });
    }

    // ------------------------------------------------------------------ GameScene

    private static void BuildGameScene()
    {
        Add<CardDatabase>(Root("CardDatabase"), c => c.allCards = new List<CardData>(GameData.Cards));
        Add<DeckManager>(Root("DeckManager"), d =>
        {
            d.libraryToLoad = GameData.Library;
            d.rarityDefaults = GameData.RarityRules;
            d.cardPrefab = CardPrefab();
        });
        Add<BuffDataBase>(Root("BuffDataBase"), b =>
        {
            b.buffDataList = GameData.Buffs;
            b.commonBuffPrefab = Template("BuffIcon");
            Add<Image>(b.commonBuffPrefab);
            Add<BuffHover>(b.commonBuffPrefab);
            Txt("buffName", b.commonBuffPrefab.transform);
        });
        GameObject audio = Root("AudioManager");
        Add<AudioManager>(audio, a =>
        {
            a.voiceSource = Add<AudioSource>(Obj("voiceSource", audio.transform));
            a.sfxSource = Add<AudioSource>(Obj("sfxSource", audio.transform));
            a.maleHurtVoice = new AudioClip("maleHurtVoice");
            a.femaleHurtVoice = new AudioClip("femaleHurtVoice");
            a.maleDeathVoice = new AudioClip("maleDeathVoice");
            a.femaleDeathVoice = new AudioClip("femaleDeathVoice");
        });

        Transform canvas = Canvas();
        Add<CombatResultPanelInput>(canvas.gameObject);
        Image background = Img("Background", canvas, 1920, 1080);
        Add<BattleVisualEffectManager>(UI("BattleVisualEffectManager", canvas), v =>
        {
            v.backgroundImage = background;
            GameObject domain = Template("DomainBg");
            Add<Image>(domain);
            Txt("effect", domain.transform, "DomainBg");
            v.effects = new[] { new VisualEffectEntry { key = "DomainBg", sprite = new Sprite("DomainBg"), prefab = domain } };
        });
        // Awakes before BuffTooltipController, which registers "StatePanel" with it.
        PanelManager panelManager = Add<PanelManager>(UI("PanelManager", canvas), p => p.panelEntries = PanelEntries());

        for (int seat = 1; seat <= 4; seat++)
        {
            GameObject anchor = UI("PlayerUIAnchor" + seat, canvas, 300, 300);
            Add<PlayerUIAnchor>(anchor, a => { a.seatId = seat; a.handPanel = UI("handPanel", anchor.transform).transform; });
            Img("Side", anchor.transform);
        }

        GameObject discardPile = UI("DiscardPile", canvas);
        DiscardPileController discard = Add<DiscardPileController>(discardPile, d =>
        {
            d.discardPileArea = Grid("discardPileArea", discardPile.transform, 600, 150);
            d.maxDisplayCount = 5;
        });
        GameObject cardBack = Template("CardBack");
        Add<Image>(cardBack);
        GameObject shieldPoint = Template("ShieldPoint");
        Add<Image>(shieldPoint);
        GameObject trapIcon = Template("TrapIcon");
        Add<Image>(trapIcon);
        string[] positions = { "OppositePanel", "RightPanel", "LeftPanel" };
        for (int i = 0; i < 3; i++)
        {
            Transform t = UI(positions[i], canvas, 400, 200).transform;
            Add<Image>(t.gameObject);
            Add<OtherPlayerPanelController>(t.gameObject, o =>
            {
                o.panelPosition = (OtherPlayerPanelController.PanelPosition)i;
                o.hpSlider = Sld("hpSlider", t);
                o.hpValueText = Txt("hpValueText", t);
                o.ppSlider = Sld("ppSlider", t);
                o.ppValueText = Txt("ppValueText", t);
                o.dpGrid = Grid("dpGrid", t, 300, 20);
                o.dpSpacing = Add<DynamicLayoutSpacing>(o.dpGrid.gameObject, s => s.cellSize = new Vector2(15, 15));
                o.dpPrefab = shieldPoint;
                o.dpValueText = Txt("dpValueText", t);
                o.handGrid = Grid("handGrid", t, 300, 40);
                o.cardBackPrefab = cardBack;
                o.handCountText = Txt("handCountText", t);
                o.trapGrid = Grid("trapGrid", t, 300, 20);
                o.trapPrefab = trapIcon;
                o.trapCountText = Txt("trapCountText", t);
                StatTexts(t, out o.atkText, out o.defText, out o.apText, out o.mdefText);
                o.buffContainer = Grid("buffContainer", t, 300, 30);
                o.targetIndicator = Img("targetIndicator", t);
            });
            Transform hand = UI("OtherPlayerHand", t).transform;
            Add<OtherPlayerHandController>(hand.gameObject, h =>
            {
                h.handCountText = Txt("handCountText", hand);
                h.drawEndPoint = UI("drawEndPoint", hand).transform;
                h.discardPileController = discard;
            });
        }

        Transform status = UI("StatusPanel", canvas, 400, 200).transform;
        Add<StatusPanelController>(status.gameObject, s =>
        {
            s.hpGrid = Grid("hpGrid", status, 300, 30);
            s.ppGrid = Grid("ppGrid", status, 300, 30);
            s.dpGrid = Grid("dpGrid", status, 300, 20);
            s.hpPointPrefab = Template("HpPoint");
            s.ppPointPrefab = Template("PpPoint");
            s.dpPointPrefab = shieldPoint;
            Add<Image>(s.hpPointPrefab);
            Add<Image>(s.ppPointPrefab);
            s.hpValueText = Txt("hpValueText", status);
            s.ppValueText = Txt("ppValueText", status);
            s.dpValueText = Txt("dpValueText", status);
            StatTexts(status, out s.atkText, out s.defText, out s.apText, out s.mdefText);
            s.buffContainer = Grid("buffContainer", status, 300, 30);
        });

        Transform action = UI("ActionPanel", canvas, 400, 100).transform;
        Add<ActionPanelController>(action.gameObject, a =>
        {
            for (int i = 0; i < 3; i++)
            {
                a.skillButtons[i] = Btn("skillButton" + (i + 1), action, "");
                a.skillTexts[i] = a.skillButtons[i].GetComponentInChildren<Text>(true);
            }
            a.confirmButton = Btn("confirmButton", action, "Cast");
        });

        Transform turn = UI("PlayerTurnPanel", canvas, 600, 100).transform;
        Add<PlayerTurnPanelController>(turn.gameObject, p =>
        {
            p.tipText = Txt("tipText", turn);
            p.phaseText = Txt("phaseText", turn);
            p.seatText = Txt("seatText", turn);
            p.turnCountText = Txt("turnCountText", turn);
            p.confirmButton = Btn("confirmButton", turn, "Confirm");
            p.cancelButton = Btn("cancelButton", turn, "Cancel");
            p.endTurnButton = Btn("endTurnButton", turn, "End turn");
        });

        GameObject handManager = UI("HandManager", canvas);
        Add<HandManager>(handManager, h =>
        {
            h.handArea = Grid("handArea", handManager.transform, 1000, 150);
            Add<DynamicLayoutSpacing>(h.handArea.gameObject, s => { s.cellSize = new Vector2(100, 140); s.maxSpacing = 10; });
            h.handArea.localPosition = new Vector3(0, -450, 0);
            h.deckTransform = UI("deckTransform", handManager.transform).transform;
            h.deckTransform.localPosition = new Vector3(700, 0, 0);
            h.canvasObj = canvas.gameObject;
        });

        panelManager.panelParent = UI("Panels", canvas).transform;

        Transform buffTip = UI("BuffTooltip", canvas).transform;
        Add<BuffTooltipController>(buffTip.gameObject, b =>
        {
            b.bgImage = Add<Image>(buffTip.gameObject);
            b.nameText = Txt("nameText", buffTip);
            b.descText = Txt("descText", buffTip);
        });

        Transform tip = UI("Tooltip", canvas, 300, 150).transform;
        Add<TooltipManager>(tip.gameObject, t =>
        {
            t.tooltipRect = (RectTransform)tip;
            t.titleText = Tmp("titleText", tip);
            t.descText = Tmp("descText", tip);
            t.costText = Tmp("costText", tip);
        });

        GameObject player = Template("NetworkPlayer");
        Add<NetworkObject>(player);
        Add<NetworkPlayer>(player);
        NetworkRoot<HeroSelectionManager>(h => { h.networkPlayerPrefab = player; h.selectionTime = 30f; });
        NetworkRoot<GameStartManager>(g => g.cardsToDeal = 5);
        NetworkRoot<SharedDeckManager>();
        NetworkRoot<TurnManager>();
        NetworkRoot<BuffManager>();
    }

    private static GameObject CardPrefab()
    {
        GameObject card = Template("Card", 100, 140);
        Add<CanvasGroup>(card);
        Image face = Add<Image>(card);
        Image back = Img("Back", card.transform);
        back.gameObject.SetActive(false);
        CardDisplay display = Add<CardDisplay>(card, d => { d.cardImage = face; d.Back = back; });
        Add<CardInteraction>(card, i => i.display = display);
        Add<CardHover>(card);
        Add<LayoutElement>(card);
        Add<Outline>(card).enabled = false;
        return card;
    }

    private static PanelManager.PanelEntry[] PanelEntries()
    {
        var entries = new List<PanelManager.PanelEntry>();
        Transform Panel(string name)
        {
            GameObject p = Template(name, 1920, 1080);
            entries.Add(new PanelManager.PanelEntry { panelName = name, prefab = p });
            return p.transform;
        }

        Transform heroSelect = Panel("HeroSelectPanel");
        Add<HeroSelectPanelController>(heroSelect.gameObject, h =>
        {
            h.timerText = Txt("timerText", heroSelect);
            h.heroListParent = UI("heroListParent", heroSelect, 1400, 300).transform;
            foreach (CharacterData hero in GameData.Heroes)
            {
                GameObject entry = UI(hero.characterName, h.heroListParent, 180, 260);
                Image portrait = Add<Image>(entry);
                portrait.sprite = hero.characterIcon;
                CombatUnit unit = Add<CombatUnit>(entry, u => { u.data = hero; u.myImage = portrait; });
                Add<CharacterUnitInteraction>(entry, c => c.combatUnit = unit);
                Add<Outline>(entry).enabled = false;
            }
            h.confirmButton = Btn("confirmButton", heroSelect, "Confirm");
            h.cancelButton = Btn("cancelButton", heroSelect, "Cancel");
        });

        Transform turnDisplay = Panel("TurnDisplayPanel");
        Add<TurnDisplayPanelController>(turnDisplay.gameObject, t => t.timerText = Txt("timerText", turnDisplay));

        Transform tooltip = Panel("TooltipPanel");
        Add<CharacterTooltipController>(tooltip.gameObject, c =>
        {
            c.mainPanel = tooltip.gameObject;
            c.blocker = Btn("Blocker", tooltip, null).gameObject;
            c.roleIcon = Img("roleIcon", tooltip);
            c.roleNameText = Txt("roleNameText", tooltip);
            c.skillSlots = new SkillSlot[3];
            for (int i = 0; i < 3; i++)
            {
                Transform slot = UI("SkillSlot" + (i + 1), tooltip).transform;
                c.skillSlots[i] = Add<SkillSlot>(slot.gameObject, s =>
                {
                    s.skillIcon = Img("skillIcon", slot);
                    s.skillName = Txt("skillName", slot);
                });
            }
        });

        Transform skill = Panel("SkillPanel");
        Add<SkillPanel>(skill.gameObject, s =>
        {
            s.iconImage = Img("iconImage", skill);
            s.nameText = Txt("nameText", skill);
            s.descText = Txt("descText", skill);
            s.costText = Txt("costText", skill);
            s.cooldownText = Txt("cooldownText", skill);
        });

        Transform info = Panel("InfoPanel");
        Add<InfoPanelController>(info.gameObject, p =>
        {
            p.cardIcon = Img("cardIcon", info);
            p.nameText = Txt("nameText", info);
            p.descText = Txt("descText", info);
            p.healText = Txt("healText", info);
            p.costText = Txt("costText", info);
            p.defText = Txt("defText", info);
            p.atkContainer = UI("atkContainer", info).transform;
            p.atkBallTemplate = UI("atkBall", p.atkContainer);
            Add<Image>(p.atkBallTemplate);
            Txt("atkValue", p.atkBallTemplate.transform);
        });

        Transform result = Panel("CombatResultPanel");
        Add<CombatResultPanel>(result.gameObject, r =>
        {
            Transform root = UI("panelRoot", result).transform;
            r.panelRoot = root.gameObject;
            for (int i = 0; i < 4; i++)
            {
                Transform p = UI("P" + (i + 1), root).transform;
                var s = new PlayerResultSection { root = p.gameObject, heroImage = Img("heroImage", p), titleText = Txt("titleText", p) };
                (s.physicalSlider, s.physicalText) = Stat(p, "physical");
                (s.magicSlider, s.magicText) = Stat(p, "magic");
                (s.realSlider, s.realText) = Stat(p, "real");
                (s.takenSlider, s.takenText) = Stat(p, "taken");
                (s.healingSlider, s.healingText) = Stat(p, "healing");
                (s.shieldSlider, s.shieldText) = Stat(p, "shield");
                r.playerSections[i] = s;
            }
            r.returnLobbyButton = Btn("returnLobbyButton", result, "Return to lobby");
            r.closeButton = Btn("closeButton", result, "Close");
        });

        Transform setting = Panel("SettingPanel");
        Add<SettingPanelController>(setting.gameObject, s =>
        {
            s.autoSkipDelay = 0;
            s.autoSkipSlider = Sld("autoSkipSlider", setting);
            s.autoSkipSlider.maxValue = 10;
            s.autoSkipText = Txt("autoSkipText", setting);
        });

        return entries.ToArray();
    }

    // ------------------------------------------------------------------ helpers

    /// <summary>A scene root, built inactive and switched on once the whole scene is laid out.</summary>
    private static GameObject Root(string name, bool activate = true)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (activate) roots.Add(go);
        return go;
    }

    /// <summary>The screen-sized UI root.</summary>
    private static Transform Canvas()
    {
        GameObject canvas = Root("Canvas");
        Add<Canvas>(canvas);
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920, 1080);
        return canvas.transform;
    }

    private static void NetworkRoot<T>(System.Action<T> init = null) where T : NetworkBehaviour
    {
        GameObject go = Root(typeof(T).Name);
        Add<NetworkObject>(go);
        Add(go, init);
    }

    /// <summary>An active template under the scene's inactive prefab holder.</summary>
    private static GameObject Template(string name, float w = 100, float h = 100) => UI(name, prefabs, w, h);

    private static T Add<T>(GameObject go, System.Action<T> init = null) where T : Component
    {
        T c = go.AddComponent<T>();
        init?.Invoke(c);
        return c;
    }

    private static GameObject Obj(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    private static GameObject UI(string name, Transform parent, float w = 100, float h = 100)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(w, h);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    private static Image Img(string name, Transform parent, float w = 100, float h = 100) => Add<Image>(UI(name, parent, w, h));

    private static Text Txt(string name, Transform parent, string text = "") => Add<Text>(UI(name, parent), t => t.text = text);

    private static TextMeshProUGUI Tmp(string name, Transform parent, string text = "") =>
        Add<TextMeshProUGUI>(UI(name, parent), t => t.text = text);

    private static TMP_InputField TmpInput(string name, Transform parent, string text) =>
        Add<TMP_InputField>(UI(name, parent), f => f.text = text);

    private static Slider Sld(string name, Transform parent) => Add<Slider>(UI(name, parent));

    /// <summary>A button with a legacy Text label (no label when label is null).</summary>
    private static Button Btn(string name, Transform parent, string label)
    {
        GameObject go = UI(name, parent);
        Add<Image>(go);
        Button b = Add<Button>(go);
        if (label != null) Txt("Text", go.transform, label);
        return b;
    }

    private static Transform Grid(string name, Transform parent, float w, float h)
    {
        GameObject go = UI(name, parent, w, h);
        Add<GridLayoutGroup>(go);
        return go.transform;
    }

    private static void StatTexts(Transform parent, out Text atk, out Text def, out Text ap, out Text mdef)
    {
        atk = Txt("atkText", parent);
        def = Txt("defText", parent);
        ap = Txt("apText", parent);
        mdef = Txt("mdefText", parent);
    }

    private static (Slider, Text) Stat(Transform parent, string key) => (Sld(key + "Slider", parent), Txt(key + "Text", parent));
}
