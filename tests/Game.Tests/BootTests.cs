// The boot job (scene 0 loaded and run through the frame loop to the main menu) and the energy and
// credit rules of the GameState it makes.
using System.Collections.Generic;
using Derelicts;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void Boot_ReachesTheMainMenu_WithDatabaseLuaTablesAndAGameState()
        {
            // Boot runs scene 0 through the frame loop until the main menu is up, and every test
            // here starts from it.
            GameHarness.Boot();

            Assert.True(GameManager.Instance.IsInMainMenu);
            Assert.True(GameManager.Instance.mainMenu.gameObject.activeInHierarchy);
            Assert.Equal(1f, GameManager.Instance.mainMenu.alpha);
            Assert.NotEmpty(Database.Instance.GetEntries<CharacterClass>());
            Assert.NotNull(CSVReader.GetTable("Enemies"));
            Assert.Equal(5, Lua.Run("return Vector2.Distance(Vector2.new(0, 0), Vector2.new(2, 3))").AsInt);
            Assert.Equal("function", Lua.Run("return type(GetAbilityValue)").AsString);
            Assert.NotNull(GameManager.State);
            // A freshly made GameState starts with its energy full.
            Assert.Equal(GameManager.State.MaxEnergy, GameManager.State.Energy);
        }

        [Fact]
        public void NewGame_StartedWhileTheBootScreenFadesOut_KeepsTheLoadingScreenUpThroughTheLoad()
        {
            GameHarness.Boot();
            // The boot loading screen is looked up before New Game so that the same object can be
            // watched through the ship load.
            var loading = Object.FindObjectOfType<LoadingScene>();
            var group = loading.GetComponent<CanvasGroup>();
            Assert.True(loading.gameObject.activeSelf, "the boot loading screen has already gone");

            // New Game and Start right away, before the boot loading screen has finished fading out.
            GameManager.Instance.mainMenu.transform.Find("NewGameButton").GetComponent<Button>().onClick.Invoke();
            GameManager.Instance.crewCreationPanel.startButton.onClick.Invoke();
            // This waits until the transition has actually begun; otherwise the loop below could
            // exit at once with nothing checked.
            GameHarness.RunUntil(() => GameSceneManager.Instance.IsInTransition);
            // Throughout the load the loading screen is shown in full.
            for (int frame = 0; frame < 600 && GameSceneManager.Instance.IsInTransition; frame++)
            {
                Assert.True(loading.gameObject.activeSelf);
                Assert.Equal(1f, group.alpha);
                GameHarness.RunFrames(1);
            }
            Assert.Equal(ActiveScene.Base, GameSceneManager.Instance.ActiveScene);
            // Then it fades out over a second: half a second on it is still there.
            GameHarness.RunFrames(30);
            Assert.True(loading.gameObject.activeSelf, "the loading screen went before its fade-out ended");
        }

        [Fact]
        public void GameState_EnergyAndCredits_StayInBounds_AndRaiseTheirEvents()
        {
            GameHarness.Boot();
            var state = GameManager.State;
            // MaxEnergy is set first so that the clamp bound is a known 100 for the pushes below.
            state.MaxEnergy = 100;
            state.Energy = 10;
            state.Credits = 50;
            var energy = new List<(int, int)>();
            var credits = new List<(int, int)>();
            System.Action<int, int> onEnergy = (n, o) => energy.Add((n, o));
            System.Action<int, int> onCredits = (n, o) => credits.Add((n, o));
            Events.OnEnergyChanged += onEnergy;
            Events.OnCreditsChanged += onCredits;
            // Events is static, so the finally block removes the handlers to keep them from
            // recording in later tests.
            try
            {
                Assert.Equal(6, state.UseEnergy(4));
                // A negative use adds energy: 6 + 200 is clamped to MaxEnergy, which gives 100.
                state.UseEnergy(-200);
                Assert.Equal(100, state.Energy);
                Assert.True(state.EnergyAvailable(100));
                Assert.False(state.EnergyAvailable(101));
                Assert.Equal(0, state.UseEnergy(100));
                // Spending 1 from 0 returns a negative value, leaves Energy at 0 and raises no
                // event, so only three pairs are recorded.
                Assert.True(state.UseEnergy(1) < 0, "below zero means out of energy");
                Assert.Equal(0, state.Energy);
                Assert.Equal(new[] { (6, 10), (100, 6), (0, 100) }, energy);
                // With the second argument true, the event fires even though energy stays at 0,
                // recording (0, 0).
                state.UseEnergy(0, true);
                Assert.Equal((0, 0), energy[energy.Count - 1]);

                state.UseCredits(20);
                // Paying -70 adds credits: 30 + 70 gives 100, which shows no cap was hit.
                state.UseCredits(-70);
                Assert.Equal(100, state.Credits);
                // Spending 130 from 100 stops at 0 rather than going negative.
                state.UseCredits(130);
                Assert.Equal(0, state.Credits);
                Assert.Equal(new[] { (30, 50), (100, 30), (0, 100) }, credits);
            }
            finally
            {
                Events.OnEnergyChanged -= onEnergy;
                Events.OnCreditsChanged -= onCredits;
            }
        }
    }
}
