// Starts the game as the program does (host/GameScenes, the engine stand-in's frame loop) for the tests.
using System;
using System.IO;
using Derelicts;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public static class GameHarness
    {
        /// <summary>
        /// Resets the engine, points it at the repository's Assets folder and a fresh persistent
        /// folder, loads scene 0 and runs frames until the main menu waits for the player.
        /// </summary>
        public static void Boot()
        {
            EngineLoop.Reset();
            Application.dataPath = Program.FindAssets();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            GameScenes.Register();
            SceneManager.LoadScene(GameScenes.LoadingScene);
            RunUntil(() => GameManager.HasInstance && GameManager.Instance.IsInMainMenu);
        }

        /// <summary>
        /// Runs frames until the condition holds; fails the test when it doesn't within the limit.
        /// </summary>
        public static void RunUntil(Func<bool> condition, int maxFrames = 3600)
        {
            EngineLoop.RunUntil(condition, maxFrames);
            Assert.True(condition(), "the game did not get there within " + maxFrames + " frames");
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.RunFrame();
            }
        }
    }
}
