// The ship scene (GameSceneManager.ShipSceneIndex): the ship map, the rooms, and the combat part
// (GameScenes.Combat.cs).
using Derelicts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameScenes
{
    private static void BuildShip()
    {
        // The map camera comes first, so Camera.main finds it before the room and combat cameras.
        var mapCamera = Root("MapCamera");
        mapCamera.AddComponent<Camera>().orthographicSize = 12f;

        var uiCamera = Root("UICamera");
        uiCamera.AddComponent<Camera>();

        // The ship's own InputManager: its Start finds the scene's UIManager (the core scene's starts
        // before any) and switches the map, room and inventory action sets by the UI state.
        var input = Root("InputManager");
        input.AddComponent<InputManager>();

        var map = BuildMap();
        var player = BuildPlayer();
        var sceneGenerator = BuildSceneGenerator();
        var roomCanvas = BuildRoomCanvas();
        var crewCanvas = BuildCrewCanvas();
        var mapCanvas = BuildMapCanvas(roomCanvas);

        var combatRoots = BuildCombat();

        Activate(input, mapCamera, uiCamera, map, player, sceneGenerator, roomCanvas, crewCanvas, mapCanvas);
        Activate(combatRoots);
    }

    /// <summary>
    /// The ship map: TileMapView over a TileMapMesh; GameManager.StartShip gives it the map, or
    /// for a ship without a template it loads its hand-made map (xmlMapAsset).
    /// </summary>
    private static GameObject BuildMap()
    {
        var map = Root("Map");
        map.AddComponent<MeshFilter>();
        map.AddComponent<MeshRenderer>().sharedMaterial = AssetFiles.Load<Material>("Prefabs/Map/MapTiles");
        var mesh = map.AddComponent<TileMapMesh>();
        mesh.mapTexture = AssetFiles.Load<Texture2D>("Prefabs/Map/MapTiles");
        mesh.numTileTextures = 1;
        mesh.textureRows = 1;
        mesh.textureColumns = 1;
        var view = map.AddComponent<TileMapView>();
        view.tileColors = new MapTileColors();
        view.xmlMapAsset = AssetFiles.Load<TextAsset>("Ships/DockMap");
        return map;
    }

    private static GameObject BuildPlayer()
    {
        var player = Root("Player");
        player.AddComponent<PathController>();
        var controller = player.AddComponent<PlayerController>();
        controller.playerViewPrefab = AssetFiles.Load<GameObject>("Prefabs/Map/PlayerView");
        controller.cameraSizeMin = 5f;
        controller.cameraSizeMax = 20f;
        controller.zoomSensitivity = 1f;
        controller.triggerZoomSensitivity = 10f;
        controller.scrollSensitivity = 0.05f;
        controller.stickScrollSensitivity = 0.5f;
        controller.edgeScrollAreaPct = new Vector2(2f, 2f);
        controller.maxEdgeScrollSpeed = new Vector2(0.5f, 0.5f);

        // The low-energy warning: LowEnergyBark barks through the BarkUITrigger beside it and
        // stops the PlayerController of its parent. It measures the way back to the landing tile
        // on the ship map, which a battle in combat test mode has not.
        if (GameSceneManager.Instance.combatTestMode)
        {
            return player;
        }
        var bark = Child("LowEnergyBark", player);
        var trigger = bark.AddComponent<BarkUITrigger>();
        trigger.barkConversation = "Low_Energy";
        trigger.useCustomPosition = true;
        trigger.customPosition = new Vector2(960f, 300f);
        bark.AddComponent<LowEnergyBark>();
        return player;
    }

    /// <summary>
    /// The room backdrop: SceneGenerator with its two cameras and the sprite prefab it fills the
    /// layers with.
    /// </summary>
    private static GameObject BuildSceneGenerator()
    {
        var root = Root("SceneGenerator");
        var background = Child("BackgroundCamera", root).AddComponent<Camera>();
        background.orthographicSize = 5.4f;
        var foreground = Child("ForegroundCamera", root).AddComponent<Camera>();
        foreground.orthographicSize = 5.4f;
        var generator = root.AddComponent<SceneGenerator>();
        generator.backgroundCamera = background;
        generator.foregroundCamera = foreground;
        generator.spritePrefab = AssetFiles.Load<GameObject>("Prefabs/Map/SceneSprite");
        return root;
    }

    /// <summary>
    /// The room view's canvas: the scanner (CIMS) button back to the map and the pause menu (with
    /// its settings panel, as at the station) with its menu button.
    /// </summary>
    private static GameObject BuildRoomCanvas()
    {
        var canvas = Root("RoomUICanvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<Canvas>();
        var scanner = Child("ScannerButton", canvas);
        scanner.AddComponent<Image>();
        scanner.AddComponent<Button>();
        scanner.AddComponent<ButtonShiner>();

        BuildPauseMenu(canvas);
        Child("PauseMenuButton", canvas).AddComponent<Button>();
        return canvas;
    }

    /// <summary>
    /// The crew overlay, as at the station; closed until the crew or inventory button opens it.
    /// </summary>
    private static GameObject BuildCrewCanvas()
    {
        var canvas = BaseCanvas("CrewUICanvas");
        BuildCrewUI(canvas);
        return canvas;
    }

    /// <summary>
    /// The map view's canvas with the UIManager: top menu, scanner console, map legend, hints, quest log.
    /// </summary>
    private static GameObject BuildMapCanvas(GameObject roomCanvas)
    {
        var canvas = Root("MapUICanvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<Canvas>();
        var ui = canvas.AddComponent<UIManager>();

        ui.closeButton = Child("CloseButton", canvas).AddComponent<Button>();
        ui.crewButton = BaseToggleButton("CrewButton", canvas);
        ui.inventoryButton = BaseToggleButton("InventoryButton", canvas);
        ui.questLogButton = BaseToggleButton("QuestLogButton", canvas);
        ui.scannerButton = BaseToggleButton("ScannerButton", canvas);
        ui.pauseMenuButton = roomCanvas.transform.Find("PauseMenuButton").GetComponent<Button>();
        ui.pauseMenu = roomCanvas.transform.Find("PauseMenu").GetComponent<PauseMenu>();
        ui.scannerFrames = Child("ScannerFrames", canvas);

        var console = Child("ScannerConsolePanel", canvas);
        ui.scanButton = Child("ScanButton", console).AddComponent<Button>();
        var layout = Child("Layout", ui.scanButton.gameObject);
        Child("EnergyCostText", layout).AddComponent<TextMeshProUGUI>();
        ui.showDecksButton = Child("ShowDecksButton", console).AddComponent<Button>();
        ui.scanButton.onClick.AddListener(() => ui.OnScannerPanelButtonsClicked(ui.scanButton));
        ui.showDecksButton.onClick.AddListener(() => ui.OnScannerPanelButtonsClicked(ui.showDecksButton));

        Child("MapLegend", canvas);
        ui.mapLegendButton = Child("MapLegendButton", canvas).AddComponent<Button>();
        ui.mapLegendButton.gameObject.AddComponent<ToggleButton>();
        ui.mapLegendButton.onClick.AddListener(() => ui.OnScannerPanelButtonsClicked(ui.mapLegendButton));

        ui.stopMovingHint = Child("StopMovingHint", canvas).AddComponent<TextMeshProUGUI>();
        var popup = Child("EnergyUsagePopUp", canvas);
        popup.AddComponent<Image>();
        Child("Text", popup).AddComponent<TextMeshProUGUI>();
        ui.energyUsagePopUp = popup.AddComponent<MapViewPopup>();
        // It shows the energy cost PathController gives it for the path under the cursor.
        ui.energyUsagePopUp.isFollowCursor = true;

        // The TALK button an encounter room puts over its NPC; its first child holds the label.
        var talk = BasePrefab("TalkButton");
        talk.AddComponent<Image>();
        talk.AddComponent<Button>();
        BasePrefabChild("Text", talk).AddComponent<Text>().text = "TALK";
        ui.talkButtonPrefab = talk;

        // The quest log, as at the station; closed until the Quest Log button opens it.
        ui.questLogPanel = BuildQuestLog(canvas);
        ui.questLogPanel.gameObject.SetActive(false);

        ui.mapIcons = AssetFiles.Load<MapIconList>("Prefabs/Map/MapIcons");
        return canvas;
    }
}
