-- The dialogue database: actors, quests and variables (Dialogue System tables, keyed by table index).

-- ID 0 is the narrator (the dialogue UI's narratorId): its lines are centred.
Actor = {
  Narrator = { ID = 0, Name = "Narrator", IsPlayer = false, TileNPCTags = "", FlipPortrait = false },
  Player = { ID = 1, Name = "Player", IsPlayer = true, TileNPCTags = "", FlipPortrait = false },
  Trader = { ID = 2, Name = "Trader", IsPlayer = false, TileNPCTags = "", FlipPortrait = false },
  Governor = { ID = 3, Name = "Governor", IsPlayer = false, TileNPCTags = "", FlipPortrait = false },
}

Item = {
  Recover_the_Logs = {
    Name = "Recover the Logs", Group = "Main", State = "unassigned", Tags = "Tier1",
    Description = "Find the flight recorder of the [SHIP].", Used = false, Is_Contract = false,
    Ship = "", Payment = 0, Goal = 1, Progress = 0,
    Entry_Count = 1, Entry_1 = "Reach the bridge", Entry_1_State = "active",
  },
  Power_Cells = {
    Name = "Power Cells", Group = "Side", State = "unassigned", Tags = "Tier1",
    Description = "Salvage power cells from the [SHIP].", Used = false, Is_Contract = false,
    Ship = "", Payment = 0, Goal = 3, Progress = 0, Item_Goal = "Power Cell",
    Entry_Count = 1, Entry_1 = "Collect 3 power cells", Entry_1_State = "active",
  },
  Clear_the_Hold = {
    Name = "Clear the Hold", Group = "Side", State = "unassigned", Tags = "Contract",
    Description = "Drive the raiders out of the [SHIP]'s hold.", Used = false, Is_Contract = true,
    Ship = "", Payment = 300, Goal = 3, Progress = 0, Kill_Goal = "Raider",
    Entry_Count = 1, Entry_1 = "Defeat 3 raiders", Entry_1_State = "unassigned",
  },
  Salvage_Run = {
    Name = "Salvage Run", Group = "Contract", State = "unassigned", Tags = "Contract",
    Description = "A broker pays for sealed salvage crates.", Used = false, Is_Contract = true,
    Ship = "", Payment = 200,
    Entry_Count = 2, Entry_1 = "Bring back 2 salvage crates", Entry_1_State = "unassigned",
    Entry_1_Item_Goal = "Salvage Crate", Entry_1_Goal = 2, Entry_1_Progress = 0,
    Entry_2 = "Return to the bar for payment", Entry_2_State = "unassigned",
  },
  Raider_Bounty = {
    Name = "Raider Bounty", Group = "Contract", State = "unassigned", Tags = "Contract",
    Description = "The station pays a bounty on raiders.", Used = false, Is_Contract = true,
    Ship = "", Payment = 150,
    Entry_Count = 2, Entry_1 = "Defeat 2 raiders", Entry_1_State = "unassigned",
    Entry_1_Kill_Goal = "Raider", Entry_1_Goal = 2, Entry_1_Progress = 0,
    Entry_2 = "Return to the bar for payment", Entry_2_State = "unassigned",
  },
}
Quest = Item

Variable = {
  Alert = "",
  AllyIsDead = false,
}

-- A conversation's Entries: the first is where it starts; each entry's Links lead on to the entries whose
-- Conditions hold. Script runs when an entry is reached; the game's Lua functions are in DialogueHelpers.
-- Player entries linked together make a response menu (Menu_Text on the buttons). Text only: a bark.
Conversation = {
  -- Ship encounters.
  Trader_Greeting = { Title = "Trader_Greeting", ID = 1, Actor = "Player", Conversant = "Trader", Entries = {
    { ID = 0, Actor = "Player", Links = { 1 } },
    { ID = 1, Actor = "Trader", Dialogue_Text = "Power cells, straight off a wreck. Take one, I've got plenty.",
      Script = 'Variable["Trader_Met"] = true; if GetQuestState("Power Cells") == "unassigned" and GetQuestShip("Power Cells") == GetShipName() then SetQuestState("Power Cells", "active") end',
      Links = { 2, 3 } },
    { ID = 2, Actor = "Player", Menu_Text = "Take a power cell.", Dialogue_Text = "We'll take one, thanks.",
      Script = 'AddItem("Power Cell")', Links = { 4 } },
    { ID = 3, Actor = "Player", Conditions = 'SkillCheck("Speech", 2)', Menu_Text = "[Speech] Ask for a recharge.",
      Dialogue_Text = "Spare some charge for our suits? We'll send customers your way.", Script = 'AddEnergy(10)', Links = { 5 } },
    { ID = 4, Actor = "Trader", Dialogue_Text = "Safe travels." },
    { ID = 5, Actor = "Trader", Dialogue_Text = "Ha! Fine, plug in over there." },
  } },
  Landing_Pilot = { Title = "Landing_Pilot", Text = "Docked. I'll keep the engines warm." },
  Low_Energy = { Title = "Low_Energy", Text = "Power is running low. We should head back to the landing room." },
  Bridge_Console = { Title = "Bridge_Console", ID = 2, Actor = "Player", Conversant = "Player", Entries = {
    { ID = 0, Actor = "Player", Links = { 1 } },
    { ID = 1, Actor = "Player", Dialogue_Text = "The console still has power. Pulling the deck plans.",
      Script = 'AddEnergy(5); ScanTileNamed("Bridge", 1); SetQuestEntryState("Recover the Logs", 1, "success"); SetQuestState("Recover the Logs", "success")' },
  } },
  Governor_Intro = { Title = "Governor Intro", ID = 3, Actor = "Player", Conversant = "Governor", Entries = {
    { ID = 0, Actor = "Player", Links = { 1 } },
    { ID = 1, Actor = "Governor", Dialogue_Text = "So you're the new salvage crew. This station runs on what you bring back.", Links = { 2 } },
    { ID = 2, Actor = "Player", Dialogue_Text = "Then it won't run short.", Links = { 3 } },
    { ID = 3, Actor = "Governor", Dialogue_Text = "Good. The bar has contracts for you.", Script = 'if not Variable["Met_Governor"] then AddCredits(100) end Variable["Met_Governor"] = true' },
  } },
  -- Enemy spawns (EnemySpawns.csv): StartCombat() starts the fight when the conversation ends.
  Raiders_Ambush = { Title = "Raiders_Ambush", ID = 4, Actor = "Player", Conversant = "Narrator", Entries = {
    { ID = 0, Actor = "Player", Links = { 1 } },
    { ID = 1, Actor = "Narrator", Dialogue_Text = "Raiders step out from behind the crates, guns raised.", Links = { 2 } },
    { ID = 2, Actor = "Player", Dialogue_Text = "Raiders! Weapons up.", Script = 'StartCombat()' },
  } },
  Drones_Ambush = { Title = "Drones_Ambush", ID = 5, Actor = "Player", Conversant = "Narrator", Entries = {
    { ID = 0, Actor = "Player", Links = { 1 } },
    { ID = 1, Actor = "Narrator", Dialogue_Text = "Security drones whir awake and turn their lenses on the crew.", Links = { 2 } },
    { ID = 2, Actor = "Player", Dialogue_Text = "Security drones, hostile.", Script = 'StartCombat()' },
  } },
  -- Tutorial tips (TutorialTips barks each once).
  Tutorial_01_Base_Introduction = { Title = "Tutorial_01_Base_Introduction", Text = "This is the station. Open the starmap to pick a derelict, or visit the bar, shop and medical bay." },
  Tutorial_03_Inside_PDA = { Title = "Tutorial_03_Inside_PDA", Text = "The scanner shows the ship map. Scanning costs energy but uncovers the rooms around you." },
  Tutorial_05_EP_Used = { Title = "Tutorial_05_EP_Used", Text = "Every step costs energy. Keep enough to get back to the landing room." },
  Tutorial_06_Battle = { Title = "Tutorial_06_Battle", Text = "Play cards from each crew member's hand, then end the turn." },
  Tutorial_07_Loot = { Title = "Tutorial_07_Loot", Text = "Take what you need. Loot left behind after a battle is gone; a searched room keeps the rest." },
  Tutorial_08_MissionCheckpoint = { Title = "Tutorial_08_MissionCheckpoint", Text = "A mission step is done. The quest log shows what is next." },
  Tutorial_09_LevelUp = { Title = "Tutorial_09_LevelUp", Text = "Level up! Spend ability points in the crew screen." },
  Tutorial_10_EP_Low = { Title = "Tutorial_10_EP_Low", Text = "Energy is low. Head back to the landing room before it runs out." },
  Tutorial_11_Recharge = { Title = "Tutorial_11_Recharge", Text = "Launching from the starmap buys back missing energy for credits." },
  Tutorial_14_MedBay = { Title = "Tutorial_14_MedBay", Text = "A crew member fell. The medical bay revives them for credits." },
  Tutorial_15_MissionCompleted = { Title = "Tutorial_15_MissionCompleted", Text = "Mission completed. The reward is paid." },
}
