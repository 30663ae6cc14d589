-- The dialogue database: actors, quests and variables (Dialogue System tables, keyed by table index).

Actor = {
  Player = { Name = "Player", IsPlayer = true, TileNPCTags = "", FlipPortrait = false },
  Trader = { Name = "Trader", IsPlayer = false, TileNPCTags = "", FlipPortrait = false },
  Governor = { Name = "Governor", IsPlayer = false, TileNPCTags = "", FlipPortrait = false },
}

Item = {
  Recover_the_Logs = {
    Name = "Recover the Logs", Group = "Main", State = "unassigned", Tags = "Tier1",
    Description = "Find the flight recorder of the [SHIP].", Used = false, Is_Contract = false,
    Ship = "", Payment = 0, Goal = 1, Progress = 0,
    Entry_Count = 1, Entry_1 = "Reach the bridge", Entry_1_State = "unassigned",
  },
  Power_Cells = {
    Name = "Power Cells", Group = "Side", State = "unassigned", Tags = "Tier1",
    Description = "Salvage power cells from the [SHIP].", Used = false, Is_Contract = false,
    Ship = "", Payment = 0, Goal = 3, Progress = 0, Item_Goal = "Power Cell",
    Entry_Count = 1, Entry_1 = "Collect 3 power cells", Entry_1_State = "unassigned",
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

Conversation = {
  -- Ship encounters: each conversation's Script runs the game's Lua functions (DialogueHelpers).
  Trader_Greeting = { Title = "Trader_Greeting", Actor = "Player", Conversant = "Trader",
    Script = 'AddItem("Power Cell"); AddEnergy(10); Variable["Trader_Met"] = true' },
  Landing_Pilot = { Title = "Landing_Pilot", Text = "Docked. I'll keep the engines warm." },
  Bridge_Console = { Title = "Bridge_Console", Actor = "Player", Conversant = "Player",
    Script = 'AddEnergy(5); ScanTileNamed("Bridge", 1)' },
  Governor_Intro = { Title = "Governor Intro", Script = "Variable[\"Met_Governor\"] = true" },
  -- Enemy spawns (EnemySpawns.csv): the fight starts when the conversation ends.
  Raiders_Ambush = { Title = "Raiders_Ambush", Text = "Raiders! Weapons up.", Script = 'StartCombat()' },
  Drones_Ambush = { Title = "Drones_Ambush", Text = "Security drones, hostile.", Script = 'StartCombat()' },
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
