/*
 * Main menu that shows either the demo or the full-version buttons depending on the platform flag,
 * and starts play by closing itself and opening a game-mode layer with open parameters. Button
 * callbacks are registered on open and cleared on close. A new game asks for confirmation when a
 * saved game could be resumed, and a completed purchase swaps the demo buttons for the full set in
 * place.
 */
namespace Monastery2
{
    public class CMainMenu : Engine.Gui.CMenu
    {
        public CMainMenu(Engine.Gui.CLayerParams param)
            : base(param)
        {
        }

        /// <summary>
        /// Profile of controller 0 as this game's profile type; null when there is none or it is
        /// another type.
        /// </summary>
        private CProfileData GetProfileData()
        {
            return Engine.Input.API.ControllerManager.GetProfileData<CProfileData>(Engine.Input.EControllerId.Id0);
        }
        /// <summary>
        /// Resuming needs more than one unlocked level: 1 hides Resume, 2 shows it; no profile
        /// counts as nothing to resume.
        /// </summary>
        private bool CanResumeGame
        {
            get
            {
                CProfileData profileData = this.GetProfileData();
                if (profileData == null) return false;

                return profileData.UnlockedLevels > 1;
            }
        }

        /// <summary>
        /// Demo true shows the two demo levels, Unlock, help and full-version panels and hides New
        /// Game and Resume; false does the opposite, with Resume shown only when CanResumeGame.
        /// </summary>
        private void ShowAvailableButtons(bool demo)
        {
            this.HideWindow("DemoLevel1", !demo);
            this.HideWindow("DemoLevel2", !demo);
            this.HideWindow("ResumeGame", demo || !this.CanResumeGame);
            this.HideWindow("NewGame", demo);
            this.HideWindow("Unlock", !demo);
            this.HideWindow("HelpPanel", !demo);
            this.HideWindow("FullVersion", !demo);
        }

        protected override void OnOpen(object param)
        {
            this.RegisterButtonCallback("DemoLevel1", this.OnPlayDemoLevel1);
            this.RegisterButtonCallback("DemoLevel2", this.OnPlayDemoLevel2);
            this.RegisterButtonCallback("ResumeGame", this.OnResumeGame);
            this.RegisterButtonCallback("NewGame", this.OnNewGame);
            this.RegisterButtonCallback("Unlock", this.OnUnlock);

            bool demoVersion = Engine.CPlatform.IsDemoVersion;
            this.ShowAvailableButtons(demoVersion);

            base.OnOpen(null);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            this.RegisterButtonCallback("DemoLevel1", null);
            this.RegisterButtonCallback("DemoLevel2", null);
            this.RegisterButtonCallback("ResumeGame", null);
            this.RegisterButtonCallback("NewGame", null);
            this.RegisterButtonCallback("Unlock", null);

            base.OnClose(closingAllLayers);
        }

        public override void Update(Engine.TTime elapsed)
        {
            base.Update(elapsed);
        }

        private void OnPlayDemoLevel1()
        {
            this.CloseThisLayer();
            
            CDemoGameMode.COpenParams openParams = new CDemoGameMode.COpenParams();
            // Level indices start at zero, so the first demo button opens index 0.
            openParams.LevelIndex = 0;

            Engine.Gui.API.LayerManager.OpenLayer("DemoGameMode", openParams);
        }

        private void OnPlayDemoLevel2()
        {
            this.CloseThisLayer();
            
            CDemoGameMode.COpenParams openParams = new CDemoGameMode.COpenParams();
            openParams.LevelIndex = 1;

            Engine.Gui.API.LayerManager.OpenLayer("DemoGameMode", openParams);
        }

        private void OnResumeGame()
        {
            this.CloseThisLayer();
            CSinglePlayerGameMode.COpenParams openParams = new CSinglePlayerGameMode.COpenParams();
            openParams.ResumeSavedGame = true;
            Engine.Gui.API.LayerManager.OpenLayer("SinglePlayerGameMode", openParams);
        }

        private void OnNewGame()
        {
            // With a resumable save, OnConfirmOverwrite is handed to the overwrite dialog as its
            // callback; without one the new game starts directly.
            if (this.CanResumeGame)
            {
                Engine.Gui.CDialogParams dialogParams = new Engine.Gui.CDialogParams(
                    this.OnConfirmOverwrite, null);
                Engine.Gui.API.LayerManager.OpenLayer("OverwriteSavedGameDialog", dialogParams);
            }
            else
            {
                this.OnConfirmOverwrite();
            }
        }

        private void OnConfirmOverwrite()
        {
            this.CloseThisLayer();
            CSinglePlayerGameMode.COpenParams openParams = new CSinglePlayerGameMode.COpenParams();
            openParams.ResumeSavedGame = false;
            Engine.Gui.API.LayerManager.OpenLayer("SinglePlayerGameMode", openParams);
        }

        private void OnUnlock()
        {
            // Purchase needs an active controller 0 that is allowed to buy; otherwise the
            // not-allowed dialog opens.
            Engine.Input.IController controller = Engine.Input.API.ControllerManager.GetActiveController(0);
            if ((controller != null) && controller.CanPurchase)
            {
                Engine.CPlatform.ShowMarketplaceDialog(controller.PlayerIndex);
            }
            else
            {
                Engine.Gui.API.LayerManager.OpenLayer("PurchaseNotAllowedDialog");
            }
        }

        protected override void OnGamePurchased()
        {
            base.OnGamePurchased();
            this.ShowAvailableButtons(false);
            // Focus is cleared and reset because the focused demo button may now be hidden.
            this.ClearFocus();
            this.ResetFocus();
            Engine.Gui.API.LayerManager.OpenLayer("PurchaseConfirmationDialog");
        }
    }
}
