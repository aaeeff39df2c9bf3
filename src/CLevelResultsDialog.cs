/*
 * Shows the end-of-level results passed as the open parameter: success or game-over panel, level
 * description and the first entry's player name, time and scores, and opens the epilogue after a
 * successful final stage outside the demo.
 */
namespace Monastery2
{
    public class CLevelResultsDialog : Engine.Gui.CDialog
    {
        public CLevelResultsDialog(Engine.Gui.CLayerParams param)
            : base(param)
        {
        }
        protected override void OnOpen(object param)
        {
            base.OnOpen(null);

            // Any other parameter type leaves every label untouched.
            Engine.Games.Action.CLevelResults results = param as Engine.Games.Action.CLevelResults;
            if (results != null)
            {
                if (results.IsFinalStage && results.ObjectiveAchieved && !Engine.CPlatform.IsDemoVersion)
                {
                    Engine.Gui.API.LayerManager.OpenLayer("Epilogue");
                }
                this.ShowResults(results);
                this.PlaySounds(results);
            }
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
        }

        private void PlaySounds(Engine.Games.Action.CLevelResults results)
        {
        }

        private void ShowResults(Engine.Games.Action.CLevelResults results)
        {
            bool levelSuccessfullyCompleted = results.ObjectiveAchieved;
            this.ChangeLabelText("Description", results.LevelDescription);
            this.HideWindow("LevelCompleted", !levelSuccessfullyCompleted);
            this.HideWindow("GameOver", levelSuccessfullyCompleted);

            // Only the first entry is shown; with none, only the description and panels change.
            if (results.NumEntries > 0)
            {
                Engine.Games.Action.CLevelResults.TEntry entry = results.GetEntry(0);
                this.ChangeLabelText("Gamertag", entry.mPlayerName);

                int minutes, seconds, milliseconds;
                entry.mTime.GetAsStopWatch(out minutes, out seconds, out milliseconds);
                // Milliseconds are dropped; 3 minutes 7 seconds shows as "   Level time:  3m07s".
                this.ChangeLabelText("LevelTime", string.Format("   Level time: {0,2}m{1,2:D2}s", minutes, seconds));

                // Scores are right-aligned in six characters, e.g. 1234 becomes "  Level score:
                // 1234".
                this.ChangeLabelText("LevelScore", string.Format("  Level score: {0,6}", entry.mScore));
                this.ChangeLabelText("TotalScore", string.Format("  Total score: {0,6}", entry.mMaxScore));
            }
        }
    }
}
