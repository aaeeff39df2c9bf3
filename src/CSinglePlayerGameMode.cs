using Engine;
using Engine.Games.Action;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Input;
using Engine.Input.API;

namespace Monastery2
{
    /// <summary>
    /// Game mode for a single player campaign.
    /// </summary>
    public class CSinglePlayerGameMode : CGameMode
    {
        // *** TYPES ***
        public class COpenParams
        {
            public COpenParams() { }

            public bool ResumeSavedGame { get; set; }
        }

        // *** INTERFACE ***
        public CSinglePlayerGameMode(CLayerParams param)
            : base(param)
        {
            ParentMenuName = "MainMenu";
        }

        // *** HELPERS ***
        private CProfileData GetProfileData()
        {
            // Progress lives on the first controller's profile only; null means no profile is
            // signed in, and progress is then neither unlocked nor saved.
            return ControllerManager.GetProfileData<CProfileData>(EControllerId.Id0);
        }

        // -- INIT --
        protected override void OnOpen(object param)
        {
            base.OnOpen(param);

            COpenParams openParams = param as COpenParams;

            // pull the player's profile
            CProfileData profileData = GetProfileData();
            if (profileData != null)
            {
                // make sure the profile has an entry for each available level
                profileData.InitLevelScores(LevelCount);
            }

            // figure out which level to start on
            // When starting a new game, set the first level and clear the score table
            // When resuming a saved game, set the highest level available to the player
            int levelIndex = 0;
            if (openParams != null && profileData != null)
            {
                if (openParams.ResumeSavedGame == true)
                {
                    // When resuming a saved game, start on the highest unlocked level
                    levelIndex = CMath.Clamp(profileData.UnlockedLevels - 1, 0, LevelCount - 1);
                }
                else
                {
                    // When starting a new game, clear out the previous scores
                    profileData.ClearLevelScores();
                }
            }
            // Without open params or a profile the game starts at the first level and keeps the
            // old scores.
            SelectLevel(levelIndex);

            StartLevel();
        }
        // -- CLOSE --
        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);

            LayerManager.CloseLayer("BlackScreen");
        }
        // -- UPDATE --
        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        // -- GAME STATE --
        public override void QuitLevel(bool closingAllLayers)
        {
            // Read the level state before the base QuitLevel call, since that call may reset it.
            bool levelFinished = LevelFinished;
            bool levelObjectiveAchieved = levelFinished && LevelObjectiveAchieved;

            base.QuitLevel(closingAllLayers);

            // if the level is over, advance to the next level if the player cleared the level, then save the progress
            bool levelChanged = false;
            if (levelFinished == true)
            {
                // When every layer is closing, progress is saved but the game does not advance.
                if (levelObjectiveAchieved == true && closingAllLayers == false)
                {
                    levelChanged = AdvanceToNextLevel();
                }
                SaveProgress();
            }

            // if we did not advance the level, close the game 
            if (levelChanged == false)
            {
                // Also reached after the last level is cleared, since AdvanceToNextLevel then
                // returns false.
                CloseThisLayer();
            }
        }

        // -- LEVEL -- 
        // moves to the next level and unlocks it in the player's profile... returns false if this was the last level
        private bool AdvanceToNextLevel()
        {
            // False on the last level, which then ends the campaign.
            bool levelChanged = CurrentLevelIndex < LevelCount - 1;
            if (levelChanged == true)
            {
                // move to the next level
                MoveToNextLevel();

                // unlock the level in the player's profile
                UnlockLevelInProfile(CurrentLevelIndex);

                StartLevel();
            }

            return levelChanged;
        }
        // unlocks all levels up to the specified level index
        private void UnlockLevelInProfile(int levelIndex)
        {
            CProfileData profileData = GetProfileData();
            // Never lowers the count, so replaying an earlier level keeps later unlocks.
            if (profileData != null && levelIndex >= profileData.UnlockedLevels)
            {
                // Unlocking index 3 makes 4 levels playable, indices 0 to 3.
                profileData.UnlockedLevels = levelIndex + 1;
            }
        }

        // -- SAVE/LOAD --
        // stores game progress to permanent memory
        private void SaveProgress()
        {
            CProfileData profileData = GetProfileData();
            if (profileData != null)
            {
                profileData.Save();
            }
        }
    }
}
