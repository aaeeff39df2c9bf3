// Stand-in for the game's engine: the loading screen, score board layer and score boards. The
// boards are kept in the save folder; the global one is the stand-in for the online board.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine.Games.API;
using Engine.Gui;
using Engine.Input;
using Microsoft.Xna.Framework.Input;

namespace Engine.Games
{
    /// <summary>
    /// Closes on accept (Enter/pad.A); the level is loaded before it opens.
    /// </summary>
    public class CLoadingScreen : CLayer
    {
        public CLoadingScreen(CLayerParams param)
            : base(param)
        {
            CActionGroup group = new CActionGroup();
            group.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Enter, (action, id) => CloseThisLayer()));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadDown, Buttons.A, (action, id) => CloseThisLayer()));
            AddInputActionGroup(group);
        }
    }

    /// <summary>
    /// Shows a board (the layout's GameMode and Stage) in the labels its Rows attribute names,
    /// scrolls with Up/Down no faster than ScrollingDelay, accepts with Enter/pad.A, cancels with
    /// Escape/pad.B and hands Y to OnYButtonPressed.
    /// </summary>
    public class CScoreBoardLayer : CLayer
    {
        private string[] mRows;
        private bool mShowingGlobal;
        private int mFirstRow;
        private TTime mSinceScroll;

        public CScoreBoardLayer(CLayerParams param)
            : base(param)
        {
            mRows = CStringHelper.SplitCommaSeparated(param.Attribute("Rows"), true);
            CActionGroup group = new CActionGroup();
            group.AddAction(new TAction(TAction.EDescriptor.KeyDown, Keys.Up, (action, id) => Scroll(-1)));
            group.AddAction(new TAction(TAction.EDescriptor.KeyDown, Keys.Down, (action, id) => Scroll(1)));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadPressed, Buttons.DPadUp, (action, id) => Scroll(-1)));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadPressed, Buttons.DPadDown, (action, id) => Scroll(1)));
            group.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Enter, OnAccept));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadDown, Buttons.A, OnAccept));
            group.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Escape, OnCancel));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadDown, Buttons.B, OnCancel));
            group.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Y, OnYButtonPressed));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadDown, Buttons.Y, OnYButtonPressed));
            AddInputActionGroup(group);
        }

        public TTime ScrollingDelay { get; set; }
        public string ScoreDisplayFormat { get; set; }
        public string TimeDisplayFormat { get; set; }
        public string ScoreBoardDescriptionLabel { get; set; }

        protected internal override void OnOpen(object param)
        {
            base.OnOpen(param);
            mShowingGlobal = false;
            mFirstRow = 0;
            mSinceScroll = ScrollingDelay;
            Refresh();
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
            mSinceScroll = mSinceScroll + elapsed;
        }

        protected internal virtual void OnAccept(TAction action, EControllerId controllerId)
        {
            CloseThisLayer();
        }

        protected internal virtual void OnCancel(TAction action, EControllerId controllerId)
        {
            CloseThisLayer();
        }

        protected internal virtual void OnYButtonPressed(TAction action, EControllerId controllerId)
        {
        }

        protected internal virtual void ShowUpArrow(bool show)
        {
        }

        protected internal virtual void ShowDownArrow(bool show)
        {
        }

        protected internal virtual void UpdateTitle(bool showingGlobal)
        {
        }

        protected void ToggleLocalGlobal()
        {
            mShowingGlobal = !mShowingGlobal;
            mFirstRow = 0;
            Refresh();
        }

        private List<KeyValuePair<string, int>> Scores
        {
            get { return ScoreBoardManager.GetScores(mShowingGlobal, int.Parse(LayerParams.Attribute("GameMode")), int.Parse(LayerParams.Attribute("Stage"))); }
        }

        private void Scroll(int step)
        {
            int firstRow = mFirstRow + step;
            if (mSinceScroll >= ScrollingDelay && firstRow >= 0 && firstRow + mRows.Length <= Scores.Count)
            {
                mFirstRow = firstRow;
                mSinceScroll = TTime.ZERO;
                Refresh();
            }
        }

        private void Refresh()
        {
            List<KeyValuePair<string, int>> scores = Scores;
            for (int i = 0; i < mRows.Length; i++)
            {
                int rank = mFirstRow + i;
                ChangeLabelText(mRows[i], rank < scores.Count ? string.Format(ScoreDisplayFormat, rank + 1, scores[rank].Key, scores[rank].Value) : "");
            }
            ChangeLabelText(ScoreBoardDescriptionLabel, LayerParams.Attribute(mShowingGlobal ? "GlobalDescription" : "LocalDescription"));
            ShowUpArrow(mFirstRow > 0);
            ShowDownArrow(mFirstRow + mRows.Length < scores.Count);
            UpdateTitle(mShowingGlobal);
        }
    }
}

namespace Engine.Games.API
{
    public static class ScoreBoardManager
    {
        public static void InsertLocalScore(int gameModeId, int stageId, string playerName, int score)
        {
            Insert("scores-local.txt", gameModeId, stageId, playerName, score);
        }

        public static void InsertGlobalScore(int gameModeId, int stageId, string playerName, int score)
        {
            Network.API.OnlineScoreBoard.Insert(gameModeId, stageId, playerName, score);
        }

        internal static void Insert(string fileName, int gameModeId, int stageId, string playerName, int score)
        {
            File.AppendAllLines(Path.Combine(Action.CActionGame.SaveFolder, fileName), new string[] { gameModeId + "\t" + stageId + "\t" + playerName + "\t" + score });
        }

        // The board's names and scores, best first.
        internal static List<KeyValuePair<string, int>> GetScores(bool global, int gameModeId, int stageId)
        {
            string file = Path.Combine(Action.CActionGame.SaveFolder, global ? Network.API.OnlineScoreBoard.FileName : "scores-local.txt");
            string prefix = gameModeId + "\t" + stageId + "\t";
            return (File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                .Where(line => line.StartsWith(prefix))
                .Select(line => line.Split('\t'))
                .Select(fields => new KeyValuePair<string, int>(fields[2], int.Parse(fields[3])))
                .OrderByDescending(entry => entry.Value)
                .ToList();
        }
    }
}

namespace Engine.Network.API
{
    /// <summary>
    /// Stand-in for the online score board: a file in the save folder.
    /// </summary>
    public static class OnlineScoreBoard
    {
        internal const string FileName = "scores-global.txt";

        internal static void Insert(int gameModeId, int stageId, string playerName, int score)
        {
            Games.API.ScoreBoardManager.Insert(FileName, gameModeId, stageId, playerName, score);
        }
    }
}
