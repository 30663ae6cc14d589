// The combat part of the ship scene: the battlefield, the combat managers and the combat UI.
using Derelicts;
using UnityEngine;

public static partial class GameScenes
{
    /// <summary>
    /// Builds the combat objects inactive and returns their roots; BuildShip activates them with
    /// the rest of the ship scene.
    /// </summary>
    private static GameObject[] BuildCombat()
    {
        return new GameObject[0];
    }
}
