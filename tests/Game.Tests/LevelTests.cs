/*
 * Plays the levels through CGameRun input scripts and checks the player positions, camera angles,
 * skull counts, results, saved score files and profiles printed by "show" steps. The shared step
 * arrays are reused by ScreensTests. Runs inside one test share the save folder, so a later run
 * sees what an earlier one unlocked or saved.
 */
using System.IO;
using Xunit;

namespace Monastery2.Tests
{
    public class LevelTests
    {
        /// <summary>
        /// Enter picks DemoLevel1, and the second Enter leaves the loading screen, which the first
        /// test below prints between them.
        /// </summary>
        internal static readonly string[] PlayDemoLevel1 = { "Enter", "", "Enter" };
        /// <summary>
        /// With no saved game, NewGame is the selected entry after the purchase, as FrontEndTests
        /// shows.
        /// </summary>
        internal static readonly string[] BuyAndStartNewGame = { "", "!buy", "Enter", "", "Enter", "", "Enter" };
        /// <summary>
        /// Each move ends on a skull: two for the Crypt, matching its 0/2 count, and three for the
        /// Cloister, matching "Find the 3 skulls".
        /// </summary>
        internal static readonly string[] PickCryptSkulls = { "[30] W", "[90] D" };
        internal static readonly string[] PickCloisterSkulls = { "[30] W", "[90] D", "[90] S" };
        /// <summary>
        /// The untargeted wait lets the level end before the results are printed.
        /// </summary>
        internal static readonly string[] SeeResults = { "[70]", "show" };

        public LevelTests()
        {
            CGameRun.NewSaveFolder();
        }

        [Fact]
        public void DemoLevelsOpenTheLoadingScreenThenPlayWithTheDisplay()
        {
            string first = CGameRun.Run([.. PlayDemoLevel1, "show"]);
            // Down selects DemoLevel2. The first show prints the loading screen with the level
            // texts and weapon, and the second show prints play after Enter.
            string second = CGameRun.Run("", "Down", "", "Enter", "show", "Enter", "show");

            Assert.Contains("level Crypt: Playing", first);
            Assert.Contains("  Items: 0/2", first);
            Assert.Contains("  LevelDescription: The cloister at midnight", second);
            Assert.Contains("  ObjectiveDescription: Find the 3 skulls", second);
            Assert.Contains("  MachineGun:", second);
            Assert.DoesNotContain("  SubMachineGun:", second);
            Assert.Contains("open PlayerDisplay", second);
            Assert.Contains("level Cloister: Playing", second);
            // Opening the loading screen directly with a null argument must not throw.
            Assert.Null(Record.Exception(() => Engine.Gui.API.LayerManager.OpenLayer("LoadingScreen", null)));
        }

        [Fact]
        public void WalkingRunsForwardWalksSidewaysAndStopsOffTheFirstPersonCamera()
        {
            // Six W steps move 0.59 forward, and six A steps move 0.20 sideways. After Tab back,
            // the stick pulled back leaves z at 0.39, which is 0.20 below 0.59. So the W given
            // under Overview1 added nothing to z.
            string screen = CGameRun.Run([.. PlayDemoLevel1, "[6] W", "show", "[6] A", "show", "Tab", "[6] W", "show", "Tab", "[6] stick=0,-1", "show", "[6]", "show"]);

            Assert.Contains("Player One: Playing at (0.00, 0.00, 0.59)", screen);
            Assert.Contains("camera FirstPerson1 at (0.00, 1.65, 0.59)", screen);
            Assert.Contains("Player One: Playing at (0.20, 0.00, 0.59)", screen);
            Assert.Contains("camera Overview1", screen);
            Assert.Contains("Player One: Playing at (0.20, 0.00, 0.39)", CGameRun.LastLine(screen, "Player One"));
        }

        [Fact]
        public void RunningDrainsEnduranceDownToWalkingSpeed()
        {
            string screen = CGameRun.Run([.. PlayDemoLevel1, "[240] W", "show", "[60] W", "show"]);

            // The 8 skips ", 0.00, ", and the next five characters are the z value, for example
            // "0.59". The invariant culture keeps the dot as the decimal sign.
            float Z(string line) => float.Parse(line.Substring(line.IndexOf(", 0.00, ") + 8, 5), System.Globalization.CultureInfo.InvariantCulture);
            // The last section header belongs to the final show, so cutting there keeps the
            // position printed after the 240 running steps.
            float before = Z(CGameRun.LastLine(screen.Substring(0, screen.LastIndexOf("[DemoGameMode]")), "Player One"));
            float after = Z(CGameRun.LastLine(screen, "Player One"));
            // Once endurance is spent, 60 more W steps add about 2.0 to z, compared to one decimal
            // place.
            Assert.Equal(2.0f, after - before, 1);
        }

        [Fact]
        public void MouseAndRightStickTurnTheCamera()
        {
            string screen = CGameRun.Run([.. PlayDemoLevel1, "[5] mouse.move=100,0", "[10] look=0,-1", "show"]);

            Assert.Contains("yaw -75 pitch 10", CGameRun.LastLine(screen, "camera FirstPerson1"));
        }

        [Fact]
        public void EachSkullCountsOnceAndAllOfThemEndTheLevel()
        {
            // The extra 30-step wait on the first skull must not count it again. Items stays 1/2,
            // and the pick sound appears exactly twice, so the split yields three pieces.
            string screen = CGameRun.Run([.. PlayDemoLevel1, "[30] W", "[30]", "show", "[90] D", .. SeeResults]);

            Assert.Contains("  Items: 1/2", screen);
            Assert.Equal(2, screen.Split("sound SkullPick").Length - 1);
            Assert.Contains("open BlackScreen", screen);
            Assert.Contains("  LevelCompleted: Level completed", screen);
        }

