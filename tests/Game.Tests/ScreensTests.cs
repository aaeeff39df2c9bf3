/*
 * Checks the options, pause-menu options, aiming assistance, level voice cue and score board
 * through CGameRun input scripts. It reuses the step arrays of LevelTests and CombatTests. Several
 * tests chain runs on one save folder so that settings or scores written by one run are read by
 * the next.
 */
using Xunit;

namespace Monastery2.Tests
{
    public class ScreensTests
    {
        /// <summary>
        /// Three Downs from the demo menu reach Options.
        /// </summary>
        private static readonly string[] OpenOptionsFromTheMainMenu = { "Down", "", "Down", "", "Down", "", "Enter" };

        public ScreensTests()
        {
            CGameRun.NewSaveFolder();
        }

        [Fact]
        public void OptionsShowTheProfileAndKeepTheirChangesAfterARestart()
        {
            // Right raises music from 8 to 9. Down moves to sound, and two Lefts lower it from 8
            // to 6.
            string first = CGameRun.Run([.. OpenOptionsFromTheMainMenu, "show", "Right", "Down", "Left", "", "Left", "show", "Escape"]);
            // The second run reopens Options, then goes back up three entries to start the demo
            // level, so the saved sound volume shows in the level's cue.
            string second = CGameRun.Run([.. OpenOptionsFromTheMainMenu, "show", "Escape", "", "Up", "", "Up", "", "Up", "", "Enter", "", "Enter"]);

            Assert.Contains("> MusicVolume: Music volume < 8 >", first);
            Assert.Contains("  SoundVolume: Sound volume < 8 >", first);
            Assert.Contains("> SoundVolume: Sound volume < 6 >", first);
            Assert.Contains("> MusicVolume: Music volume < 9 >", second);
            Assert.Contains("  SoundVolume: Sound volume < 6 >", second);
            Assert.Contains("sound CryptStart (volume 6)", second);
        }

        [Fact]
        public void OptionsChangedInThePauseMenuApplyOnUnpause()
        {
            string screen = CGameRun.Run([.. LevelTests.PlayDemoLevel1, "Escape", "", "Down", "", "Enter",
                "Down", "", "Down", "Left", "Down", "Right", "Down", "Right", "Down", "", "Down", "", "Down", "Left", "show", "Escape", "", "Escape",
                "[5] mouse.move=100,0", "[10] look=0,-1", "show", "PageUp", "[80] mouse.Left", "[80]", "show"]);

            // After the option changes, the same mouse and stick input as the camera test in
            // LevelTests gives twice the yaw (-150 against -75) and the opposite pitch (-10
            // against 10).
            Assert.Contains("> Rumble: Rumble < Off >", screen);
            Assert.Contains("yaw -150 pitch -10", CGameRun.LastLine(screen, "camera FirstPerson1"));
            // The weapon line is expected on SubMachineGun with the magazine empty, after PageUp
            // and the held left button.
            Assert.Contains("weapon SubMachineGun 0/36 Idle", CGameRun.LastLine(screen, "Player One"));
            // Rumble was set Off, so no rumble line may appear even while firing.
            Assert.DoesNotContain("rumble", screen);
        }

        [Fact]
        public void AimingAssistanceSlowsTheLookOnlyWhenOn()
        {
            string assisted = CGameRun.Run([.. CombatTests.MeetDog, "show"]);
            // This run turns aiming assistance off through Options before meeting the dog. The
            // same look input then gives pitch 50, against 25 with assistance on.
            string unassisted = CGameRun.Run([.. OpenOptionsFromTheMainMenu, "Down", "", "Down", "", "Down", "", "Down", "", "Down", "", "Down", "Left", "Escape", "", "Up", "", "Up", "", "Up", .. CombatTests.MeetDog, "show"]);

            Assert.Contains("pitch 50", CGameRun.LastLine(unassisted, "camera FirstPerson1"));
            Assert.Contains("pitch 25", CGameRun.LastLine(assisted, "camera FirstPerson1"));
        }

        [Fact]
        public void TheLevelPlaysItsVoiceCueWhenPlayBegins()
        {
            string screen = CGameRun.Run(LevelTests.PlayDemoLevel1);

            Assert.Contains("open PlayerDisplay\nsound CryptStart (volume 8)", screen.Replace("\r", ""));
        }

        [Fact]
        public void TheScoreBoardListsTheTotalsScrollsAndTogglesGlobal()
        {
            string[] campaign = [.. LevelTests.PickCryptSkulls, "[70]", "Enter", "", "Enter", .. LevelTests.PickCloisterSkulls, "[70]", "Enter", "", "Enter", "", "Enter"];
            CGameRun.Run([.. LevelTests.BuyAndStartNewGame, .. campaign]);
            // Each campaign submits 679 after the Crypt and 1356 after the Cloister, so two
            // campaigns leave the totals 1356, 1356, 679 and 679.
            CGameRun.Run(["", "!buy", "Enter", "", "Down", "", "Enter", "", "Enter", "", "Enter", .. campaign]);
            string screen = CGameRun.Run("Down", "", "Down", "", "Down", "", "Down", "", "Enter", "show", "Down", "show", "Y", "show", "Enter");

            // Piece 1 is the first board, piece 2 is the board after Down, and piece 3 is the
            // board after Y.
            string[] boards = screen.Split("[ScoreBoard]");
            Assert.Contains("  Row1:   1   Player One              1356", boards[1]);
            Assert.Contains("  Row3:   3   Player One               679", boards[1]);
            Assert.Contains("  DownArrow: v", boards[1]);
            Assert.DoesNotContain("UpArrow", boards[1]);
            Assert.Contains("  LocalTitle: Local scores", boards[1]);
            Assert.Contains("  ToggleGlobal: Y: show global scores", boards[1]);
            // One Down scrolls a single row, so Row3 now shows rank 4, the last entry, and the
            // down arrow disappears.
            Assert.Contains("  Row3:   4   Player One               679", boards[2]);
            Assert.Contains("  UpArrow: ^", boards[2]);
            Assert.DoesNotContain("DownArrow", boards[2]);
            Assert.Contains("  GlobalTitle: Global scores", boards[3]);
            Assert.Contains("  ToggleLocal: Y: show local scores", boards[3]);
            Assert.Contains("  Description: Campaign total scores of all players", boards[3]);
            Assert.Contains("close ScoreBoard", boards[3]);
        }
    }
}
