// The jobs of the station and around a run, each started from the program's start (GameHarness.Boot).
using System.Linq;
using Derelicts;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class BaseJobsTests
    {
        /// <summary>
        /// Boots, starts a new game through the main menu and crew creation, and waits at the station.
        /// </summary>
        private static BaseUIManager StartAtStation()
        {
            GameHarness.Boot();
            GameManager.Instance.OnNewGameButton();
            GameManager.Instance.crewCreationPanel.OnStartButton();
            GameHarness.RunUntil(() => GameSceneManager.Instance.ActiveScene == ActiveScene.Base && !GameSceneManager.Instance.IsInTransition);
            GameHarness.RunFrames(5);
            return BaseUIManager.Instance;
        }

        private static void Click(Component parent, string path)
        {
            var child = parent.transform.Find(path);
            Assert.True(child != null, "no " + path + " under " + parent.name);
            child.GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>
        /// One click on a slot, after a pause long enough that it never counts as a double click.
        /// </summary>
        private static void ClickSlot(DragAndDropSlot slot)
        {
            GameHarness.RunFrames(20);
            slot.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        }

        private static DragAndDropSlot InventorySlotOf(InventoryPanel panel, string itemName)
        {
            int index = System.Array.FindIndex(panel.Inventory.Items, i => i != null && i.Name == itemName);
            Assert.True(index >= 0, itemName + " not in the inventory");
            return panel.GetSlot(100 + index - panel.PageStartIndex());
        }

        [Fact]
        public void InventoryAndEquipment_ModsMoveBetweenSlotsAndItemsAreUsed()
        {
            var ui = StartAtStation();
            Lua.Run("AddItem(\"Deflector Core\") AddItem(\"Haggler Module\") AddItem(\"Stim Pack\")");
            var soldier = GameManager.State.Characters[0];
            int shieldsBefore = soldier.MaxShields;

            Click(ui, "ScannerButton");
            Click(ui.scannerCanvasGroup, "InventoryButton");
            GameHarness.RunFrames(3);
            var crew = CrewUI.Instance;
            Assert.Equal(CrewUI.UIMode.Inventory, crew.Mode);
            var shieldRow = crew.equipmentPanel.elements[2];

            // Core mod into the shield's core slot: the shields grow by the mod's 15.
            ClickSlot(InventorySlotOf(crew.inventoryPanel, "Deflector Core"));
            ClickSlot(shieldRow.modSlots[0]);
            Assert.Equal("Deflector Core", soldier.Inventory.Equipment[2].Mods[0].Name);
            Assert.Equal(0, GameManager.State.Inventory.GetItemCount("Deflector Core"));
            Assert.Equal(shieldsBefore + 15, soldier.MaxShields);

            // A core mod is refused by an extension slot; the extension goes in beside the core.
            ClickSlot(InventorySlotOf(crew.inventoryPanel, "Haggler Module"));
            ClickSlot(shieldRow.modSlots[0]);
            Assert.Equal("Deflector Core", soldier.Inventory.Equipment[2].Mods[0].Name);
            ClickSlot(InventorySlotOf(crew.inventoryPanel, "Haggler Module"));
            ClickSlot(shieldRow.modSlots[1]);
            Assert.Equal(10f, soldier.Stats[StatType.PriceBonus]);

            // Taking the core out sends its extension back to the inventory too.
            ClickSlot(shieldRow.modSlots[0]);
            ClickSlot(crew.inventoryPanel.GetSlot(100 + 10));
            Assert.Null(soldier.Inventory.Equipment[2].Mods[0]);
            Assert.Null(soldier.Inventory.Equipment[2].Mods[1]);
            Assert.Equal(1, GameManager.State.Inventory.GetItemCount("Haggler Module"));
            Assert.Equal(shieldsBefore, soldier.MaxShields);

            // The shop's rifle in the weapon's core slot brings its own Shoot cards.
            Lua.Run("AddItem(\"Pulse Rifle\")");
            ClickSlot(InventorySlotOf(crew.inventoryPanel, "Pulse Rifle"));
            ClickSlot(crew.equipmentPanel.elements[0].modSlots[0]);
            Assert.Equal("Pulse Rifle", soldier.Inventory.Equipment[0].Mods[0].Name);
            Assert.Equal(2, soldier.GetAllCards().Count(c => c.Name == "Shoot"));

            // Double click uses the stim pack: its OnUse script gives 20 energy and it is gone.
            GameManager.State.UseEnergy(50);
            var stim = InventorySlotOf(crew.inventoryPanel, "Stim Pack");
            ClickSlot(stim);
            stim.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Assert.Equal(70, GameManager.State.Energy);
            Assert.Equal(0, GameManager.State.Inventory.GetItemCount("Stim Pack"));
        }

        [Fact]
        public void CharacterSheet_LevelUpAbilitiesCardsAndSpecialization()
        {
            var ui = StartAtStation();
            var soldier = GameManager.State.Characters[0];
            Click(ui, "ScannerButton");
            var crew = CrewUI.Instance;
            Assert.Equal(CrewUI.UIMode.Character, crew.Mode);
            Assert.Equal(soldier.Name, crew.characterPanel.GetComponentInChildren<CharacterInfoPanel>().characterName.text);
            Assert.Equal(((int)soldier.Stats[StatType.Weaponry]).ToString(), crew.skillsPanel.layout.Find("Weaponry").GetComponent<SkillsIcon>().text.text);
            Assert.Equal("0 ABILITY POINTS", crew.abilityPanel.abilityPointsText.text.ToUpper());

            // Experience from a conversation levels the soldier up: one ability point.
            Lua.Run("AddXP(\"" + soldier.Name + "\", 150)");
            Assert.Equal(2, soldier.Level);
            Click(ui.scannerCanvasGroup, "CrewButton");
            var cover = crew.abilityPanel.abilityLayout.transform.Find("Level2/AbilityButton1").GetComponent<AbilityButton>();
            Assert.Equal("Covering Fire", cover.GetAbility().Name);

            // Spend the point, drop the card, then cancel in the confirm dialog: all undone.
            cover.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(1, soldier.GetAbilityRank(cover.GetAbility()));
            Assert.Equal(0, soldier.GetAvailableAbilityPoints());
            // The details beside the button show the ability's text at that rank.
            Assert.Equal("Adds one Covering Fire card to the deck.", crew.detailsPanel.details.text);
            Click(cover, "CardButton-");
            Click(ui.scannerCanvasGroup, "CloseButton");
            var dialog = Object.FindObjectOfType<ConfirmDialog>();
            Assert.Equal("Abilities Updated", dialog.Title);
            Click(dialog, "CancelButton");
            Assert.Equal(0, soldier.GetAbilityRank(cover.GetAbility()));
            Assert.Equal(CrewUI.UIMode.Character, crew.Mode);

            // Again, with the card taken out and put back, and applied: the card joins the deck.
            cover.GetComponent<Button>().onClick.Invoke();
            Click(cover, "CardButton-");
            Click(cover, "CardButton+");
            Click(ui.scannerCanvasGroup, "CloseButton");
            Click(dialog, "ConfirmButton");
            Assert.Equal(CrewUI.UIMode.Hidden, crew.Mode);
            Assert.Equal(1, soldier.GetAbilityRank(cover.GetAbility()));
            Assert.Contains(soldier.GetAllCards(), c => c.Name == "Covering Fire");

            // At level 4 the specialisation button opens the picker; the choice is confirmed.
            Lua.Run("SetLevel(\"" + soldier.Name + "\", 4)");
            Click(ui, "ScannerButton");
            GameHarness.RunFrames(30);
            // Reopened while its closing fade still ran, the scanner is shown in full.
            Assert.True(ui.scannerCanvasGroup.gameObject.activeSelf);
            Assert.Equal(1f, ui.scannerCanvasGroup.alpha);
            Assert.Equal(soldier.GetAllCards().Count, crew.handPanel.CardPanels.Count);
            var choose = crew.abilityPanel.abilityLayout.transform.Find("Level4/AbilityButton1").GetComponent<AbilityButton>();
            Assert.Equal(-1, choose.GetRank());
            choose.GetComponent<Button>().onClick.Invoke();
            GameHarness.RunFrames(30);
            var picker = Object.FindObjectOfType<AbilitySpecializationPanel>();
            Click(picker, "SelectButton");
            Click(dialog, "ConfirmButton");
            Assert.Equal("Quartermaster", soldier.Specialization.Entry.Name);
            Assert.Equal("Haggling", crew.abilityPanel.abilityLayout.transform.Find("Level4/AbilityButton1").GetComponent<AbilityButton>().GetAbility().Name);

            // The level-3 slot holds the class's level-3 ability and takes the next point.
            var hardened = crew.abilityPanel.abilityLayout.transform.Find("Level3/AbilityButton1").GetComponent<AbilityButton>();
            hardened.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(1, soldier.GetAbilityRank(hardened.GetAbility()));
        }

        [Fact]
        public void Mercenaries_HireChecksCreditsAndCrewSize()
        {
            var ui = StartAtStation();
            Click(ui, "BarButton");
            GameHarness.RunFrames(30);
            // The bar initialises its mercenary board at the station's start and fills it as it opens.
            var panel = ui.barScreen.mercenariesPanel;
            var slots = panel.listPanel.layout;
            System.Func<string, int> slotOf = name => System.Array.FindIndex(panel.mercenaries, m => m.unitName == name);
            var hire = panel.detailsPanel.hireButtonFrame.GetComponentInChildren<Button>();

            // The crew of two with 300 credits cannot pay Okafor's 400 but can pay Vasquez's 250.
            GameManager.State.UseCredits(200);
            slots.GetChild(slotOf("Okafor")).GetComponent<Button>().onClick.Invoke();
            hire.onClick.Invoke();
            Assert.Equal("NOT ENOUGH CREDITS", panel.detailsPanel.signupFee.text);
            slots.GetChild(slotOf("Vasquez")).GetComponent<Button>().onClick.Invoke();
            // The refusals left the Hire button usable for another mercenary.
            Assert.True(hire.interactable);
            hire.onClick.Invoke();
            Assert.Equal(50, GameManager.State.Credits);
            Assert.Equal("Vasquez", GameManager.State.Characters[2].Name);
            Assert.NotEmpty(GameManager.State.Characters[2].GetAllCards());
            Assert.Equal(1, GameManager.State.Characters[2].GetAbilityRank(Database.Instance.GetEntry<CharacterAbility>("Ability_00C001")));
            Assert.True(DialogueLua.GetVariable("MercenaryHired_Vasquez").AsBool);

            // Once the splash is gone the board lists only Okafor.
            GameHarness.RunFrames(90);
            Assert.Equal("Okafor", panel.detailsPanel.nickname.text);
            Assert.Equal(new Color(0f, 0f, 0f, 0f), slots.GetChild(1).GetComponent<MercenaryButton>().portrait.color);

            // A full crew of three hires nobody.
            GameManager.State.UseCredits(-400);
            hire.onClick.Invoke();
            Assert.Equal("CREW FULL", panel.detailsPanel.signupFee.text);
            Assert.Equal(450, GameManager.State.Credits);
        }

        [Fact]
        public void MedicalBay_HealsAndRevivesForCredits()
        {
            var ui = StartAtStation();
            var crew = GameManager.State.Characters;
            crew[0].Health = crew[0].MaxHealth - 10;
            crew[1].Health = 0;
            Click(ui, "MedicalButton");
            GameHarness.RunFrames(30);
            var medical = ui.medicalScreen;
            Assert.Equal("Heal: 20 cc", medical.patientRows[0].healButtonText.text);
            Assert.Equal("Revive: 100 cc", medical.patientRows[1].healButtonText.text);
            Assert.False(medical.patientRows[2].healButton.gameObject.activeSelf);

            Click(medical.patientRows[0], "HealButton");
            Click(medical.patientRows[1], "HealButton");
            Assert.Equal(500 - 20 - 100, GameManager.State.Credits);
            Assert.Equal(crew[0].MaxHealth, crew[0].Health);
            Assert.Equal(crew[1].MaxHealth, crew[1].Health);

            // Too few credits: the button stays but cannot be clicked.
            Click(medical, "CloseButton");
            GameHarness.RunFrames(30);
            GameManager.State.UseCredits(350);
            crew[1].Health = crew[1].MaxHealth - 20;
            Click(ui, "MedicalButton");
            GameHarness.RunFrames(30);
            Assert.False(medical.patientRows[1].healButton.interactable);
        }

        [Fact]
        public void Shop_BuysAndSellsAtDiscountedPrices()
        {
            var ui = StartAtStation();
            var shop = ui.shopScreen;
            // The shop stocks the trade chip among its mods (restocked once the restock time has
            // passed); bought at full price and put on the soldier's shield, it gives a 10% price bonus.
            InventoryItem module = null;
            for (int visit = 0; visit < 20 && module == null; visit++)
            {
                GameManager.State.Time += GameManager.Config.shopRestockTime;
                Click(ui, "ShopButton");
                GameHarness.RunFrames(30);
                module = shop.inventoryPanel.Inventory.GetAllItems().FirstOrDefault(i => i.Name == "Haggler Module");
                if (module == null)
                {
                    Click(shop, "CloseButton");
                    GameHarness.RunFrames(30);
                }
            }
            Assert.NotNull(module);
            var stock = shop.inventoryPanel.Inventory;
            ClickSlot(shop.inventoryPanel.GetSlot(100 + System.Array.IndexOf(stock.Items, module)));
            Click(shop.detailsPanel, "TradeButton");
            int credits = 500 - module.BuyPrice;
            Assert.Equal(credits, GameManager.State.Credits);
            GameManager.State.Inventory.SetItem(System.Array.IndexOf(GameManager.State.Inventory.Items, module), null);
            var shield = GameManager.State.Characters[0].Inventory.Equipment[2];
            shield.SetMod(0, InventoryItem.CreateItemNamed("Deflector Core"));
            shield.SetMod(1, module);
            Lua.Run("AddItem(\"Stim Pack\")");

            Assert.Equal(ShopScreen.ShopMode.Buy, shop.Mode);
            var item = stock.GetAllItems().OrderBy(i => i.BuyPrice).First();
            int index = System.Array.IndexOf(stock.Items, item);
            int price = Mathf.RoundToInt(item.BuyPrice * 0.9f);
            ClickSlot(shop.inventoryPanel.GetSlot(100 + index));
            Assert.Equal(string.Format("Buy: {0}cc", price), shop.detailsPanel.buttonText.text);
            Click(shop.detailsPanel, "TradeButton");
            Assert.Equal(credits - price, GameManager.State.Credits);
            Assert.Contains(item, GameManager.State.Inventory.GetAllItems());
            Assert.DoesNotContain(item, stock.GetAllItems());

            // Selling the stim pack (sell price 10) pays 11.
            int stims = GameManager.State.Inventory.GetItemCount("Stim Pack");
            Click(shop, "SellTab");
            var sold = InventorySlotOf(shop.inventoryPanel, "Stim Pack");
            ClickSlot(sold);
            Assert.Equal("Sell: 11cc", shop.detailsPanel.buttonText.text);
            Click(shop.detailsPanel, "TradeButton");
            Assert.Equal(credits - price + 11, GameManager.State.Credits);
            Assert.Equal(stims - 1, GameManager.State.Inventory.GetItemCount("Stim Pack"));
        }

        [Fact]
        public void Shop_InventoryFullAlert_ShowsAgainWhenRaisedAsTheLastOneLeaves()
        {
            var ui = StartAtStation();
            var shop = ui.shopScreen;
            var alert = DerelictsDialogueUI.Instance.alertPopup;
            var inventory = GameManager.State.Inventory;
            while (inventory.GetItemCount(null) < inventory.Length)
            {
                inventory.AddItem(InventoryItem.CreateItemNamed("Stim Pack"));
            }
            Click(ui, "ShopButton");
            GameHarness.RunFrames(30);
            var stock = shop.inventoryPanel.Inventory;
            var item = stock.GetAllItems().OrderBy(i => i.BuyPrice).First();
            ClickSlot(shop.inventoryPanel.GetSlot(100 + System.Array.IndexOf(stock.Items, item)));

            // With the inventory full, buying raises the alert; it shows, then slides out.
            Click(shop.detailsPanel, "TradeButton");
            GameHarness.RunFrames(5);
            Assert.True(alert.IsVisible);
            Assert.Equal("Inventory full", alert.content.text);
            Assert.Equal(500, GameManager.State.Credits);
            GameHarness.RunUntil(() => !alert.IsVisible);

            // Raised again while it slides out, it comes back and stays for its time.
            GameHarness.RunFrames(3);
            Click(shop.detailsPanel, "TradeButton");
            GameHarness.RunFrames(30);
            Assert.True(alert.gameObject.activeSelf, "the alert raised again is not on screen");

            // Once that one has left, the next one shows as well.
            GameHarness.RunUntil(() => !alert.gameObject.activeSelf);
            Click(shop.detailsPanel, "TradeButton");
            GameHarness.RunFrames(5);
            Assert.True(alert.gameObject.activeSelf, "the next alert is not on screen");
        }

        private static void AcceptContract(BarScreen bar, string title)
        {
            var button = bar.contractsPanel.contractListLayout.GetComponentsInChildren<ContractButton>()
                .FirstOrDefault(b => b.titleText.text == title.ToUpper());
            Assert.True(button != null, title + " is not offered at the bar");
            button.GetComponent<Button>().onClick.Invoke();
            Click(bar.contractsPanel.detailsPanel, "AcceptButton");
        }

        private static void ReopenBar(BaseUIManager ui)
        {
            Click(ui.barScreen, "CloseButton");
            GameHarness.RunFrames(30);
            Click(ui, "BarButton");
            GameHarness.RunFrames(30);
        }

        [Fact]
        public void Contracts_AcceptTrackCompleteAndGovernor()
        {
            var ui = StartAtStation();
            Click(ui, "BarButton");
            GameHarness.RunFrames(30);

            // Taking the contract starts its quest; the quest log lists it.
            AcceptContract(ui.barScreen, "Salvage Run");
            Assert.Equal(QuestState.Active, QuestLog.GetQuestState("Salvage Run"));
            Assert.Equal(QuestState.Active, QuestLog.GetQuestEntryState("Salvage Run", 1));
            AcceptContract(ui.barScreen, "Raider Bounty");
            Click(ui, "ScannerButton");
            Click(ui.scannerCanvasGroup, "QuestLogButton");
            Assert.True(ui.IsQuestLogVisible);
            var listed = ui.questLogPanel.questListLayout.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToList();
            Assert.Contains("SALVAGE RUN", listed);
            Assert.Contains("RAIDER BOUNTY", listed);
            Click(ui.scannerCanvasGroup, "CloseButton");
            GameHarness.RunFrames(30);

            // Item goal: two crates finish the first step and open "return to the bar".
            Lua.Run("AddItem(\"Salvage Crate\")");
            Assert.Equal(1, DialogueLua.GetQuestField("Salvage Run", "Entry_1_Progress").AsInt);
            Lua.Run("AddItem(\"Salvage Crate\")");
            Assert.Equal(QuestState.Success, QuestLog.GetQuestEntryState("Salvage Run", 1));
            Assert.Equal(QuestState.Active, QuestLog.GetQuestEntryState("Salvage Run", 2));

            // Kill goal: two raiders.
            var raider = Resources.Load<UnitTemplate>("UnitTemplates/Enemies/Raider");
            Events.UnitKilled(raider.GetUnit());
            Events.UnitKilled(raider.GetUnit());
            Assert.Equal(QuestState.Active, QuestLog.GetQuestEntryState("Raider Bounty", 2));

            // Completing pays the payment with the crew's bonus and takes the crates.
            int credits = GameManager.State.Credits;
            int reward = GameManager.State.GetQuestRewardWithBonus(200);
            Assert.True(reward >= 200);
            ReopenBar(ui);
            AcceptContract(ui.barScreen, "Salvage Run");
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Salvage Run"));
            Assert.Equal(credits + reward, GameManager.State.Credits);
            Assert.Equal(0, GameManager.State.Inventory.GetItemCount("Salvage Crate"));

            // The governor's conversation runs, then the office closes by itself.
            Click(ui.barScreen, "CloseButton");
            GameHarness.RunFrames(30);
            Click(ui, "GovernorButton");
            Assert.Equal(BaseUIManager.UIState.Governor, ui.State);
            GameHarness.RunUntil(() => ui.State == BaseUIManager.UIState.Base);
            Assert.True(DialogueLua.GetVariable("Met_Governor").AsBool);
        }

        [Fact]
        public void GovernorsFirstMeetingPaysAnAdvanceThatTheDialogueCreditsShow()
        {
            var ui = StartAtStation();
            int credits = GameManager.State.Credits;
            var display = DerelictsDialogueUI.Instance.creditPanel;
            // Enabled at boot, the display follows the new run's credits, so the sum counts up from them.
            GameHarness.RunUntil(() => display.text.text == credits + "cc");

            // The conversation's last line runs AddCredits(100): the credits rise into view with the sum.
            Click(ui, "GovernorButton");
            GameHarness.RunUntil(() => GameManager.State.Credits != credits);
            Assert.Equal(credits + 100, GameManager.State.Credits);
            Assert.True(display.IsVisible);
            Assert.StartsWith("+100", display.popupText.text);
            GameHarness.RunUntil(() => !display.IsVisible);
            Assert.Equal((credits + 100) + "cc", display.text.text);
        }

        [Fact]
        public void SaveAndLoad_FromTheSettingsPanel()
        {
            var ui = StartAtStation();
            var saves = GameManager.SaveManager;
            // Arriving at the station saved the run once.
            Assert.Single(saves.GetAllSaveFileNames());

            var soldier = GameManager.State.Characters[0];
            Lua.Run("AddXP(\"" + soldier.Name + "\", 150) AddItem(\"Stim Pack\")");
            GameManager.State.UseCredits(123);
            QuestLog.StartQuest("Salvage Run");
            var names = GameManager.State.Characters.Select(c => c.Name).ToList();
            var ships = GameManager.State.Starmap.Select(ship => ship.ShipName).ToList();

            Click(ui, "MenuButton");
            Click(ui.pauseMenu, "SettingsButton");
            var settings = ui.pauseMenu.settingsPanel;
            Click(settings, "SaveButton");
            var header = saves.GetAllSaveFiles().Single();
            Assert.Equal(GameManager.Instance.CrewName, header.Title);
            Assert.Equal("Level 2 - Deep Sky Station", header.Details);

            // Changes after the save are undone by loading it back.
            GameManager.State.UseCredits(100);
            GameManager.State.Inventory.SetItem(GameManager.State.Inventory.FindIndex("Stim Pack"), null);
            QuestLog.SetQuestState("Salvage Run", QuestState.Success);
            Click(settings, "LoadButton");
            GameHarness.RunUntil(() => GameSceneManager.Instance.ActiveScene == ActiveScene.Base && !GameSceneManager.Instance.IsInTransition);
            Assert.Equal(500 - 123, GameManager.State.Credits);
            Assert.Equal(1, GameManager.State.Inventory.GetItemCount("Stim Pack"));
            Assert.Equal(QuestState.Active, QuestLog.GetQuestState("Salvage Run"));
            Assert.Equal(names, GameManager.State.Characters.Select(c => c.Name).ToList());
            Assert.Equal(2, GameManager.State.Characters[0].Level);
            Assert.Equal(ships, GameManager.State.Starmap.Select(ship => ship.ShipName).ToList());

            // The dialogue's DeleteCurrentSave removes the file.
            Lua.Run("DeleteCurrentSave()");
            Assert.Empty(saves.GetAllSaveFileNames());
        }

        [Fact]
        public void Settings_AppliedAreKeptAndCancelledAreDropped()
        {
            var ui = StartAtStation();
            Click(ui, "MenuButton");
            Click(ui.pauseMenu, "SettingsButton");
            var settings = ui.pauseMenu.settingsPanel;
            settings.groupButtonLayout.GetChild(0).GetComponent<Button>().onClick.Invoke();
            var tips = settings.contentLayout.GetComponentsInChildren<SettingsToggle>().Single(t => t.SettingName == GameSettings.ShowTutorialTips);
            var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };

            tips.toggle.OnPointerClick(click);
            settings.OnApplyButton();
            Assert.False(settings.IsVisible);
            Assert.Equal(0, PlayerPrefs.GetInt(GameSettings.ShowTutorialTips));

            settings.Show(true);
            tips.toggle.OnPointerClick(click);
            Assert.True(GameManager.Settings.GetBool(GameSettings.ShowTutorialTips));
            settings.OnCancelButton();
            Assert.False(GameManager.Settings.GetBool(GameSettings.ShowTutorialTips));
        }

        [Fact]
        public void PauseMenu_ResumeSettingsAndSaveQuitToTheMainMenu()
        {
            var ui = StartAtStation();
            var menu = ui.pauseMenu;

            Click(ui, "MenuButton");
            Assert.True(menu.IsVisible);
            Click(menu, "ResumeButton");
            Assert.False(menu.IsVisible);

            // Settings hides the menu; closing the settings brings it back.
            Click(ui, "MenuButton");
            Click(menu, "SettingsButton");
            GameHarness.RunFrames(30);
            Assert.True(menu.settingsPanel.IsVisible);
            Assert.False(menu.gameObject.activeSelf);
            Click(menu.settingsPanel, "CancelButton");
            GameHarness.RunFrames(30);
            Assert.False(menu.settingsPanel.IsVisible);
            Assert.True(menu.gameObject.activeSelf);

            // Save & Quit saves the run and leaves the station for the main menu, whose Continue
            // brings the saved run back.
            GameManager.State.UseCredits(123);
            Click(menu, "SaveQuitButton");
            GameHarness.RunUntil(() => GameManager.Instance.IsInMainMenu);
            Assert.True(Object.FindObjectOfType<BaseUIManager>() == null);
            Assert.True(GameManager.Instance.continueButton.interactable);
            GameManager.State.UseCredits(100);
            GameManager.Instance.continueButton.onClick.Invoke();
            GameHarness.RunUntil(() => GameSceneManager.Instance.ActiveScene == ActiveScene.Base && !GameSceneManager.Instance.IsInTransition);
            Assert.Equal(500 - 123, GameManager.State.Credits);
        }

        [Fact]
        public void Credits_RollAndCancelBackToTheMenu()
        {
            GameHarness.Boot();
            var credits = GameManager.Instance.creditsPanel;

            Click(GameManager.Instance.mainMenu, "CreditsButton");
            Assert.False(GameManager.Instance.IsInMainMenu);
            Assert.True(credits.gameObject.activeSelf);
            Assert.Equal(credits.creditsText.text, credits.textField.text);
            GameHarness.RunFrames(60);
            Assert.True(credits.scrollRect.verticalNormalizedPosition < 1f);

            // The cancel key (Escape, through InputManager.onCancel) hides the roll and the menu comes back.
            Input.PressKey(KeyCode.Escape);
            GameHarness.RunUntil(() => GameManager.Instance.IsInMainMenu);
            Assert.False(credits.gameObject.activeSelf);
            Assert.Null(InputManager.Instance.onCancel);
        }

        [Fact]
        public void TutorialTips_ShownOnceEachWhileTheSettingIsOn()
        {
            var ui = StartAtStation();
            var bark = DerelictsDialogueUI.Instance.barkUI;
            System.Action leaveTheBar = () =>
            {
                Click(ui, "BarButton");
                GameHarness.RunFrames(30);
                Click(ui.barScreen, "CloseButton");
                GameHarness.RunUntil(() => ui.State == BaseUIManager.UIState.Base);
                GameHarness.RunFrames(2);
            };

            // Back at the hub the base introduction is raised; with the setting off nothing shows.
            GameManager.Settings.SetValue(GameSettings.ShowTutorialTips, false);
            leaveTheBar();
            Assert.False(bark.IsPlaying);
            Assert.False(DialogueLua.GetVariable("01_Base_Introduction_Shown").AsBool);

            GameManager.Settings.SetValue(GameSettings.ShowTutorialTips, true);
            leaveTheBar();
            Assert.True(bark.IsPlaying);
            Assert.StartsWith("This is the station.", bark.speechBubble.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            Assert.True(DialogueLua.GetVariable("01_Base_Introduction_Shown").AsBool);
            bark.OnContinue();
            GameHarness.RunFrames(30);
            Assert.False(bark.IsPlaying);

            // Shown once: the next return to the hub raises it again, and no tip shows.
            leaveTheBar();
            Assert.False(bark.IsPlaying);
        }

        [Fact]
        public void Authoring_SavedTablesCardsAndItemsReadBack()
        {
            GameHarness.Boot();
            // Write into a copy of the data folder, never over the shipped Assets.
            string shipped = Application.dataPath;
            string copy = System.IO.Path.Combine(Application.persistentDataPath, "Assets");
            string xml = System.IO.Path.Combine(copy, DatabaseManager.DatabaseXMLPath);
            foreach (var folder in new[] { "Characters", "Items", "Cards/Weapon" })
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(xml, folder));
            }
            try
            {
                Application.dataPath = copy;
                var ability = Database.Instance.GetEntry<CharacterAbility>("Ability_0BA201");
                ability.Name = "Suppressing Fire";
                var item = Database.Instance.GetEntry<InventoryItem>("Item_0BA004");
                var card = Database.Instance.GetEntry<Card>("Card_0BA101");

                // A new card gets an ID no entry uses.
                var newId = Card.CreateID();
                Assert.StartsWith("Card_", newId.ToString());
                Assert.Null(Database.Instance.GetEntry<Card>(newId.ToString()));
                card.DatabaseID = newId;

                DatabaseManager.SaveAbilitiesToXML();
                DatabaseManager.SaveInventoryItemToXML(item);
                DatabaseManager.SaveCardToXML(card);

                // The database bundle is built from the folder they are written to: they read back
                // into the same entries.
                DatabaseManager.Load();
                Assert.Equal("Suppressing Fire", Database.Instance.GetEntry<CharacterAbility>("Ability_0BA201").Name);
                Assert.Equal("Card_0BA101", Database.Instance.GetEntry<CharacterAbility>("Ability_0BA201").CardId);
                var readItem = Database.Instance.GetEntry<InventoryItem>("Item_0BA004");
                Assert.Equal("Stim Pack", readItem.Name);
                Assert.Equal("AddEnergy(20) return true", readItem.GetProperty<ScriptsProperty>().OnUseScript);
                Assert.Equal("Covering Fire", Database.Instance.GetEntry<Card>(newId.ToString()).Name);
            }
            finally
            {
                Application.dataPath = shipped;
                DatabaseManager.Load();
            }
        }
    }
}