        [Fact]
        public void ResultsShowTheScoreAndTheCampaignSubmitsTheTotalAndSavesWhenTheGameEndsOnThem()
        {
            string screen = CGameRun.Run([.. BuyAndStartNewGame, .. PickCryptSkulls, .. SeeResults]);

            Assert.DoesNotContain("  GameOver:", screen);
            Assert.Contains("  Gamertag: Player One", screen);
            Assert.Contains("  LevelTime:    Level time:  0m01s", screen);
            // One Crypt run scores 679, and that is also the campaign total after the first level.
            Assert.Contains("  LevelScore:   Level score:    679", screen);
            Assert.Contains("  TotalScore:   Total score:    679", screen);
            string folder = System.Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
            // Both files hold a single tab-separated entry ending in the player name and the 679
            // total.
            Assert.Equal("1\t0\tPlayer One\t679", File.ReadAllText(Path.Combine(folder, "scores-local.txt")).Trim());
            Assert.Equal("1\t0\tPlayer One\t679", File.ReadAllText(Path.Combine(folder, "scores-global.txt")).Trim());
            Assert.True(File.Exists(Path.Combine(folder, "profile-Player One.dat")));
        }

        [Fact]
        public void TheDemoAdvancesWithoutSavingAndClosesAfterTheLastLevel()
        {
            // The demo shows results for both levels, then closes straight into the main menu with
            // no epilogue. It writes no profile.
            string screen = CGameRun.Run([.. PlayDemoLevel1, .. PickCryptSkulls, "[70]", "Enter", "", "Enter", .. PickCloisterSkulls, "[70]", "Enter", "show"]);

            Assert.Equal(2, screen.Split("open LevelResults").Length - 1);
            Assert.DoesNotContain("open Epilogue", screen);
            Assert.Contains("close DemoGameMode\nopen MainMenu", screen.Replace("\r", ""));
            string folder = System.Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
            Assert.False(File.Exists(Path.Combine(folder, "profile-Player One.dat")));
        }

        [Fact]
        public void TheCampaignUnlocksSavesAndShowsTheEpilogueAfterTheFinalStage()
        {
            string screen = CGameRun.Run([.. BuyAndStartNewGame, .. PickCryptSkulls, "[70]", "Enter", "", "Enter", .. PickCloisterSkulls, .. SeeResults, "Enter", "", "Enter", "show"]);

            Assert.Contains("level Cloister", screen);
            // After the final stage the epilogue opens right after the results, and ResumeGame
            // then appears in the last main menu.
            Assert.Contains("open LevelResults\nopen Epilogue", screen.Replace("\r", ""));
            Assert.Contains("close SinglePlayerGameMode", screen);
            Assert.Contains("> ResumeGame: Resume game", screen.Substring(screen.LastIndexOf("[MainMenu]")));
        }

        [Fact]
        public void ResumeStartsAtTheHighestUnlockedLevelAfterARestart()
        {
            // The first run only completes the Crypt and leaves its results, which saves progress
            // for the next runs.
            CGameRun.Run([.. BuyAndStartNewGame, .. PickCryptSkulls, "[70]", "Enter"]);
            // ResumeGame is the selected entry, so Enter loads the Cloister. The total 1356 is the
            // 679 carried from the Crypt plus this level's 679.
            string resumed = CGameRun.Run(["", "!buy", "Enter", "", "Enter", "show", "Enter", .. PickCloisterSkulls, .. SeeResults]);
            // Down moves to NewGame. Starting over asks to overwrite the save, and after
            // confirming, the total restarts at 679.
            string newGame = CGameRun.Run(["", "!buy", "Enter", "", "Down", "", "Enter", "show", "Enter", "", "Enter", "show", .. PickCryptSkulls, .. SeeResults]);

            Assert.Contains("level Cloister: Loading", resumed);
            Assert.Contains("  TotalScore:   Total score:   1356", resumed);
            Assert.Contains("open OverwriteSavedGameDialog", newGame);
            Assert.Contains("level Crypt: Playing", newGame);
            Assert.Contains("  TotalScore:   Total score:    679", newGame);
        }

        [Fact]
        public void PauseStopsThePlayerUntilResumedAndQuitReturnsToTheMainMenu()
        {
            // Keyboard Escape and Enter, then pad Start and A, each pause and resume the level. W
            // steps while paused must not move the player.
            string screen = CGameRun.Run([.. PlayDemoLevel1, "Escape", "[6] W", "show", "Enter", "[6] W", "show", "pad.Start", "", "pad.A", "", "[6] W", "show", "pad.Start", "", "Down", "", "Down", "", "Enter", "show"]);

            Assert.Contains("level Crypt: Playing, paused", screen);
            Assert.Contains("Player One: Playing at (0.00, 0.00, 0.00)", screen);
            Assert.Contains("close PauseMenu", screen);
            Assert.Contains("Player One: Playing at (0.00, 0.00, 0.59)", screen);
            // Two unpaused W blocks of six steps give 2 × 0.59 = 1.18.
            Assert.Contains("Player One: Playing at (0.00, 0.00, 1.18)", screen);
            // Quitting from the pause menu closes the game mode and opens the main menu before the
            // pause menu closes.
            Assert.Contains("close DemoGameMode\nopen MainMenu\nclose PauseMenu", screen.Replace("\r", ""));
        }
    }
}
