/*
 * Sets up a level that places bots at scenery spawn points as the local player comes near them.
 * The constructor reads the trigger distance from the level's custom properties. On the final
 * loading step, the spawn transforms are collected from named scenery bones, and physics
 * collisions between some groups are turned off. During the playing state, each update consumes
 * any stored spawn points within that distance and assigns them to bots in index order. It also
 * opens GUI layers when the game is purchased and when the level enters its finishing state.
 */
using Engine;
using Engine.Games.Action;
using Engine.Games.Action.Triggers;
using Engine.Gui;
using Engine.Physics;

namespace Monastery2 {
    public class CGameLevel : CLevel {
        
        /// <summary>
        /// Index of the next bot to assign, which advances once for each consumed spawn point even
        /// when that bot is not spawned.
        /// </summary>
        int mBotIndex;
        CArray<Microsoft.Xna.Framework.Matrix> mBotSpawnPoints;
        /// <summary>
        /// Defaults to 1 and is replaced only when the level has custom properties.
        /// </summary>
        float mMinSpawnPointDistanceFromPlayer;
        
        
        public CGameLevel(CLevelParams param) : base(param) {
            CPropertyParser properties = param.GetCustomProperties();
            mBotIndex = 0;
            mBotSpawnPoints = new CArray<Microsoft.Xna.Framework.Matrix>();
            mMinSpawnPointDistanceFromPlayer = 1f;
            if (properties != null) {
                mMinSpawnPointDistanceFromPlayer = properties.GetFloatProperty("MinSpawnPointDistanceFromPlayer");
            }
        }
        
        void InitBotSpawnPoints() {
            // Each comma-separated name is looked up as a scenery model bone, and names for which
            // no bone transform is returned are skipped.
            string[] spawnPoints = CStringHelper.SplitCommaSeparated(LevelParams.BotSpawnPoints, true);
            for (int i = 0; spawnPoints != null && i < spawnPoints.Length; i++) {
                Microsoft.Xna.Framework.Matrix transform = Microsoft.Xna.Framework.Matrix.Identity;
                if (GetSceneryModelBoneTransform(spawnPoints[i], ref transform)) {
                    mBotSpawnPoints.Add(transform);
                }
            }
        }
        
        protected override void Update(TTime elapsed) {
            base.Update(elapsed);
        }
        
        protected override void OnFinalLoadingStep() {
            base.OnFinalLoadingStep();
            InitBotSpawnPoints();
            // Groups 1 and 2 stop colliding with the CameraLookAt group, and group 1 with group 4;
            // the CameraLookAt group only ignores groups 1 and 2.
            Engine.Physics.API.Simulator.EnableCollisions(1, (int)ECollisionGroupId.CameraLookAt, false);
            Engine.Physics.API.Simulator.EnableCollisions(2, (int)ECollisionGroupId.CameraLookAt, false);
            Engine.Physics.API.Simulator.EnableCollisions(1, 4, false);
        }
        
        protected override void OnGamePurchased() {
            base.OnGamePurchased();
            Engine.Gui.API.LayerManager.OpenLayer("PurchaseConfirmationDialog", null);
        }
        
        protected override void OnEnterPlayingState() {
            base.OnEnterPlayingState();
        }
        
        protected override int OnLoopPlayingState(TTime elapsed) {
            // Only scans spawn points while some bot is still hidden and unassigned bot indices
            // remain.
            if (AnyHiddenBots && mBotIndex < BotCharactersCount) {
                SpawnBots();
            }
            return base.OnLoopPlayingState(elapsed);
        }
        
        protected override bool ObjectiveAchieved {
            get {
                return base.ObjectiveAchieved;
            }
        }
        
        protected override void OnEnterFinishingState() {
            base.OnEnterFinishingState();
            Engine.Gui.API.LayerManager.OpenLayer("BlackScreen", null);
        }
        
        protected override void OnEnterResultsState() {
            base.OnEnterResultsState();
        }
        
        protected override void Restart() {
            base.Restart();
        }
        
        /// <summary>
        /// Without a local character, this returns a default vector, so distances are measured from
        /// that point instead.
        /// </summary>
        TVector3 GetPlayerPosition() {
            CCharacter player = GetLocalCharacter(0);
            if (player == null) {
                return new TVector3();
            }
            return player.Position;
        }
        
        bool AnyHiddenBots {
            get {
                bool res = false;
                // Stops at the first hidden bot, because one is enough to make the result true.
                for (int i = 0; i < BotCharactersCount && !res; i++) {
                    CBotCharacter botChar = GetBotCharacter(i) as CBotCharacter;
                    res = botChar != null && botChar.IsHidden;
                }
                return res;
            }
        }
        
        void SpawnBots() {
            Microsoft.Xna.Framework.Vector3 playerPos = GetPlayerPosition().ToXnaVector3();
            for (int i = 0; i < mBotSpawnPoints.Size; i++) {
                Microsoft.Xna.Framework.Matrix spawnTransform = mBotSpawnPoints.Get(i);
                // For example, a spawn point at (3,0,4) with the player at the origin is at
                // distance 5, so it is not used when the minimum is 1.
                float distanceFromPlayer = (spawnTransform.Translation - playerPos).Length();
                if (distanceFromPlayer < mMinSpawnPointDistanceFromPlayer && mBotIndex < BotCharactersCount) {
                    // The post-decrement keeps the loop on the same index after removal, so the
                    // element that shifts down is still checked; each point is used only once.
                    mBotSpawnPoints.RemoveAt(i--);
                    CBotCharacter botChar = GetBotCharacter(mBotIndex++) as CBotCharacter;
                    if (botChar != null && botChar.IsHidden) {
                        // The bot is placed at the bone's translation and faces the bone's forward
                        // vector.
                        botChar.Spawn(new Engine.TVector3(spawnTransform.Translation), new Engine.TVector3(spawnTransform.Forward));
                    }
                }
            }
        }
    }
}
