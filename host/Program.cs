// The start: points the engine stand-in at the game's Assets folder, registers the scenes, loads
// scene 0 and runs frames until the game waits for the player at the main menu (or a frame limit
// passes). Debug.Log prints the game's log to the console.
using System;
using System.IO;
using Derelicts;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    private const int MaxFrames = 60 * 60;

    public static int Main(string[] args)
    {
        string assets = FindAssets();
        if (assets == null)
        {
            Console.Error.WriteLine("Assets folder not found (run from the repository root).");
            return 1;
        }
        Application.dataPath = assets;

        GameScenes.Register();
        SceneManager.LoadScene(GameScenes.LoadingScene);

        int frames = EngineLoop.RunUntil(() => GameManager.HasInstance && GameManager.Instance.IsInMainMenu, MaxFrames);
        bool waiting = GameManager.HasInstance && GameManager.Instance.IsInMainMenu;
        Console.WriteLine(waiting
            ? string.Format("Main menu reached after {0} frames; waiting for the player.", frames)
            : string.Format("Stopped after {0} frames without reaching the main menu.", frames));
        return 0;
    }

    /// <summary>
    /// The Assets folder beside the working directory or one of its parents, else beside the
    /// executable or one of its parents.
    /// </summary>
    public static string FindAssets()
    {
        foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            var dir = new DirectoryInfo(start);
            while (dir != null)
            {
                var candidate = Path.Combine(dir.FullName, "Assets");
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
                dir = dir.Parent;
            }
        }
        return null;
    }
}
