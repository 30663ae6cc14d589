// The station scene (GameSceneManager.BaseSceneIndex): the base's screens and their managers.
// BaseUIManager sits on the "BaseUI" canvas with the children its Awake finds ("ScannerButton",
// "MenuButton") and the room buttons the player clicks (ship, governor, bar, shop, medical); the
// crew overlay (CrewUI with its character, skills, ability, equipment, inventory, hand and details
// panels) is on its own canvas, "CrewUICanvas". Prefabs the screens instantiate (cards, slots,
// list buttons, the confirm dialog, the specialisation picker) are made in code as prefab assets.
using Derelicts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameScenes
{
    /// <summary>
    /// The station scene's reference size in pixels. BaseCanvas gives both canvases this size and
    /// centres them at half of it (960, 540). BaseFadedPanel makes each full-screen station screen
    /// the same 1920 by 1080.
    /// </summary>
    private static readonly Vector2 BaseScreenSize = new Vector2(1920f, 1080f);

    /// <summary>
    /// Builds the whole station scene in one pass. The crew canvas comes first so its object can be
    /// handed to the BaseUIManager. The screens come after the manager so each can be stored in one
    /// of its fields. The camera and both canvases go to Activate only at the end, once every child
    /// and prefab is in place.
    /// </summary>
    private static void BuildBase()
    {
        var camera = Root("UICamera");
        camera.AddComponent<Camera>();

        var crewCanvas = BaseCanvas("CrewUICanvas");
        BuildCrewUI(crewCanvas);

        var canvas = BaseCanvas("BaseUI");
        // The manager is added before the room buttons because their click handlers (OnShipButton
        // and the rest) are methods of this instance.
        var manager = canvas.AddComponent<BaseUIManager>();
        manager.crewUICanvas = crewCanvas;

        MenuButton("ScannerButton", canvas, () => { });
        MenuButton("MenuButton", canvas, () => { });
        MenuButton("ShipButton", canvas, manager.OnShipButton);
        MenuButton("GovernorButton", canvas, manager.OnGovernorButton);
        MenuButton("BarButton", canvas, manager.OnBarButton);
        MenuButton("ShopButton", canvas, manager.OnShopButton);
        MenuButton("MedicalButton", canvas, manager.OnMedicalButton);

        // The scanner's CanvasGroup and its four buttons are stored on the manager, so the scanner
        // is reached through these fields.
        var scanner = Child("Scanner", canvas);
        manager.scannerCanvasGroup = scanner.AddComponent<CanvasGroup>();
        manager.crewButton = MenuButton("CrewButton", scanner, () => { });
        manager.inventoryButton = MenuButton("InventoryButton", scanner, () => { });
        manager.questLogButton = BaseToggleButton("QuestLogButton", scanner);
        manager.closeScannerButton = MenuButton("CloseButton", scanner, () => { });

        // The starmap title gets a CanvasGroup of its own, but only its GameObject is kept on the
        // manager.
        manager.starmapTitle = Child("StarmapTitle", canvas);
        manager.starmapTitle.AddComponent<CanvasGroup>();

        // Each screen builder returns the component the manager keeps. The manager's fields
        // therefore point at screen components, not at their GameObjects.
        manager.starmapScreen = BuildStarmapScreen(canvas);
        // The governor's office has no builder of its own. It is a faded panel with
        // GovernorOfficeScreen, given the intro conversation name and then deactivated here,
        // unlike the screens built just below it.
        manager.governorScreen = BaseFadedPanel("GovernorOffice", canvas).AddComponent<GovernorOfficeScreen>();
        manager.governorScreen.introConversation = "Governor Intro";
        manager.governorScreen.gameObject.SetActive(false);
        manager.barScreen = BuildBarScreen(canvas);
        manager.shopScreen = BuildShopScreen(canvas);
        manager.medicalScreen = BuildMedicalScreen(canvas);
        manager.questLogPanel = BuildQuestLog(canvas);
        manager.pauseMenu = BuildPauseMenu(canvas);

        Activate(camera, crewCanvas, canvas);
    }

    // ---- station screens ---------------------------------------------------------------------

    private static StarmapScreen BuildStarmapScreen(GameObject canvas)
    {
        // The map area is 800 by 800 inside the 1920 by 1080 panel. The ship texts and the launch
        // button are siblings of it, not children.
        var screenObject = BaseFadedPanel("StarmapScreen", canvas);
        var screen = screenObject.AddComponent<StarmapScreen>();
        screen.mapArea = BaseRect(Child("MapArea", screenObject), 800f, 800f);

        // The ship marker prefab has Image, Button and ToggleButton on its root and a
        // TextMeshProUGUI on its "Label" child. It has the same shape as the quest button and
        // settings group button prefabs.
        var shipButton = BasePrefab("ShipMarker");
        shipButton.AddComponent<Image>();
        shipButton.AddComponent<Button>();
        shipButton.AddComponent<ToggleButton>();
        BasePrefabChild("Label", shipButton).AddComponent<TextMeshProUGUI>();
        screen.shipButtonPrefab = shipButton;

        screen.shipNameText = BaseText("ShipName", screenObject);
        screen.registryText = BaseText("Registry", screenObject);
        screen.massText = BaseText("Mass", screenObject);
        screen.distanceText = BaseText("Distance", screenObject);
        screen.travelPriceText = BaseText("TravelPrice", screenObject);
        screen.questsText = BaseText("Quests", screenObject);
        screen.launchButton = MenuButton("LaunchButton", screenObject, () => { });
        return screen;
    }

    /// <summary>
    /// Builds the bar from a full-screen faded panel. It holds a credits display, a close button
    /// wired to BarScreen.OnCloseButton, the contracts panel and the mercenary board, all as
    /// children of the same screen.
    /// </summary>
    private static BarScreen BuildBarScreen(GameObject canvas)
    {
        var screenObject = BaseFadedPanel("BarScreen", canvas);
        var bar = screenObject.AddComponent<BarScreen>();
        bar.creditsDisplay = BaseCreditsDisplay(screenObject);
        MenuButton("CloseButton", screenObject, bar.OnCloseButton);

        var contractsObject = Child("ContractsPanel", screenObject);
        var contracts = contractsObject.AddComponent<ContractsPanel>();
        // The list background is 400 by 600 and its layout 360 by 560, so the layout is 40 pixels
        // narrower and 40 pixels shorter than the background around it.
        var listBackground = BaseRect(Child("ContractList", contractsObject), 400f, 600f);
        contracts.contractListLayout = BaseRect(Child("Layout", listBackground.gameObject), 360f, 560f);
        // The same empty "Flex" child also goes under both layouts of the settings panel.
        Child("Flex", contracts.contractListLayout.gameObject);
        contracts.detailsPanel = BaseRect(Child("Details", contractsObject), 600f, 600f);
        contracts.title = BaseText("Title", contracts.detailsPanel.gameObject);
        contracts.details = BaseText("Text", contracts.detailsPanel.gameObject);
        contracts.payment = BaseText("Payment", contracts.detailsPanel.gameObject);
        // The accept button's click goes straight to ContractsPanel.OnAcceptButton. Its "Label"
        // text is a child of the button and is not stored on the panel.
        contracts.acceptButton = MenuButton("AcceptButton", contracts.detailsPanel.gameObject, contracts.OnAcceptButton);
        BaseText("Label", contracts.acceptButton.gameObject);
        // The details panel and the status panel each have a child called "Text". They differ only
        // by parent, so a search by that name must start from the right object.
        contracts.statusPanel = Child("Status", contracts.detailsPanel.gameObject);
        contracts.statusText = BaseText("Text", contracts.statusPanel);

        // The contract button prefab has Image, Button and ContractButton on its root.
        // ContractButton gets its title text and its border extension from two prefab children.
        var contractButton = BasePrefab("ContractButton");
        contractButton.AddComponent<Image>();
        contractButton.AddComponent<Button>();
        var contractButtonComponent = contractButton.AddComponent<ContractButton>();
        contractButtonComponent.titleText = BasePrefabChild("Title", contractButton).AddComponent<TextMeshProUGUI>();
        // This cast holds because BasePrefabChild builds through BasePrefab, which gives every
        // prefab object a RectTransform. On a plain Transform it would throw InvalidCastException.
        contractButtonComponent.borderExtension = (RectTransform)BasePrefabChild("BorderExtension", contractButton).transform;
        contracts.contractButtonPrefab = contractButton;
        bar.contractsPanel = contracts;

        bar.mercenariesPanel = BuildMercenaries(screenObject);
        return bar;
    }

    /// <summary>
    /// The mercenary board beside the contracts; the mercenary templates are the prefabs under
    /// Resources/UnitTemplates/Mercenaries.
    /// </summary>
    private static MercenariesPanel BuildMercenaries(GameObject parent)
    {
        var panelObject = Child("MercenariesPanel", parent);
        var panel = panelObject.AddComponent<MercenariesPanel>();
        // Resources.LoadAll loads every UnitTemplate at that path once, when the scene is built,
        // and stores the array on the panel. If nothing is found, the array is empty rather than
        // null.
        panel.mercenaries = Resources.LoadAll<UnitTemplate>("UnitTemplates/Mercenaries");
        // The hire animation and the wait after it are half a second each.
        panel.hireAnimationDuration = 0.5f;
        panel.waitAfterHireAnimation = 0.5f;

        // The splash prefab has a CanvasGroup on its root, and the word on its "Text" child is set
        // here when the prefab is built.
        var splash = BasePrefab("HiredSplash");
        splash.AddComponent<CanvasGroup>();
        BasePrefabChild("Text", splash).AddComponent<TextMeshProUGUI>().text = "HIRED";
        panel.hiredSplashPrefab = splash;

        var listObject = Child("MercenaryList", panelObject);
        var list = listObject.AddComponent<MercenaryListPanel>();
        // The layout is 400 by 120 and each grid cell 100 by 100. With the GridLayoutGroup's
        // default zero spacing and padding, four portraits fit in a row, and the 120-pixel height
        // holds only one row.
        list.layout = BaseRect(Child("Layout", listObject), 400f, 120f);
        var grid = list.layout.gameObject.AddComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(100f, 100f);
        var portraitButton = BasePrefab("MercenaryButton");
        var mercenaryButton = portraitButton.AddComponent<MercenaryButton>();
        // The "Frame" child carries both the Image stored as frame and a Button of its own,
        // besides the Button added on the root below. The frame colours are half grey when
        // unselected and white when selected.
        var frame = BasePrefabChild("Frame", portraitButton);
        mercenaryButton.frame = frame.AddComponent<Image>();
        frame.AddComponent<Button>();
        mercenaryButton.portrait = BasePrefabChild("Portrait", portraitButton).AddComponent<Image>();
        mercenaryButton.unselectedFrameColor = new Color(0.5f, 0.5f, 0.5f);
        mercenaryButton.selectedFrameColor = Color.white;
        // The list listens to the button on the slot's root.
        portraitButton.AddComponent<Button>();
        list.portraitButtonPrefab = portraitButton;
        panel.listPanel = list;

        // The details panel is a scene object, not a prefab, so its portrait and texts are built
        // with Child and BaseText.
        var detailsObject = Child("MercenaryDetails", panelObject);
        var details = detailsObject.AddComponent<MercenaryDetailsPanel>();
        details.portrait = Child("Portrait", detailsObject).AddComponent<Image>();
        details.characterName = BaseText("Name", detailsObject);
        details.nickname = BaseText("Nickname", detailsObject);
        details.characterClass = BaseText("Class", detailsObject);
        details.level = BaseText("Level", detailsObject);
        // The mercenary's stats use the same EquipmentStatsPanel as the crew character sheet, with
        // its text on a "Text" child.
        details.statsPanel = Child("Stats", detailsObject).AddComponent<EquipmentStatsPanel>();
        details.statsPanel.text = BaseText("Text", details.statsPanel.gameObject);
        details.payment = BaseText("Payment", detailsObject);
        details.signupFee = BaseText("SignupFee", detailsObject);
        // The hire button sits inside a frame whose Image is stored as hireButtonFrame. Its click
        // goes to MercenaryDetailsPanel.OnHireButton.
        var hireFrame = Child("HireButtonFrame", detailsObject);
        details.hireButtonFrame = hireFrame.AddComponent<Image>();
        MenuButton("HireButton", hireFrame, details.OnHireButton);
        panel.detailsPanel = details;
        return panel;
    }

    /// <summary>
    /// Builds the shop screen. It has credits, a close button wired to ShopScreen.OnCloseButton,
    /// buy and sell tabs as two ToggleButtons, the shared inventory grid, and a details panel with
    /// its own hand of cards.
    /// </summary>
    private static ShopScreen BuildShopScreen(GameObject canvas)
    {
        var screenObject = BaseFadedPanel("ShopScreen", canvas);
        var shop = screenObject.AddComponent<ShopScreen>();
        shop.creditsDisplay = BaseCreditsDisplay(screenObject);
        MenuButton("CloseButton", screenObject, shop.OnCloseButton);
        shop.buyTabButton = BaseToggleButton("BuyTab", screenObject);
        shop.sellTabButton = BaseToggleButton("SellTab", screenObject);
        shop.inventoryPanel = BaseInventoryPanel(screenObject);

        var detailsObject = Child("ShopDetails", screenObject);
        var details = detailsObject.AddComponent<ShopDetailsPanel>();
        details.itemName = BaseText("Name", detailsObject);
        details.itemDetails = BaseText("Details", detailsObject);
        // BaseHandPanel makes a new card prefab and a new tip prefab on each call. The shop's hand
        // therefore has prefabs of its own, separate from the two hands in the crew overlay.
        details.handPanel = BaseHandPanel("Cards", detailsObject);
        // The trade button's "Label" text is the only part of the button the details panel keeps.
        var tradeButton = MenuButton("TradeButton", detailsObject, () => { });
        details.buttonText = BaseText("Label", tradeButton.gameObject);
        shop.detailsPanel = details;
        return shop;
    }

    /// <summary>
    /// Builds the medical bay with a fixed set of patient rows. Each row's heal button calls
    /// MedicalScreen.OnHealButton with that row's index in patientRows.
    /// </summary>
    private static MedicalScreen BuildMedicalScreen(GameObject canvas)
    {
        var screenObject = BaseFadedPanel("MedicalScreen", canvas);
        var medical = screenObject.AddComponent<MedicalScreen>();
        medical.creditsDisplay = BaseCreditsDisplay(screenObject);
        MenuButton("CloseButton", screenObject, medical.OnCloseButton);
        // The array length alone sets how many rows exist; the loop bound and the row names follow
        // from it.
        medical.patientRows = new PatientRow[3];
        for (int i = 0; i < medical.patientRows.Length; i++)
        {
            // Rows are named from 1 (PatientRow1 to PatientRow3), while their indexes in
            // patientRows run from 0.
            var rowObject = Child("PatientRow" + (i + 1), screenObject);
            var row = rowObject.AddComponent<PatientRow>();
            row.portrait = Child("Portrait", rowObject).AddComponent<Image>();
            row.healthText = BaseText("Health", rowObject);
            // A fresh copy each iteration is needed because a C# for-loop variable is one variable
            // shared by every iteration. Lambdas capturing i would all read its final value, so
            // every heal button would call OnHealButton(3), one past the last row. With the copy,
            // the first row calls OnHealButton(0) and the third OnHealButton(2).
            int index = i;
            row.healButton = MenuButton("HealButton", rowObject, () => medical.OnHealButton(index));
            // The heal button's own CanvasGroup sits on the same object as the Button.
            row.healButton.gameObject.AddComponent<CanvasGroup>();
            row.healButtonText = BaseText("Label", row.healButton.gameObject);
            // Each row holds its own colours: green and red for text, and half grey for a dimmed
            // portrait.
            row.greenTextColor = Color.green;
            row.redTextColor = Color.red;
            row.dimmedPortraitColor = new Color(0.5f, 0.5f, 0.5f);
            medical.patientRows[i] = row;
        }
        return medical;
    }

    /// <summary>
    /// Unlike the station screens, the quest log is a plain child with no CanvasGroup or
    /// PanelFader, and it is not deactivated here.
    /// </summary>
    private static QuestLogPanel BuildQuestLog(GameObject canvas)
    {
        var panelObject = Child("QuestLogPanel", canvas);
        var questLog = panelObject.AddComponent<QuestLogPanel>();
        questLog.questListLayout = BaseRect(Child("QuestList", panelObject), 400f, 600f);
        questLog.title = BaseText("Title", panelObject);
        questLog.details = BaseText("Details", panelObject);
        // The quest button prefab uses the same Image, Button, ToggleButton and "Label" text
        // layout as the starmap's ship marker.
        var questButton = BasePrefab("QuestButton");
        questButton.AddComponent<Image>();
        questButton.AddComponent<Button>();
        questButton.AddComponent<ToggleButton>();
        BasePrefabChild("Label", questButton).AddComponent<TextMeshProUGUI>();
        questLog.questButtonPrefab = questButton;
        return questLog;
    }

    /// <summary>
    /// Builds the settings panel first, then the pause menu that holds it. Both are faded panels,
    /// and both are deactivated before this returns.
    /// </summary>
    private static PauseMenu BuildPauseMenu(GameObject canvas)
    {
        var settingsObject = BaseFadedPanel("GameSettingsPanel", canvas);
        var settings = settingsObject.AddComponent<GameSettingsPanel>();
        // An 800 by 80 strip for the group tabs and an 800 by 600 content area, each given an
        // empty "Flex" child.
        settings.groupButtonLayout = BaseRect(Child("Groups", settingsObject), 800f, 80f);
        Child("Flex", settings.groupButtonLayout.gameObject);
        settings.contentLayout = BaseRect(Child("Content", settingsObject), 800f, 600f);
        Child("Flex", settings.contentLayout.gameObject);
        settings.saveButton = MenuButton("SaveButton", settingsObject, () => { });
        settings.loadButton = MenuButton("LoadButton", settingsObject, () => { });
        MenuButton("ApplyButton", settingsObject, settings.OnApplyButton);
        MenuButton("CancelButton", settingsObject, settings.OnCancelButton);

        // The group tab prefab stored on the settings panel, built the same way as the quest and
        // ship marker buttons.
        var groupButton = BasePrefab("GroupButton");
        groupButton.AddComponent<Image>();
        groupButton.AddComponent<Button>();
        groupButton.AddComponent<ToggleButton>();
        BasePrefabChild("Label", groupButton).AddComponent<TextMeshProUGUI>();
        settings.groupButtonPrefab = groupButton;

        // The toggle row wires its Toggle's onValueChanged to the control's OnToggleValueChanged
        // through AssetFiles.AddPersistentCall. This is the same route the other prefab buttons
        // here use, not AddListener.
        var toggle = BasePrefab("SettingsToggle");
        var toggleControl = toggle.AddComponent<SettingsToggle>();
        toggleControl.title = BasePrefabChild("Title", toggle).AddComponent<TextMeshProUGUI>();
        toggleControl.toggle = BasePrefabChild("Toggle", toggle).AddComponent<Toggle>();
        AssetFiles.AddPersistentCall(toggleControl.toggle.onValueChanged, toggleControl, "OnToggleValueChanged");
        settings.togglePrefab = toggle;

        var slider = BasePrefab("SettingsSlider");
        var sliderControl = slider.AddComponent<SettingsSlider>();
        sliderControl.title = BasePrefabChild("Title", slider).AddComponent<TextMeshProUGUI>();
        sliderControl.slider = BasePrefabChild("Slider", slider).AddComponent<Slider>();
        settings.sliderPrefab = slider;

        // The toggle and slider keep their control on a "Toggle" or "Slider" child. The settings
        // button instead puts its Button on the prefab root, beside its SettingsButton.
        var button = BasePrefab("SettingsButton");
        var buttonControl = button.AddComponent<SettingsButton>();
        buttonControl.title = BasePrefabChild("Title", button).AddComponent<TextMeshProUGUI>();
        buttonControl.button = button.AddComponent<Button>();
        settings.buttonPrefab = button;

        // The resolution control is built from two prefabs. The first is the selector row, whose
        // "Value" text is made clickable. The second is the dropdown it opens: a faded list whose
        // ResolutionRow buttons are stacked by a VerticalLayoutGroup under "Content".
        var resolution = BasePrefab("SettingsResolution");
        var resolutionControl = resolution.AddComponent<SettingsResolutionSelector>();
        resolutionControl.title = BasePrefabChild("Title", resolution).AddComponent<TextMeshProUGUI>();
        resolutionControl.valueText = BasePrefabChild("Value", resolution).AddComponent<TextMeshProUGUI>();
        // The value opens the list of the screen's resolutions.
        AssetFiles.AddPersistentCall(resolutionControl.valueText.gameObject.AddComponent<Button>().onClick, resolutionControl, "OnDropdownClicked");
        var dropdown = BasePrefab("ResolutionDropdown");
        dropdown.AddComponent<CanvasGroup>();
        dropdown.AddComponent<PanelFader>();
        var dropdownList = dropdown.AddComponent<TextDropdown>();
        dropdownList.content = BasePrefabChild("Content", dropdown).transform;
        dropdownList.content.gameObject.AddComponent<VerticalLayoutGroup>();
        var row = BasePrefab("ResolutionRow");
        row.AddComponent<Button>();
        BasePrefabChild("Text", row).AddComponent<TextMeshProUGUI>();
        dropdownList.buttonPrefab = row;
        resolutionControl.dropdownPrefab = dropdown;
        settings.resolutionPrefab = resolution;
        // The settings panel is deactivated only after every prefab has been assigned to it, and
        // before the pause menu that refers to it is built.
        settingsObject.SetActive(false);

        // The pause menu gets the inactive settings panel and three buttons stored in fields.
        var menuObject = BaseFadedPanel("PauseMenu", canvas);
        var menu = menuObject.AddComponent<PauseMenu>();
        menu.settingsPanel = settings;
        menu.resumeButton = MenuButton("ResumeButton", menuObject, () => { });
        menu.settingsButton = MenuButton("SettingsButton", menuObject, () => { });
        menu.saveQuitButton = MenuButton("SaveQuitButton", menuObject, () => { });
        menuObject.SetActive(false);
        return menu;
    }

    // ---- the crew overlay --------------------------------------------------------------------

    private static CrewUI BuildCrewUI(GameObject canvas)
    {
        // The crew overlay is built on the canvas passed in. The sub-panels it needs later are
        // stored on CrewUI, while some helper objects are only built in place.
        var crewObject = Child("CrewUI", canvas);
        var crew = crewObject.AddComponent<CrewUI>();

        // Character sheet: title, info and equipment stats.
        var characterObject = Child("CharacterPanel", crewObject);
        // Only the CharacterPanel component is stored on CrewUI. The frame title, the info panel
        // and the equipment stats are built under the same object.
        crew.characterPanel = characterObject.AddComponent<CharacterPanel>();
        BaseText("Title", Child("Frame", characterObject));
        var infoObject = Child("Info", characterObject);
        var info = infoObject.AddComponent<CharacterInfoPanel>();
        info.portrait = Child("Portrait", infoObject).AddComponent<Image>();
        info.characterName = BaseText("Name", infoObject);
        info.nickname = BaseText("Nickname", infoObject);
        info.characterClass = BaseText("Class", infoObject);
        info.level = BaseText("Level", infoObject);
        info.xpBar = Child("XPBar", infoObject).AddComponent<Image>();
        info.health = BaseText("Health", infoObject);
        info.shields = BaseText("Shields", infoObject);
        // The stats panel's text is assigned in the same statement that adds the component.
        var statsObject = Child("EquipmentStats", characterObject);
        statsObject.AddComponent<EquipmentStatsPanel>().text = BaseText("Text", statsObject);

        // The skills panel keeps the layout's transform; the icons are created as its children
        // below.
        var skillsObject = Child("SkillsPanel", crewObject);
        crew.skillsPanel = skillsObject.AddComponent<SkillsPanel>();
        var skillsLayout = Child("Layout", skillsObject);
        crew.skillsPanel.layout = skillsLayout.transform;
        // The five skills go in this fixed order. Each icon's child is named from the enum's name,
        // so StatType.Tech gives "Tech". Each SkillsIcon also stores its skill directly, so it
        // does not depend on that name.
        foreach (var skill in new[] { StatType.Weaponry, StatType.Tech, StatType.Medical, StatType.Scavenging, StatType.Speech })
        {
            var iconObject = Child(skill.ToString(), skillsLayout);
            var icon = iconObject.AddComponent<SkillsIcon>();
            icon.skill = skill;
            icon.text = BaseText("Value", iconObject);
        }

        // The inventory panel comes from the same builder as the shop's, so the crew overlay and
        // the shop each get their own grid and slot prefab.
        crew.abilityPanel = BuildAbilityPanel(crewObject);
        crew.equipmentPanel = BuildEquipmentPanel(crewObject);
        crew.inventoryPanel = BaseInventoryPanel(crewObject);
        crew.handPanel = BaseHandPanel("HandPanel", crewObject);
        // Stepping between characters goes to CrewUI's own handlers.
        MenuButton("PreviousCharacterButton", crewObject, crew.OnPreviousCharacterButton);
        MenuButton("NextCharacterButton", crewObject, crew.OnNextCharacterButton);

        // The details panel uses the same DetailsPanel type as the combat details popup. Here it
        // is a scene object with a hand of cards and left and right connector objects.
        var detailsObject = Child("DetailsPanel", crewObject);
        detailsObject.AddComponent<CanvasGroup>();
        crew.detailsPanel = detailsObject.AddComponent<DetailsPanel>();
        crew.detailsPanel.title = BaseText("Title", detailsObject);
        crew.detailsPanel.details = BaseText("Details", detailsObject);
        crew.detailsPanel.handPanel = BaseHandPanel("Cards", detailsObject);
        crew.detailsPanel.leftConnector = Child("LeftConnector", detailsObject);
        crew.detailsPanel.rightConnector = Child("RightConnector", detailsObject);

        // CrewUI keeps only the confirm dialog prefab. Each label is a child of its button, so
        // "CancelLabel" is under "CancelButton" and "ConfirmLabel" is under "ConfirmButton".
        var dialog = BasePrefab("ConfirmDialog");
        dialog.AddComponent<CanvasGroup>();
        dialog.AddComponent<PanelFader>();
        var confirm = dialog.AddComponent<ConfirmDialog>();
        confirm.title = BasePrefabChild("Title", dialog).AddComponent<TextMeshProUGUI>();
        confirm.details = BasePrefabChild("Details", dialog).AddComponent<TextMeshProUGUI>();
        var cancelButton = BasePrefabChild("CancelButton", dialog);
        AssetFiles.AddPersistentCall(cancelButton.AddComponent<Button>().onClick, confirm, "OnCancelButton");
        confirm.cancelText = BasePrefabChild("CancelLabel", cancelButton).AddComponent<TextMeshProUGUI>();
        var confirmButton = BasePrefabChild("ConfirmButton", dialog);
        AssetFiles.AddPersistentCall(confirmButton.AddComponent<Button>().onClick, confirm, "OnConfirmButton");
        confirm.confirmText = BasePrefabChild("ConfirmLabel", confirmButton).AddComponent<TextMeshProUGUI>();
        crew.confirmDialogPrefab = dialog;
        return crew;
    }

    /// <summary>
    /// Builds the ability panel: the points text, cancel and apply buttons each inside an Image
    /// frame, one grid of scene ability buttons, and the specialisation picker prefab.
    /// </summary>
    private static AbilityPanel BuildAbilityPanel(GameObject parent)
    {
        var panelObject = Child("AbilityPanel", parent);
        var panel = panelObject.AddComponent<AbilityPanel>();
        panel.abilityPointsText = BaseText("AbilityPoints", panelObject);
        // Cancel and apply go to AbilityPanel's own handlers, and each button is stored as well.
        var cancelFrame = Child("CancelFrame", panelObject);
        cancelFrame.AddComponent<Image>();
        panel.cancelButton = MenuButton("CancelButton", cancelFrame, panel.OnCancelButton);
        var applyFrame = Child("ApplyFrame", panelObject);
        applyFrame.AddComponent<Image>();
        panel.applyButton = MenuButton("ApplyButton", applyFrame, panel.OnApplyButton);

        // One row per character level, two ability buttons a row.
        var layoutObject = Child("AbilityLayout", panelObject);
        // Ten levels of two buttons make twenty scene buttons, named Level1/AbilityButton1 through
        // Level10/AbilityButton2. They are built with prefab false, so each gets its add and
        // remove listeners.
        for (int level = 1; level <= 10; level++)
        {
            var row = Child("Level" + level, layoutObject);
            for (int i = 0; i < 2; i++)
            {
                BaseAbilityButton("AbilityButton" + (i + 1), row, false);
            }
        }
        // CharacterAbilityLayout is added to the layout object only after all ten rows exist under
        // it.
        panel.abilityLayout = layoutObject.AddComponent<CharacterAbilityLayout>();

        // The specialisation picker: one tab a tree, the chosen tree's ability below.
        var picker = BasePrefab("AbilitySpecializationPanel");
        // The picker prefab has a CanvasGroup and PanelFader on its root, like the other faded
        // prefabs here.
        picker.AddComponent<CanvasGroup>();
        picker.AddComponent<PanelFader>();
        var specialization = picker.AddComponent<AbilitySpecializationPanel>();
        var treeList = BasePrefabChild("AbilityList", picker);
        // Two tree tabs, "Tree1" and "Tree2", each with a "Label" text, an Image, a Button and a
        // ToggleButton.
        for (int i = 0; i < 2; i++)
        {
            var tab = BasePrefabChild("Tree" + (i + 1), treeList);
            BasePrefabChild("Label", tab).AddComponent<TextMeshProUGUI>();
            tab.AddComponent<Image>();
            tab.AddComponent<Button>();
            tab.AddComponent<ToggleButton>();
        }
        specialization.abilityList = treeList.transform;
        var treeAbilities = BasePrefabChild("AbilityButtons", picker);
        // The picker holds one ability button built as a prefab child. Its add and remove buttons
        // therefore get no listeners, and its CharacterAbilityLayout is added after it.
        BaseAbilityButton("AbilityButton", treeAbilities, true);
        treeAbilities.AddComponent<CharacterAbilityLayout>();
        specialization.abilityButtons = treeAbilities.transform;
        specialization.skillTitle = BasePrefabChild("SkillTitle", picker).AddComponent<TextMeshProUGUI>();
        // Select and cancel are wired to the specialisation panel through AddPersistentCall, like
        // the other prefab buttons.
        AssetFiles.AddPersistentCall(BasePrefabChild("SelectButton", picker).AddComponent<Button>().onClick, specialization, "OnSelectButton");
        AssetFiles.AddPersistentCall(BasePrefabChild("CancelButton", picker).AddComponent<Button>().onClick, specialization, "OnCancelButton");
        panel.specializationPanelPrefab = picker;
        return panel;
    }

    /// <summary>
    /// An ability button: its name first (AbilityButton reads child 0), the card +/- buttons and
    /// the rank dots.
    /// </summary>
    private static AbilityButton BaseAbilityButton(string name, GameObject parent, bool prefab)
    {
        // The prefab flag chooses the builder for every object in the tree. A button is made
        // either wholly of prefab objects under a prefab parent, or wholly of scene children.
        var buttonObject = prefab ? BasePrefabChild(name, parent) : Child(name, parent);
        (prefab ? BasePrefabChild("Name", buttonObject) : Child("Name", buttonObject)).AddComponent<TextMeshProUGUI>();
        // Image and Button go on the root before AbilityButton is added beside them.
        buttonObject.AddComponent<Image>();
        buttonObject.AddComponent<Button>();
        var button = buttonObject.AddComponent<AbilityButton>();
        // Created in this order, "CardButton+" and "CardButton-" become children 1 and 2, after
        // "Name" at 0 and before "Dots" at 3.
        var add = (prefab ? BasePrefabChild("CardButton+", buttonObject) : Child("CardButton+", buttonObject)).AddComponent<Button>();
        var remove = (prefab ? BasePrefabChild("CardButton-", buttonObject) : Child("CardButton-", buttonObject)).AddComponent<Button>();
        // Listeners go only on scene buttons. AddListener registers runtime listeners, which Unity
        // does not save into a prefab asset, so prefab ability buttons get none here.
        if (!prefab)
        {
            add.onClick.AddListener(button.OnAddCardButton);
            remove.onClick.AddListener(button.OnRemoveCardButton);
        }
        // Three dots, "Dot1" to "Dot3", each an Image under "Dots". dotLayout stores their parent,
        // with white as the filled colour and half grey as the empty one.
        var dots = prefab ? BasePrefabChild("Dots", buttonObject) : Child("Dots", buttonObject);
        for (int i = 0; i < 3; i++)
        {
            (prefab ? BasePrefabChild("Dot" + (i + 1), dots) : Child("Dot" + (i + 1), dots)).AddComponent<Image>();
        }
        button.dotLayout = dots.transform;
        button.filledDotColor = Color.white;
        button.emptyDotColor = new Color(0.5f, 0.5f, 0.5f);
        return button;
    }

    /// <summary>
    /// Four equipment rows (two weapons, shield, tool) of a core slot and two extension slots.
    /// </summary>
    private static EquipmentPanel BuildEquipmentPanel(GameObject parent)
    {
        // Builds four equipment rows of three slots each, twelve slots in all, built in index
        // order.
        var panelObject = Child("EquipmentPanel", parent);
        var panel = panelObject.AddComponent<EquipmentPanel>();
        panel.elements = new EquipmentElement[4];
        for (int i = 0; i < panel.elements.Length; i++)
        {
            var elementObject = Child("Equipment" + (i + 1), panelObject);
            // Each row has its own CanvasGroup on the same object as its EquipmentElement.
            elementObject.AddComponent<CanvasGroup>();
            var element = elementObject.AddComponent<EquipmentElement>();
            element.title = BaseText("Title", elementObject);
            element.modSlots = new EquipmentModSlot[3];
            for (int s = 0; s < element.modSlots.Length; s++)
            {
                // The ?: operator binds more loosely than +, so s is appended only in the else
                // branch. s = 0 gives "CoreSlot", 1 gives "ExtensionSlot1" and 2 gives
                // "ExtensionSlot2". Index 0 of modSlots is therefore always the core slot.
                var slotObject = Child(s == 0 ? "CoreSlot" : "ExtensionSlot" + s, elementObject);
                slotObject.AddComponent<Image>();
                // Each slot has a background Image on its root and a second Image on its "Icon"
                // child.
                Child("Icon", slotObject).AddComponent<Image>();
                element.modSlots[s] = slotObject.AddComponent<EquipmentModSlot>();
            }
            panel.elements[i] = element;
        }
        return panel;
    }

    // ---- shared pieces -----------------------------------------------------------------------

    /// <summary>
    /// An inventory grid ("Frame/InventorySlotLayout", 6 x 3 cells) with its slot prefab and page buttons.
    /// </summary>
    private static InventoryPanel BaseInventoryPanel(GameObject parent)
    {
        // Builds an inventory panel under whatever parent is passed; both the shop and the crew
        // overlay call it.
        var panelObject = Child("InventoryPanel", parent);
        var frame = Child("Frame", panelObject);
        // A 600 by 300 layout with 100 by 100 cells gives 6 columns and 3 rows, 18 slots a page,
        // with the GridLayoutGroup's default zero spacing and padding.
        var layout = BaseRect(Child("InventorySlotLayout", frame), 600f, 300f);
        var grid = layout.gameObject.AddComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(100f, 100f);
        // InventoryPanel sits on the panel object, not on the frame. Its page buttons call
        // OnPreviousPage and OnNextPage.
        var panel = panelObject.AddComponent<InventoryPanel>();
        panel.titleText = BaseText("Title", panelObject);
        MenuButton("PreviousPageButton", panelObject, panel.OnPreviousPage);
        MenuButton("NextPageButton", panelObject, panel.OnNextPage);

        // The slot prefab has an Image root, an "Icon" Image child and a "NewItem" child with no
        // component. InventoryPanelSlot is added last.
        var slot = BasePrefab("InventorySlot");
        slot.AddComponent<Image>();
        BasePrefabChild("Icon", slot).AddComponent<Image>();
        BasePrefabChild("NewItem", slot);
        slot.AddComponent<InventoryPanelSlot>();
        panel.slotPrefab = slot;
        return panel;
    }

    /// <summary>
    /// Builds a 1200 by 300 hand with a panel height of 280 and a card spacing of 10. Each call
    /// makes its own card prefab, and its own tip prefab from the same BuildCardTipPanelPrefab the
    /// combat hands use.
    /// </summary>
    private static HandPanel BaseHandPanel(string name, GameObject parent)
    {
        var handObject = Child(name, parent);
        BaseRect(handObject, 1200f, 300f);
        handObject.AddComponent<CanvasGroup>();
        var hand = handObject.AddComponent<HandPanel>();
        hand.cardPrefab = BaseCardPrefab();
        hand.panelHeight = 280f;
        hand.spacing = 10f;
        hand.cardTipPanelPrefab = BuildCardTipPanelPrefab();
        return hand;
    }

    /// <summary>
    /// Unlike BuildCardPrefab, this card puts its frame Image on the root rather than on a "Frame"
    /// child. It also has two status icons where that one has none.
    /// </summary>
    private static GameObject BaseCardPrefab()
    {
        var card = BasePrefab("Card");
        // Placed by its bottom centre from its hand's bottom left corner (HandPanel.LayoutCards).
        var rect = (RectTransform)card.transform;
        rect.anchorMin = rect.anchorMax = Vector2.zero;
        rect.pivot = new Vector2(0.5f, 0f);
        card.AddComponent<CanvasGroup>();
        card.AddComponent<Button>();
        var panel = card.AddComponent<CardPanel>();
        panel.frame = card.AddComponent<Image>();
        panel.symbol = BasePrefabChild("Symbol", card).AddComponent<Image>();
        panel.value = BasePrefabChild("Value", card).AddComponent<TextMeshProUGUI>();
        panel.title = BasePrefabChild("Title", card).AddComponent<TextMeshProUGUI>();
        panel.description = BasePrefabChild("Description", card).AddComponent<TextMeshProUGUI>();
        panel.source = BasePrefabChild("Source", card).AddComponent<TextMeshProUGUI>();
        // The two status icons are the card's "Status1" and "Status2" children, in that order.
        panel.statusIcons = new[]
        {
            BasePrefabChild("Status1", card).AddComponent<Image>(),
            BasePrefabChild("Status2", card).AddComponent<Image>(),
        };
        // Six sprite slots, all null until they are assigned.
        panel.cardFrames = new Sprite[6];
        return card;
    }

    /// <summary>
    /// Builds a credits display with a main text and a popup text as two children.
    /// </summary>
    private static CreditsDisplay BaseCreditsDisplay(GameObject parent)
    {
        var displayObject = Child("CreditsDisplay", parent);
        var display = displayObject.AddComponent<CreditsDisplay>();
        // {0} is the composite-format placeholder, so formatting 250 with this string gives
        // "250cc".
        display.format = "{0}cc";
        display.text = BaseText("Text", displayObject);
        display.popupText = BaseText("Popup", displayObject);
        return display;
    }

    /// <summary>
    /// Builds a ToggleButton with Image and Button on the same object and returns the ToggleButton,
    /// not the GameObject.
    /// </summary>
    private static ToggleButton BaseToggleButton(string name, GameObject parent)
    {
        var buttonObject = Child(name, parent);
        buttonObject.AddComponent<Image>();
        buttonObject.AddComponent<Button>();
        return buttonObject.AddComponent<ToggleButton>();
    }

    /// <summary>
    /// A screen that fades in and out through its PanelFader.
    /// </summary>
    private static GameObject BaseFadedPanel(string name, GameObject parent)
    {
        // Every station screen starts from this: a full-screen rect with a CanvasGroup and then a
        // PanelFader on the same object.
        var panel = Child(name, parent);
        BaseRect(panel, BaseScreenSize.x, BaseScreenSize.y);
        panel.AddComponent<CanvasGroup>();
        panel.AddComponent<PanelFader>();
        return panel;
    }

    private static GameObject BaseCanvas(string name)
    {
        // The RectTransform is added before the Canvas; the canvas is sized to BaseScreenSize.
        var canvas = Root(name);
        var rect = canvas.AddComponent<RectTransform>();
        rect.sizeDelta = BaseScreenSize;
        // An overlay canvas covers the screen: its centre is at the screen's centre.
        rect.anchoredPosition = BaseScreenSize * 0.5f;
        canvas.AddComponent<Canvas>();
        return canvas;
    }

    private static RectTransform BaseRect(GameObject go, float width, float height)
    {
        // The cast throws InvalidCastException if the object has a plain Transform. sizeDelta
        // equals the size only while the anchors meet at one point.
        var rect = (RectTransform)go.transform;
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    private static TextMeshProUGUI BaseText(string name, GameObject parent)
    {
        // Returns the text component, so callers that need the object for nesting use its
        // gameObject, as the accept button's label does.
        return Child(name, parent).AddComponent<TextMeshProUGUI>();
    }

    private static GameObject BasePrefab(string name)
    {
        // Adding a RectTransform replaces the new object's Transform. That is why prefab objects
        // can later be cast to RectTransform, as borderExtension and the card's rect are.
        var prefab = AssetFiles.NewPrefab(name);
        prefab.AddComponent<RectTransform>();
        return prefab;
    }

    private static GameObject BasePrefabChild(string name, GameObject parent)
    {
        // SetParent with worldPositionStays false keeps the child's local position, rotation and
        // scale as they are, instead of recomputing them to hold its world placement.
        var child = BasePrefab(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
