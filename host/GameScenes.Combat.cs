// The combat part of the ship scene: the battlefield, the combat managers and the combat UI.
// CombatManager and CombatUIManager find these objects by name (CombatCamera, BattlefieldCamera,
// BattlefieldFXCamera, CombatUICanvas and its children) and by type (Battlefield, TurnOrderPanel);
// the panels instantiate the prefabs made here (hand panel, card, turn-order element, popup).
// ComicSceneDirector plays each attack's comic scene on the two comic panels of the canvas.
using Derelicts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameScenes
{
    /// <summary>
    /// Builds the combat objects inactive and returns their roots; BuildShip activates them with
    /// the rest of the ship scene.
    /// </summary>
    private static GameObject[] BuildCombat()
    {
        var battlefield = Root("Battlefield");
        var field = battlefield.AddComponent<Battlefield>();
        field.origin = new Vector2(-6f, 0f);
        field.lineSize = new Vector2(2f, 3f);

        var combatCamera = Root("CombatCamera");
        combatCamera.AddComponent<Camera>();
        combatCamera.AddComponent<AudioListener>();
        var battlefieldCamera = Root("BattlefieldCamera");
        battlefieldCamera.AddComponent<Camera>();
        var fxCamera = Root("BattlefieldFXCamera");
        fxCamera.AddComponent<Camera>();

        var combatManager = Root("CombatManager");
        combatManager.AddComponent<CombatManager>().unitCoverPrefab = BuildCoverPrefab();

        var textPopup = BuildTextPopupPrefab();
        var detailsPopup = BuildDetailsPanelPrefab();
        var pool = Root("ObjectPool");
        var comicText = BuildComicPanelTextPrefab();
        // The shading a comic panel puts behind its defenders (ComicPanel.SetGradientPosition).
        var gradient = AssetFiles.NewPrefab("GradientOverlay");
        gradient.AddComponent<SpriteRenderer>();
        pool.AddComponent<ObjectPool>().poolInfo = new[]
        {
            new ObjectPool.PoolInfo { prefab = textPopup, preload = 0 },
            new ObjectPool.PoolInfo { prefab = comicText, preload = 0 },
            new ObjectPool.PoolInfo { prefab = detailsPopup, preload = 0 },
        };

        var animations = Root("AnimationManager");
        animations.AddComponent<AnimationManager>();
        var canvas = BuildCombatCanvas();

        // GameSceneManager takes the scene's color manager when the scenes are loaded; a comic
        // panel hands it each unit camera it makes (no color theme without a color correction).
        var colors = Root("SceneColorManager");
        colors.AddComponent<SceneColorManager>();

        // The effect manager beside the director: PanelSlideComplete plays the scene's sounds
        // through it, and it places the effects that the database's comic panel effects name.
        var comics = Root("ComicSceneDirector");
        comics.AddComponent<ComicPanelEffectManager>();
        var director = comics.AddComponent<ComicSceneDirector>();
        director.attackerPanel = BuildComicPanel("AttackerComicPanel", canvas, comicText, gradient);
        director.defenderPanel = BuildComicPanel("DefenderComicPanel", canvas, comicText, gradient);

        var uiManager = Root("CombatUIManager");
        var ui = uiManager.AddComponent<CombatUIManager>();
        ui.textPopupPrefab = textPopup;
        ui.detailsPanelPrefab = detailsPopup;
        ui.characterPopupPrefab = BuildCharacterPopupPrefab();
        ui.listBoxPrefab = BuildListBoxPrefab();
        uiManager.AddComponent<UnitIndicator>();
        Child("UnitStatus", uiManager);
        var selectors = Child("TargetSelectors", uiManager);
        var indicator = AssetFiles.NewPrefab("TargetIndicator");
        indicator.AddComponent<SpriteRenderer>().color = Color.white;
        var unitSelector = Child("UnitSelector", selectors);
        unitSelector.AddComponent<UnitTargetSelector>().unitIndicatorPrefab = indicator;
        var multiSelector = Child("MultiUnitSelector", selectors);
        multiSelector.AddComponent<MultiUnitTargetSelector>().unitIndicatorPrefab = indicator;

        return new[] { battlefield, combatCamera, battlefieldCamera, fxCamera, pool, animations, colors, comics, canvas, combatManager, uiManager };
    }

    private static GameObject BuildCombatCanvas()
    {
        var canvas = BaseCanvas("CombatUICanvas");
        canvas.AddComponent<CanvasGroup>();
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920f, 1080f);

        var cardPrefab = BuildCardPrefab();

        var cardSelector = Child("CardSelector", canvas);
        Child("OkButton", cardSelector).AddComponent<Button>();
        var selectorHand = Child("HandPanel", cardSelector);
        selectorHand.AddComponent<CanvasGroup>();
        var selectorHandPanel = selectorHand.AddComponent<HandPanel>();
        selectorHandPanel.cardPrefab = cardPrefab;
        selectorHandPanel.panelHeight = 280f;
        selectorHandPanel.cardTipPanelPrefab = BuildCardTipPanelPrefab();
        var selectorPanel = cardSelector.AddComponent<CardSelectorPanel>();
        selectorPanel.handPanel = selectorHandPanel;
        cardSelector.SetActive(false);

        Child("CardPrompt", canvas).AddComponent<TextMeshProUGUI>();
        Child("StatusText", canvas).AddComponent<TextMeshProUGUI>();

        var energy = Child("EnergyDisplay", canvas);
        var energyDisplay = energy.AddComponent<EnergyDisplay>();
        energyDisplay.text = Child("Text", energy).AddComponent<TextMeshProUGUI>();
        energyDisplay.energyBar = Child("Bar", energy).AddComponent<Image>();

        var queued = Child("QueuedCardsPanel", canvas);
        ((RectTransform)queued.transform).sizeDelta = new Vector2(600f, 200f);
        queued.AddComponent<QueuedCardsPanel>().cardPanelPrefab = cardPrefab;

        var retreat = Child("RetreatButton", canvas).AddComponent<Button>();
        retreat.interactable = false;

        var turnOrder = Child("TurnOrderPanel", canvas);
        var turnOrderRect = (RectTransform)turnOrder.transform;
        turnOrderRect.sizeDelta = new Vector2(1920f, 300f);
        // Along the bottom of the screen; its portraits and hand are laid out from its left edge.
        turnOrderRect.anchorMin = turnOrderRect.anchorMax = turnOrderRect.pivot = Vector2.zero;
        turnOrder.AddComponent<CanvasGroup>();
        var panel = turnOrder.AddComponent<TurnOrderPanel>();
        panel.elementPrefab = BuildTurnOrderElementPrefab();
        panel.handPanelPrefab = BuildHandPanelPrefab(cardPrefab);
        var roundIndicator = AssetFiles.NewPrefab("RoundIndicator");
        var roundRect = roundIndicator.AddComponent<RectTransform>();
        roundRect.sizeDelta = new Vector2(40f, 100f);
        roundRect.anchorMin = roundRect.anchorMax = roundRect.pivot = Vector2.zero;
        panel.roundIndicatorPrefab = roundIndicator;
        panel.normalPortraitSize = new Vector2(80f, 100f);
        panel.expandedPortraitSize = new Vector2(120f, 150f);
        panel.bigSpacing = 20f;
        panel.mediumSpacing = 10f;
        panel.smallSpacing = 5f;
        panel.cardHeight = 280f;
        return canvas;
    }

    /// <summary>
    /// A card in a hand: its button plays it, the texts show its name, description, source and
    /// value, one frame sprite per card type.
    /// </summary>
    private static GameObject BuildCardPrefab()
    {
        var card = AssetFiles.NewPrefab("CardPanel");
        var rect = card.AddComponent<RectTransform>();
        rect.sizeDelta = CardPanel.defaultSize;
        // Placed by its bottom centre from its hand's bottom left corner (HandPanel.LayoutCards).
        rect.anchorMin = rect.anchorMax = Vector2.zero;
        rect.pivot = new Vector2(0.5f, 0f);
        card.AddComponent<CanvasGroup>();
        card.AddComponent<Button>();
        var panel = card.AddComponent<CardPanel>();
        panel.frame = PrefabChild("Frame", card).AddComponent<Image>();
        panel.symbol = PrefabChild("Symbol", card).AddComponent<Image>();
        panel.value = PrefabChild("Value", card).AddComponent<TextMeshProUGUI>();
        panel.title = PrefabChild("Title", card).AddComponent<TextMeshProUGUI>();
        panel.description = PrefabChild("Description", card).AddComponent<TextMeshProUGUI>();
        panel.source = PrefabChild("Source", card).AddComponent<TextMeshProUGUI>();
        panel.statusIcons = new Image[0];
        panel.cardFrames = new Sprite[System.Enum.GetValues(typeof(CardType)).Length];
        panel.popupScale = CardPanel.defaultPopupScale;
        return card;
    }

    /// <summary>
    /// The acting unit's hand, with the boost (draw card) and end turn buttons beside it.
    /// </summary>
    private static GameObject BuildHandPanelPrefab(GameObject cardPrefab)
    {
        var turnButtons = AssetFiles.NewPrefab("TurnButtons");
        var turnButtonsRect = turnButtons.AddComponent<RectTransform>();
        turnButtonsRect.sizeDelta = new Vector2(160f, 280f);
        // Placed by its bottom centre from the hand's bottom left, right of the cards (HandPanel.LayoutCards).
        turnButtonsRect.anchorMin = turnButtonsRect.anchorMax = Vector2.zero;
        turnButtonsRect.pivot = new Vector2(0.5f, 0f);
        var draw = PrefabChild("DrawCardButton", turnButtons);
        draw.AddComponent<Button>();
        PrefabChild("Text", draw).AddComponent<TextMeshProUGUI>();
        var endTurn = PrefabChild("EndTurnButton", turnButtons);
        // Usable only during a player unit's turn (PlayerUnitController.StartTurn enables it).
        endTurn.AddComponent<Button>().interactable = false;
        PrefabChild("Text", endTurn).AddComponent<TextMeshProUGUI>().text = "End Turn";

        var hand = AssetFiles.NewPrefab("HandPanel");
        // Its width grows from the turn-order panel's left edge (TurnOrderPanel.Layout).
        var handRect = hand.AddComponent<RectTransform>();
        handRect.anchorMin = handRect.anchorMax = handRect.pivot = Vector2.zero;
        hand.AddComponent<CanvasGroup>();
        var panel = hand.AddComponent<HandPanel>();
        panel.turnButtonsPrefab = turnButtons;
        panel.cardPrefab = cardPrefab;
        panel.spacing = 10f;
        panel.cardTipDelay = 0.5f;
        panel.cardTipPanelPrefab = BuildCardTipPanelPrefab();
        return hand;
    }

    /// <summary>
    /// The tip box beside a zoomed card that is disabled or has tip tags (HandPanel.ShowTip).
    /// </summary>
    private static GameObject BuildCardTipPanelPrefab()
    {
        var tip = AssetFiles.NewPrefab("CardTipPanel");
        var rect = tip.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(300f, 200f);
        // Placed on the canvas from the screen's bottom left by its top left corner, level with
        // the top of the zoomed card (HandPanel.ShowTip).
        rect.anchorMin = rect.anchorMax = Vector2.zero;
        rect.pivot = new Vector2(0f, 1f);
        tip.AddComponent<CanvasGroup>();
        tip.AddComponent<CardTipPanel>().text = PrefabChild("Text", tip).AddComponent<TextMeshProUGUI>();
        return tip;
    }

    private static GameObject BuildTurnOrderElementPrefab()
    {
        var element = AssetFiles.NewPrefab("TurnOrderElement");
        var rect = element.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(120f, 150f);
        // Placed by TurnOrderPanel.Layout from the panel's bottom left, right of the hand.
        rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero;
        element.AddComponent<Button>();
        var turnOrder = element.AddComponent<TurnOrderElement>();
        PrefabChild("Portrait", element).AddComponent<Image>();
        PrefabChild("UnitName", element).AddComponent<TextMeshProUGUI>();
        PrefabChild("UnitArrow", element).AddComponent<Image>();
        turnOrder.initiativeFrame = PrefabChild("InitiativeFrame", element).AddComponent<Image>();
        turnOrder.initiativeText = PrefabChild("InitiativeText", element).AddComponent<TextMeshProUGUI>();
        turnOrder.activeColor = Color.white;
        turnOrder.inactiveColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        return element;
    }

    /// <summary>
    /// The floating text over a unit (damage numbers, MISS, Stun ...), taken from the object pool.
    /// </summary>
    private static GameObject BuildTextPopupPrefab()
    {
        var popup = AssetFiles.NewPrefab("TextPopup");
        popup.AddComponent<RectTransform>();
        popup.AddComponent<TextMeshProUGUI>();
        var text = popup.AddComponent<TextPopup>();
        text.floatHeight = 60f;
        text.floatDuration = 1f;
        return popup;
    }

    /// <summary>
    /// The popup beside a unit under the target selector (hit chance, expected damage).
    /// </summary>
    private static GameObject BuildDetailsPanelPrefab()
    {
        var popup = AssetFiles.NewPrefab("DetailsPopup");
        popup.AddComponent<RectTransform>().sizeDelta = new Vector2(300f, 120f);
        popup.AddComponent<CanvasGroup>();
        var panel = popup.AddComponent<DetailsPanel>();
        panel.title = PrefabChild("Title", popup).AddComponent<TextMeshProUGUI>();
        panel.details = PrefabChild("Details", popup).AddComponent<TextMeshProUGUI>();
        return popup;
    }

    /// <summary>
    /// The sheet of a unit that its turn-order portrait opens (CombatUIManager.ToggleCharacterInfo):
    /// the unit's info and its effects and modifiers.
    /// </summary>
    private static GameObject BuildCharacterPopupPrefab()
    {
        var popup = AssetFiles.NewPrefab("CharacterCombatPopup");
        popup.AddComponent<RectTransform>().sizeDelta = new Vector2(400f, 400f);
        popup.AddComponent<CanvasGroup>();
        var characterPopup = popup.AddComponent<CharacterCombatPopup>();
        var info = PrefabChild("InfoPanel", popup);
        var infoPanel = info.AddComponent<CharacterInfoPanel>();
        infoPanel.portrait = PrefabChild("Portrait", info).AddComponent<Image>();
        infoPanel.characterName = PrefabChild("Name", info).AddComponent<TextMeshProUGUI>();
        infoPanel.nickname = PrefabChild("Nickname", info).AddComponent<TextMeshProUGUI>();
        infoPanel.characterClass = PrefabChild("Class", info).AddComponent<TextMeshProUGUI>();
        infoPanel.level = PrefabChild("Level", info).AddComponent<TextMeshProUGUI>();
        infoPanel.xpBar = PrefabChild("XPBar", info).AddComponent<Image>();
        infoPanel.health = PrefabChild("Health", info).AddComponent<TextMeshProUGUI>();
        infoPanel.shields = PrefabChild("Shields", info).AddComponent<TextMeshProUGUI>();
        characterPopup.infoPanel = infoPanel;
        characterPopup.effectsText = PrefabChild("Effects", popup).AddComponent<TextMeshProUGUI>();
        return popup;
    }

    /// <summary>
    /// The list a card script offers (CombatUI.ShowListBox): its title in a box, one button per
    /// entry under the content with its label as first child, faded in and out by its PanelFader.
    /// </summary>
    private static GameObject BuildListBoxPrefab()
    {
        var box = AssetFiles.NewPrefab("ListBox");
        box.AddComponent<RectTransform>().sizeDelta = new Vector2(400f, 300f);
        box.AddComponent<CanvasGroup>();
        box.AddComponent<PanelFader>();
        var listBox = box.AddComponent<ListBox>();
        listBox.title = PrefabChild("Text", PrefabChild("Title", box)).AddComponent<TextMeshProUGUI>();
        listBox.content = PrefabChild("Content", box).transform;
        var button = AssetFiles.NewPrefab("ListBoxButton");
        button.AddComponent<RectTransform>().sizeDelta = new Vector2(360f, 40f);
        button.AddComponent<Button>();
        PrefabChild("Text", button).AddComponent<TextMeshProUGUI>();
        listBox.buttonPrefab = button;
        return box;
    }

    /// <summary>
    /// The cover a card script raises in front of a unit (CombatManager.CreateCover): its sprite
    /// and the bar of its own health.
    /// </summary>
    private static GameObject BuildCoverPrefab()
    {
        var cover = AssetFiles.NewPrefab("UnitCover");
        cover.AddComponent<SpriteRenderer>();
        var unitCover = cover.AddComponent<UnitCover>();
        unitCover.healthBar = PrefabChild("HealthBar", cover).AddComponent<Image>();
        return cover;
    }

    /// <summary>
    /// A comic panel on the combat canvas, waiting off screen (it reads its width in Awake, so it
    /// starts active; Hide deactivates it after its first scene). Its attack and result labels sit
    /// in boxes that SetLabels shows, hides and turns; its cameras are made for each scene from
    /// the camera prefab.
    /// </summary>
    private static ComicPanel BuildComicPanel(string name, GameObject canvas, GameObject resultText, GameObject gradientOverlay)
    {
        var go = Child(name, canvas);
        var rt = (RectTransform)go.transform;
        rt.sizeDelta = new Vector2(880f, 1000f);
        rt.anchoredPosition = new Vector2(-1920f, 40f);
        var panel = go.AddComponent<ComicPanel>();
        panel.attackLabel = Child("Text", Child("AttackLabel", go)).AddComponent<TextMeshProUGUI>();
        panel.resultLabel = Child("Text", Child("ResultLabel", go)).AddComponent<TextMeshProUGUI>();
        panel.backgroundCameraPrefab = BuildComicPanelCameraPrefab("ComicPanelBackgroundCamera");
        panel.unitCameraPrefab = BuildComicPanelCameraPrefab("ComicPanelUnitCamera");
        panel.resultTextPrefab = resultText;
        panel.gradientOverlayPrefab = gradientOverlay;
        var animations = ScriptableObject.CreateInstance<UnitAnimations>();
        animations.dodgeMelee = animations.dodgeRanged = animations.dodgeArea = new[] { "Dodge" };
        animations.blockMelee = animations.blockRanged = animations.blockArea = new[] { "Block" };
        animations.damagedMelee = animations.damagedRanged = animations.damagedArea = new[] { "Hit" };
        animations.deathMelee = animations.deathRanged = animations.deathArea = new[] { "Death" };
        panel.defenderAnimations = animations;
        panel.cameraDistance = 10f;
        panel.multipleUnitsCameraAngle = 20f;
        panel.multipleUnitsCameraDistance = 14f;
        panel.unitCircleRadius = 1.5f;
        panel.unitOffsetRadius = 0.3f;
        panel.minRotation = 1f;
        panel.maxRotation = 3f;
        panel.panelSlideDuration = 0.3f;
        panel.panelSlideEase = DG.Tweening.Ease.OutQuad;
        panel.animationDuration = 1.5f;
        panel.moveMinX = 0.2f;
        panel.moveMaxX = 0.5f;
        panel.moveMinY = -0.1f;
        panel.moveMaxY = 0.1f;
        panel.rotationOffsetMin = -2f;
        panel.rotationOffsetMax = 2f;
        panel.zoomOffsetMin = -0.3f;
        panel.zoomOffsetMax = -0.1f;
        panel.resultPopupStartDelay = 0.3f;
        panel.resultDamageTypeSeparation = 0.5f;
        panel.resultPopupOffsetXRange = new Vector2(-0.6f, 0.6f);
        panel.resultPopupOffsetXDeadzone = 0.2f;
        panel.resultPopupOffsetYRange = new Vector2(0f, 0.4f);
        panel.resultPopupInterval = 0.2f;
        return panel;
    }

    /// <summary>
    /// A panel camera: ComicPanelCamera keeps the camera's viewport on its panel and moves it.
    /// </summary>
    private static GameObject BuildComicPanelCameraPrefab(string name)
    {
        var camera = AssetFiles.NewPrefab(name);
        var cam = camera.AddComponent<Camera>();
        cam.orthographicSize = 3f;
        cam.fieldOfView = 30f;
        camera.AddComponent<ComicPanelCamera>().borderWidth = 8f;
        return camera;
    }

    /// <summary>
    /// A number or word over a unit's head in a comic panel (damage, EVADED, STUN ...), taken
    /// from the object pool.
    /// </summary>
    private static GameObject BuildComicPanelTextPrefab()
    {
        var popup = AssetFiles.NewPrefab("ComicPanelText");
        popup.AddComponent<TextMeshPro>();
        var text = popup.AddComponent<ComicPanelText>();
        text.offsetMultiplierRange = new Vector2(1f, 1.5f);
        text.moveDuration = 0.8f;
        text.fadeDelay = 0.6f;
        text.fadeDuration = 0.4f;
        text.normalSize = 6f;
        text.largeSize = 9f;
        return popup;
    }

    private static GameObject PrefabChild(string name, GameObject parent)
    {
        var go = AssetFiles.NewPrefab(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
