// The host's scenes: what each scene the game loads holds, registered with the engine stand-in's
// SceneManager. Each builder creates the game's own classes on GameObjects named as the code finds
// them (GameObject.Find, transform.Find, FindObjectOfType) and sets the inspector fields their run
// path reads. Objects are built inactive and switched on at the end, so every Awake sees its fields.
using System;
using Derelicts;
using Panda;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class GameScenes
{
    public const int LoadingScene = 0;
    public const int CoreScene = 1;

    public static void Register()
    {
        SceneManager.Register(LoadingScene, "Loading", BuildLoading);
        SceneManager.Register(CoreScene, "Core", BuildCore);
        SceneManager.Register(GameSceneManager.BaseSceneIndex, "Base", BuildBase);
        SceneManager.Register(GameSceneManager.ShipSceneIndex, "Ship", BuildShip);
    }

    // ---- scene 0: the boot splash, which loads the core scene --------------------------------

    private static void BuildLoading()
    {
        // A plain object (the loading screen only switches it): a Camera here would be Camera.main
        // while a scene loads, and the ship's PlayerController would take it for the map camera.
        var camera = Root("LoadingCamera");

        var canvas = Root("LoadingScene");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasGroup>().alpha = 1f;
        canvas.AddComponent<Derelicts.LoadingScene>().loadingCamera = camera;

        Activate(camera, canvas);
    }

    // ---- scene 1: the managers that live for the whole game, and the main menu ---------------

    private static void BuildCore()
    {
        var loadingScreen = Root("LoadingScreen");
        loadingScreen.AddComponent<Canvas>().enabled = false;
        loadingScreen.AddComponent<CanvasGroup>().alpha = 0f;
        var fader = loadingScreen.AddComponent<LoadingScreen>();

        var sceneManager = Root("GameSceneManager");
        sceneManager.AddComponent<GameSceneManager>().loadingScreen = fader;

        var input = Root("InputManager");
        var inputManager = input.AddComponent<InputManager>();
        // The soft cursor: target selectors turn it on (UseSoftCursor) while a target is picked.
        var cursorCanvas = Root("CursorCanvas");
        cursorCanvas.AddComponent<Canvas>();
        var cursor = Child("Cursor", cursorCanvas);
        cursor.AddComponent<Image>();
        inputManager.cursor = (RectTransform)cursor.transform;

        var audio = Root("AudioManager");
        audio.AddComponent<AudioManager>();

        var dialogue = BuildDialogueManager();

        var menuCanvas = Root("MainMenuCanvas");
        menuCanvas.AddComponent<Canvas>();

        var game = Root("GameManager");
        var gameManager = game.AddComponent<GameManager>();
        gameManager.config = AssetFiles.Load<GameConfiguration>("Settings/GameConfiguration");
        gameManager.gameOverPanelPrefab = Resources.Load<GameObject>("UI/GameOverPanel");
        // Off until QuestContentGenerator gives it a quest recipe and enables it.
        game.AddComponent<PandaBehaviour>().enabled = false;
        game.AddComponent<QuestContentGenerator>();
        game.AddComponent<GridShipGenerator>();

        // The main menu: its buttons call the GameManager.
        var mainMenu = Child("MainMenu", menuCanvas);
        gameManager.mainMenu = mainMenu.AddComponent<CanvasGroup>();
        MenuButton("NewGameButton", mainMenu, gameManager.OnNewGameButton);
        gameManager.continueButton = MenuButton("ContinueButton", mainMenu, gameManager.OnContinueButton);
        MenuButton("CreditsButton", mainMenu, gameManager.OnCreditsButton);
        MenuButton("QuitButton", mainMenu, gameManager.OnQuitButton);
        mainMenu.SetActive(false);

        gameManager.crewCreationPanel = BuildCrewCreation(menuCanvas);
        gameManager.creditsPanel = BuildCredits(menuCanvas);

        // The game manager wakes before the dialogue manager: its Awake makes the game state that the dialogue
        // UI's credits display reads when it is enabled.
        Activate(loadingScreen, sceneManager, cursorCanvas, input, audio, game, dialogue, menuCanvas);
    }

    /// <summary>
    /// The Dialogue System's manager with the game's dialogue UI under it and the game's Lua
    /// functions and quest tracking beside it.
    /// </summary>
    private static GameObject BuildDialogueManager()
    {
        var dialogue = Root("DialogueManager");
        dialogue.AddComponent<DialogueSystemController>();
        dialogue.AddComponent<DialogueSystemEvents>();
        dialogue.AddComponent<DialogueHelpers>();
        dialogue.AddComponent<QuestTracker>();

        var ui = Child("DialogueUI", dialogue);
        var dialogueUI = ui.AddComponent<DerelictsDialogueUI>();
        dialogueUI.dialogueCanvas = ui.AddComponent<Canvas>();
        dialogueUI.PCPanel = Child("PCPanel", ui);
        dialogueUI.NPCPanel = Child("NPCPanel", ui);
        // The conversation's scroll area: each line is a speech bubble in its content.
        var conversation = Child("ConversationArea", ui);
        var scroll = conversation.AddComponent<ScrollRect>();
        scroll.viewport = (RectTransform)Child("Viewport", conversation).transform;
        scroll.content = (RectTransform)Child("Content", scroll.viewport.gameObject).transform;
        var area = conversation.AddComponent<ConversationScrollArea>();
        area.content = scroll.content;
        area.speechBubblePrefab = AssetFiles.Load<GameObject>("Prefabs/UI/SpeechBubble");
        area.scrollIndicator = Child("ScrollIndicator", conversation);
        area.scrollIndicator.SetActive(false);
        dialogueUI.conversationArea = area;
        dialogueUI.barkUI = BuildBarkUI(ui);
        BuildTutorialTips(ui);
        // Quest and level-up alerts.
        var alert = Child("AlertPopup", ui);
        dialogueUI.alertPopup = alert.AddComponent<AlertPopup>();
        dialogueUI.alertPopup.content = Child("Content", alert).AddComponent<TextMeshProUGUI>();
        dialogueUI.alertPopup.content.gameObject.AddComponent<LayoutElement>();
        dialogueUI.minAlertTime = 2f;
        // The credits that the conversations' AddCredits and ShowCredits raise and pay into.
        dialogueUI.creditPanel = BaseCreditsDisplay(ui);
        return dialogue;
    }

    /// <summary>
    /// The bark UI with its speech bubble: the bubble's layout container holds the frame (background
    /// and text), and the tail is the bubble's second child, as TMPSpeechBubble looks them up.
    /// </summary>
    private static BarkUI BuildBarkUI(GameObject parent)
    {
        var barkObject = Child("BarkUI", parent);
        var barkUI = barkObject.AddComponent<BarkUI>();
        var bubble = Child("SpeechBubble", barkObject);
        bubble.AddComponent<CanvasGroup>();
        var layout = Child("Layout", bubble);
        layout.AddComponent<VerticalLayoutGroup>();
        var frame = Child("Frame", layout);
        frame.AddComponent<Image>();
        frame.AddComponent<VerticalLayoutGroup>();
        Child("Text", frame).AddComponent<TextMeshProUGUI>();
        var tail = Child("Tail", bubble);
        tail.AddComponent<Image>();
        tail.AddComponent<UIFlippable>();
        barkUI.speechBubble = bubble.AddComponent<TMPSpeechBubble>();
        return barkUI;
    }

    /// <summary>
    /// The tutorial tips: one bark trigger a tip, named after the id Events.Tutorial raises, its
    /// line the dialogue database's "Tutorial_<id>" conversation.
    /// </summary>
    private static void BuildTutorialTips(GameObject parent)
    {
        var tips = Child("TutorialTips", parent);
        tips.AddComponent<TutorialTips>();
        foreach (var id in new[] { "01_Base_Introduction", "03_Inside_PDA", "05_EP_Used", "06_Battle", "07_Loot",
            "08_MissionCheckpoint", "09_LevelUp", "10_EP_Low", "11_Recharge", "14_MedBay", "15_MissionCompleted" })
        {
            var trigger = Child(id, tips).AddComponent<BarkUITrigger>();
            trigger.barkConversation = "Tutorial_" + id;
            trigger.useCustomPosition = true;
            trigger.customPosition = new Vector2(960f, 540f);
        }
    }

    private static CrewCreationPanel BuildCrewCreation(GameObject canvas)
    {
        var panelObject = Child("CrewCreationPanel", canvas);
        panelObject.AddComponent<CanvasGroup>();
        panelObject.AddComponent<PanelFader>();
        var panel = panelObject.AddComponent<CrewCreationPanel>();

        // Two panels: the crew's third place is for a mercenary (MercenariesPanel hires up to three).
        panel.characterPanels = new CharacterCreationPanel[2];
        panel.characterPreviews = new[]
        {
            AssetFiles.Load<Sprite>("UI/ClassPreviews/Soldier"),
            AssetFiles.Load<Sprite>("UI/ClassPreviews/Medic"),
        };
        var firstPortrait = Resources.LoadAll<Sprite>("CharacterPortraits/PlayerPortraits")[0];
        for (int i = 0; i < panel.characterPanels.Length; i++)
        {
            var characterObject = Child("CharacterPanel" + (i + 1), panelObject);
            var character = characterObject.AddComponent<CharacterCreationPanel>();
            character.nameField = Child("NameField", characterObject).AddComponent<TMP_InputField>();
            character.nameField.onValueChanged.AddListener(character.OnNameChanged);
            character.classText = Child("ClassText", characterObject).AddComponent<TextMeshProUGUI>();
            character.portrait = Child("Portrait", characterObject).AddComponent<Image>();
            character.portrait.sprite = firstPortrait;
            MenuButton("PreviousClassButton", characterObject, character.OnPreviousClass);
            MenuButton("NextClassButton", characterObject, character.OnNextClass);
            MenuButton("PreviousPortraitButton", characterObject, character.OnPreviousPortrait);
            MenuButton("NextPortraitButton", characterObject, character.OnNextPortrait);
            character.classPreview = Child("ClassPreview", characterObject).AddComponent<Image>();
            character.skillLabels = new TextMeshProUGUI[5];
            for (int s = 0; s < character.skillLabels.Length; s++)
            {
                character.skillLabels[s] = Child("SkillLabel" + (s + 1), characterObject).AddComponent<TextMeshProUGUI>();
            }
            panel.characterPanels[i] = character;
        }

        panel.crewName = Child("CrewName", panelObject).AddComponent<TMP_InputField>();
        panel.backButton = MenuButton("BackButton", panelObject, panel.OnBackButton);
        panel.startButton = MenuButton("StartButton", panelObject, panel.OnStartButton);
        MenuButton("RandomizeButton", panelObject, panel.OnRandomizeButton);
        panelObject.SetActive(false);
        return panel;
    }

    private static CreditsPanel BuildCredits(GameObject canvas)
    {
        var creditsObject = Child("CreditsPanel", canvas);
        creditsObject.AddComponent<CanvasGroup>().alpha = 0f;
        var credits = creditsObject.AddComponent<CreditsPanel>();
        credits.creditsText = Resources.Load<TextAsset>("Credits");
        // CreditsPanel scrolls 50 / lines * scrollSpeed of the text a second: the 8 lines take 8 s.
        credits.scrollSpeed = 0.02f;
        credits.scrollRect = Child("ScrollRect", creditsObject).AddComponent<ScrollRect>();
        credits.textField = Child("Text", credits.scrollRect.gameObject).AddComponent<TextMeshProUGUI>();
        creditsObject.SetActive(false);
        return credits;
    }

    // ---- helpers -----------------------------------------------------------------------------

    /// <summary>
    /// A root object, inactive until Activate.
    /// </summary>
    private static GameObject Root(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    private static Button MenuButton(string name, GameObject parent, UnityEngine.Events.UnityAction onClick)
    {
        var button = Child(name, parent).AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    private static void Activate(params GameObject[] roots)
    {
        foreach (var root in roots)
        {
            root.SetActive(true);
        }
    }
}
