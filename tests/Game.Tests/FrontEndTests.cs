/*
 * Drives the front end through CGameRun with scripted input steps and checks the text it returns.
 * In that text, "show" steps print the open screens and "open"/"close" lines record layer changes.
 * The tests cover the demo menu, the Unlock path to the marketplace or to the refusal dialog, the
 * scripted purchase, and an exception reaching the error screen.
 */
using Xunit;

namespace Monastery2.Tests
{
    public class FrontEndTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from a new save folder.
        /// </summary>
        public FrontEndTests()
        {
            CGameRun.NewSaveFolder();
        }

        [Fact]
        public void StartShowsTheDemoMenuAndBackingOutEndsTheGame()
        {
            // Selection starts on DemoLevel1. Two Downs reach Unlock, and Up returns to
            // DemoLevel2. An empty step separates two presses of the same key. Escape on the top
            // menu closes it, and that is the last line printed.
            string screen = CGameRun.Run("show", "Down", "", "Down", "show", "Up", "show", "Escape", "show");

            Assert.Contains("> DemoLevel1: Play demo level 1", screen);
            Assert.Contains("> Unlock: Unlock full game", screen);
            Assert.Contains("> DemoLevel2: Play demo level 2", CGameRun.LastLine(screen, "DemoLevel2"));
            Assert.Contains("  HelpPanel:", screen);
            Assert.Contains("  FullVersion:", screen);
            Assert.DoesNotContain("NewGame", screen);
            Assert.DoesNotContain("ResumeGame", screen);
            Assert.EndsWith("close MainMenu\n", screen.Replace("\r", ""));
        }

        [Fact]
        public void UnlockOpensTheMarketplaceWhichSellsNothing()
        {
            string screen = CGameRun.Run("", "Down", "", "Down", "", "Enter", "show");

            Assert.Contains("marketplace One: nothing was bought", screen);
            Assert.Contains("  DemoLevel1:", CGameRun.LastLine(screen, "DemoLevel1"));
            Assert.DoesNotContain("NewGame", screen);
        }

        [Fact]
        public void UnlockForAPlayerWhoMayNotPurchaseExplainsWhy()
        {
            // Only GameParams.xml changes, with CanPurchase turned off. The same steps that reach
            // the marketplace in the previous test open the refusal dialog instead, and the second
            // Enter closes it.
            string screen = CGameRun.RunWithContent("GameParams.xml", content => content.Replace("CanPurchase=\"true\"", "CanPurchase=\"false\""),
                "", "Down", "", "Down", "", "Enter", "show", "Enter", "show");

            Assert.DoesNotContain("marketplace", screen);
            Assert.Contains("open PurchaseNotAllowedDialog", screen);
            Assert.Contains("close PurchaseNotAllowedDialog", screen);
        }

        [Fact]
        public void PurchaseShowsTheFullGameMenuAndConfirms()
        {
            string screen = CGameRun.Run("", "!buy", "show");

            Assert.Contains("open PurchaseConfirmationDialog", screen);
            Assert.Contains("> NewGame: New game", screen);
            Assert.DoesNotContain("ResumeGame", screen);
            // Only the text after the confirmation is searched, because the demo entries were
            // shown before the purchase.
            Assert.DoesNotContain("DemoLevel1", screen.Substring(screen.IndexOf("open PurchaseConfirmationDialog")));
        }

        [Fact]
        public void AnExceptionWhileTheGameRunsReachesTheErrorScreen()
        {
            // The whole file is replaced by malformed XML, so the Enter that starts play fails
            // while parsing.
            string screen = CGameRun.RunWithContent("ActionGameParams.xml", content => "<broken", "Enter");

            Assert.Contains("error: XmlException:", screen);
        }
    }
}
