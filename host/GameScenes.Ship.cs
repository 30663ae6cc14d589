// The ship scene (GameSceneManager.ShipSceneIndex): the ship map, the rooms, and the combat part
// (GameScenes.Combat.cs).
using Derelicts;
using UnityEngine;

public static partial class GameScenes
{
    private static void BuildShip()
    {
        var combatRoots = BuildCombat();
        Activate(combatRoots);
    }
}
