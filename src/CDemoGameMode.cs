using Engine;
using Engine.Games.Action;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Input;
using Engine.Input.API;

namespace Monastery2
{
    /// <summary>
    /// Game mode that plays the levels from a chosen level without saving progress.
    /// </summary>
    public class CDemoGameMode : CGameMode
    {
        // *** TYPES ***
        public class COpenParams
        {
            public COpenParams()
            {
                LevelIndex = 0;
            }

            public int LevelIndex { get; set; }
        }

        // *** INTERFACE ***
        public CDemoGameMode(CLayerParams param)
            : base(param)
        {
            ParentMenuName = "MainMenu";
        }

        // *** HELPERS ***
        private CProfileData GetProfileData()
        {
            return ControllerManager.GetProfileData<CProfileData>(EControllerId.Id0);
        }

        // -- INIT --
        protected override void OnOpen(object param)
        {
            base.OnOpen(param);

            COpenParams openParams = param as COpenParams;

            // The index goes to SelectLevel unchecked; without params the demo starts at the first
            // level.
            int levelIndex = openParams != null ? openParams.LevelIndex : 0;

            CProfileData profileData = GetProfileData();
            if (profileData != null)
            {
                // make sure the profile has an entry for each available level
                profileData.InitLevelScores(LevelCount);
            }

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
            bool levelFinished = LevelFinished;
            bool levelObjectiveAchieved = levelFinished && LevelObjectiveAchieved;

            base.QuitLevel(closingAllLayers);

            // if the level is over, advance to the next level if the player cleared the level
            bool levelChanged = false;
            if (levelFinished == true)
            {
                // Advancement matches the campaign, but nothing is unlocked or saved.
                if (levelObjectiveAchieved == true && closingAllLayers == false)
                {
                    levelChanged = AdvanceToNextLevel();
                }
            }

            // if we did not advance the level, close the game 
            if (levelChanged == false)
            {
                CloseThisLayer();
            }
        }

        // -- LEVEL -- 
        // moves to the next level... returns false if this was the last level
        private bool AdvanceToNextLevel()
        {
            // Returns false on the last level, so the demo then closes.
            bool levelChanged = CurrentLevelIndex < LevelCount - 1;
            if (levelChanged == true)
            {
                // move to the next level
                MoveToNextLevel();

                StartLevel();
            }

            return levelChanged;
        }
    }
}
