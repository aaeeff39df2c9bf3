/*
 * Scoreboard layer that sets the base board's scroll delay, row formats and description label,
 * maps its arrow and title hooks to windows, toggles local and global boards on Y, routes accept
 * to the base cancel handling and forces a garbage collection after closing.
 */
namespace Monastery2
{
    public class CScoreBoardScreen : Engine.Games.CScoreBoardLayer
    {
        public CScoreBoardScreen(Engine.Gui.CLayerParams param)
            : base(param)
        {
            this.ScrollingDelay = Engine.TTime.FromMilliseconds(70);
            // Rank, name and value columns: rank 7, name "PLAYER" and score 1500 give "  7
            // PLAYER" padded to 16 characters, then 1500 right-aligned in 9.
            this.ScoreDisplayFormat ="{0,3}   {1,-16}   {2,9}";
            this.TimeDisplayFormat = "{0,3}   {1,-16}   {2}";
            this.ScoreBoardDescriptionLabel = "Description";
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
            System.GC.Collect();
        }

        public override void Update(Engine.TTime elapsed)
        {
            base.Update(elapsed);
        }

        protected override void OnAccept(Engine.Input.TAction action, Engine.Input.EControllerId controllerId)
        {
            base.OnCancel(action, controllerId);
        }

        protected override void OnYButtonPressed(Engine.Input.TAction action, Engine.Input.EControllerId controllerId)
        {
            base.OnYButtonPressed(action, controllerId);
            this.ToggleLocalGlobal();
        }

        protected override void ShowUpArrow(bool show)
        {
            this.HideWindow("UpArrow", !show);
        }

        protected override void ShowDownArrow(bool show)
        {
            this.HideWindow("DownArrow", !show);
        }

        /// <summary>
        /// The global view shows the global title and the prompt to switch to local; the local view
        /// shows the reverse.
        /// </summary>
        protected override void UpdateTitle(bool showingGlobal)
        {
            this.HideWindow("GlobalTitle", !showingGlobal);
            this.HideWindow("LocalTitle", showingGlobal);
            this.HideWindow("ToggleLocal", !showingGlobal);
            this.HideWindow("ToggleGlobal", showingGlobal);
        }
    }
}
