/*
 * Pause menu that pauses the game mode passed at open, unpauses it on close, and on Quit unpauses
 * and quits the level before closing itself.
 */
namespace Monastery2
{
    public class CPauseMenu : Engine.Gui.CMenu
    {
        /// <summary>
        /// Held only between open and close; null when the open parameter is not a game mode, which
        /// skips every pause and quit call.
        /// </summary>
        private Engine.Games.Action.IGameMode mGameMode;

        public CPauseMenu(Engine.Gui.CLayerParams param)
            : base(param)
        {
            mGameMode = null;
        }

        protected override void OnOpen(object param)
        {
            mGameMode = param as Engine.Games.Action.IGameMode;
            if (mGameMode != null)
            {
                mGameMode.PauseLevel(true);
            }

            this.RegisterButtonCallback("Quit", this.OnQuit);

            base.OnOpen(null);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            this.RegisterButtonCallback("Quit", null);

            if (mGameMode != null)
            {
                mGameMode.PauseLevel(false);
            }
            mGameMode = null;

            base.OnClose(closingAllLayers);
        }

        private void OnQuit()
        {
            if (mGameMode != null)
            {
                mGameMode.PauseLevel(false);
                mGameMode.QuitLevel(false);
            }
            this.CloseThisLayer();
        }
    }
}
