// The station scene (GameSceneManager.BaseSceneIndex): the base's screens and their managers.
using Derelicts;
using UnityEngine;

public static partial class GameScenes
{
    private static void BuildBase()
    {
    }
}
