// Stand-in for the game's engine: the action game, its game modes, levels and their data from
// Content/GameParams.xml and Content/ActionGameParams.xml, profiles and the options menu.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Engine.Audio.API;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Input;
using Engine.Input.API;
using Engine.Logic;
using Engine.Logic.API;
using Engine.Physics.API;
using Microsoft.Xna.Framework;

namespace Engine.Games.Action
{
    public interface IVoicePlayer
    {
        void Play(string sampleName);
        void Play(string sampleName, float pan);
    }

    public interface IGameMode
    {
        void PauseLevel(bool pause);
        void QuitLevel(bool closingAllLayers);
    }

    /// <summary>
    /// Loads the game's data, signs player one in, opens the first layer and steps the game 60
    /// frames a second of game time, one input line at a time, until the input or the last layer
    /// ends.
    /// </summary>
    public class CActionGame : IDisposable
    {
        private static readonly TTime mFrameTime = TTime.FromMicroseconds(16667);

        private XElement mGameParams;

        internal static XElement ActionGameParams { get; private set; }
        internal static IVoicePlayer VoicePlayer { get; private set; }

        public CActionGame(string gameParams, string actionGameParams)
        {
            LayerManager.Reset();
            ControllerManager.Reset();
            CameraManager.Reset();
            SceneManager.Reset();
            Simulator.Reset();
            World.Reset();
            CPlatform.Reset();

            mGameParams = LoadContent(gameParams);
            ActionGameParams = LoadContent(actionGameParams);
            VoicePlayer = CReflectionHelper.CreateInstance<IVoicePlayer>((string)ActionGameParams.Attribute("VoicePlayer"));

            foreach (XElement camera in mGameParams.Elements("Camera"))
            {
                CameraManager.Add((string)camera.Attribute("Name"), (string)camera.Attribute("Type"), (int?)camera.Attribute("Player"), CPropertyParser.ParseVector3((string)camera.Attribute("Offset")));
            }
            foreach (XElement layer in mGameParams.Elements("Layer"))
            {
                LayerManager.Add(CReflectionHelper.CreateInstance<CLayer>((string)layer.Attribute("Class") ?? "CLayer", new CLayerParams(layer)));
            }

            XElement player = mGameParams.Element("Player");
            CCommonProfileData profile = CReflectionHelper.CreateInstance<CCommonProfileData>((string)mGameParams.Attribute("ProfileClass"), (string)player.Attribute("Name"));
            profile.Load();
            ControllerManager.SignIn((bool)player.Attribute("CanPurchase"), profile);
            SoundPlayer.SoundVolume = profile.SoundVolume;
            SoundPlayer.MusicVolume = profile.MusicVolume;
        }

        // The folder saved data goes to: GAME_SAVE_DIR, or Saves beside the program.
        internal static string SaveFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
                folder = string.IsNullOrEmpty(folder) ? Path.Combine(AppContext.BaseDirectory, "Saves") : folder;
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private static XElement LoadContent(string name)
        {
            return XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Content", name + ".xml")).Root;
        }

        public void Run()
        {
            LayerManager.OpenLayer((string)mGameParams.Attribute("FirstLayer"));
            CInputState previous = new CInputState();
            string line;
            while (LayerManager.AnyOpen && (line = Console.In.ReadLine()) != null)
            {
                int frames;
                bool show;
                CInputState current = CInputState.Parse(line, out frames, out show);
                for (int i = 0; i < frames && LayerManager.AnyOpen; i++)
                {
                    ControllerManager.Update(mFrameTime);
                    LayerManager.Update(mFrameTime, previous, current);
                    previous = current;
                }
                if (show)
                {
                    LayerManager.Show();
                }
            }
            LayerManager.CloseAllLayers();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A layer that plays the levels of its game mode (the layout's GameMode attribute).
    /// </summary>
    public class CGameMode : CLayer, IGameMode
    {
        private XElement mGameMode;
        private string[] mLevels;
        private CLevel mLevel;

        public CGameMode(CLayerParams param)
            : base(param)
        {
            mGameMode = CActionGame.ActionGameParams.Elements("GameMode").First(mode => (string)mode.Attribute("Id") == param.Attribute("GameMode"));
            mLevels = CStringHelper.SplitCommaSeparated((string)mGameMode.Attribute("Levels"), true);
        }

        public string ParentMenuName { get; set; }

        public int LevelCount
        {
            get { return mLevels.Length; }
        }

        public int CurrentLevelIndex { get; private set; }

        public bool LevelFinished
        {
            get { return mLevel != null && mLevel.Finished; }
        }

        public bool LevelObjectiveAchieved
        {
            get { return mLevel != null && mLevel.Success; }
        }

        protected internal virtual IFreeCamera FreeCamera
        {
            get { return null; }
        }

        public void SelectLevel(int levelIndex)
        {
            CurrentLevelIndex = levelIndex;
        }

        public void MoveToNextLevel()
        {
            CurrentLevelIndex++;
        }

        public void StartLevel()
        {
            ReleaseLevel();
            XElement level = CActionGame.ActionGameParams.Elements("Level").First(data => (string)data.Attribute("Name") == mLevels[CurrentLevelIndex]);
            CLevelParams levelParams = new CLevelParams(level, this, mGameMode);
            mLevel = CReflectionHelper.CreateInstance<CLevel>((string)level.Attribute("Class"), levelParams);
            mLevel.Load();
        }

        public virtual void QuitLevel(bool closingAllLayers)
        {
            ReleaseLevel();
        }

        public void PauseLevel(bool pause)
        {
            if (mLevel != null)
            {
                mLevel.Pause(pause);
            }
        }

        public CCharacter GetLocalCharacter(EControllerId controllerId)
        {
            return mLevel != null ? mLevel.GetLocalCharacter((int)controllerId) : null;
        }

        // Input handler: opens the pause menu over a level in play.
        protected void OnPause(TAction action, EControllerId controllerId)
        {
            if (mLevel != null && mLevel.Playing)
            {
                LayerManager.OpenLayer("PauseMenu", this);
            }
        }

        // The engine quits the level once its results have been seen.
        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
            if (mLevel != null)
            {
                mLevel.Update(elapsed);
                if (mLevel != null && mLevel.Finished && !LayerManager.IsOpen("LevelResults"))
                {
                    QuitLevel(false);
                }
            }
        }

        protected internal override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
            // When every layer closes over a loaded level, the game mode quits it as it would on
            // the results, so that its progress is saved.
            if (closingAllLayers && mLevel != null)
            {
                QuitLevel(true);
            }
            ReleaseLevel();
            if (!closingAllLayers && ParentMenuName != null)
            {
                LayerManager.OpenLayer(ParentMenuName);
            }
        }

        protected internal override void OnGamePurchased()
        {
            base.OnGamePurchased();
            if (mLevel != null)
            {
                mLevel.OnGamePurchased();
            }
        }

        internal IFreeCamera GetFreeCamera()
        {
            return FreeCamera;
        }

        private void ReleaseLevel()
        {
            if (mLevel != null)
            {
                mLevel.Release();
                mLevel = null;
                foreach (string name in new string[] { "LoadingScreen", "PlayerDisplay", "LevelResults" })
                {
                    LayerManager.CloseLayer(name);
                }
            }
        }

        internal override void Show()
        {
            base.Show();
            if (mLevel != null)
            {
                mLevel.Show();
            }
        }
    }

    public class CCharacterDisplayLayer : CLayer
    {
        public CCharacterDisplayLayer(CLayerParams param)
            : base(param)
        {
        }
    }

    /// <summary>
    /// A level's entry in ActionGameParams.xml; its attributes are the custom properties.
    /// </summary>
    public class CLevelParams
    {
        internal XElement mLevel;
        internal XElement mGameMode;
        private CPropertyParser mProperties;

        internal CLevelParams(XElement level, CGameMode gameMode, XElement gameModeData)
        {
            mLevel = level;
            mGameMode = gameModeData;
            GameMode = gameMode;
            mProperties = CCharacterTemplate.Properties(level);
        }

        internal CGameMode GameMode { get; private set; }

        public CPropertyParser GetCustomProperties()
        {
            return mProperties;
        }

        public string BotSpawnPoints
        {
            get { return mProperties.GetStringProperty("BotSpawnPoints"); }
        }

        public string LocalCharacterSpawnPoints
        {
            get { return mProperties.GetStringProperty("LocalCharacterSpawnPoints"); }
        }

        public string LevelDescription
        {
            get { return mProperties.GetStringProperty("Description"); }
        }
    }

    public class CTrigger
    {
        internal CTrigger(int id)
        {
            Id = id;
            Enabled = true;
        }

        public int Id { get; private set; }
        internal bool Enabled { get; private set; }

        public void Disable()
        {
            Enabled = false;
        }
    }

    /// <summary>
    /// The level's scenery: bones by name, triggers and lights.
    /// </summary>
    public class CArena
    {
        private Dictionary<string, Matrix> mBones = new Dictionary<string, Matrix>();
        internal List<CTrigger> mTriggers = new List<CTrigger>();

        internal void LoadScenery(XElement level)
        {
            SceneManager.Reset();
            foreach (XElement bone in level.Elements("Bone"))
            {
                mBones[(string)bone.Attribute("Name")] = Matrix.CreateWorld(CPropertyParser.ParseVector3((string)bone.Attribute("Position")).ToXnaVector3(), CPropertyParser.ParseVector3((string)bone.Attribute("Forward")).ToXnaVector3(), Vector3.Up);
            }
            foreach (XElement trigger in level.Elements("Trigger"))
            {
                mTriggers.Add(new Triggers.CSphereTrigger((int)trigger.Attribute("Id"), CPropertyParser.ParseVector3((string)trigger.Attribute("Position")), (float)trigger.Attribute("Radius")));
            }
            foreach (XElement light in level.Elements("Light"))
            {
                SceneManager.AddLight((string)light.Attribute("Name"), (float)light.Attribute("Radius"));
            }
        }

        public bool GetSceneryModelBoneTransform(string boneName, ref Matrix transform)
        {
            Matrix bone;
            if (mBones.TryGetValue(boneName, out bone))
            {
                transform = bone;
                return true;
            }
            return false;
        }
    }

    public class CLevelResults
    {
        public struct TEntry
        {
            public string mPlayerName;
            public int mScore;
            public int mMaxScore;
            public TTime mTime;

            public TEntry(string playerName)
                : this()
            {
                mPlayerName = playerName;
            }
        }

        internal List<TEntry> mEntries = new List<TEntry>();

        public bool IsFinalStage { get; internal set; }
        public bool ObjectiveAchieved { get; internal set; }
        public string LevelDescription { get; internal set; }

        public int NumEntries
        {
            get { return mEntries.Count; }
        }

        public TEntry GetEntry(int index)
        {
            return mEntries[index];
        }
    }

    /// <summary>
    /// Loading (until the loading screen closes), Playing (until the objective is achieved or the
    /// local character finishes), Finishing (one second), Results.
    /// </summary>
    public class CLevel : CArena
    {
        private enum EState
        {
            Loading,
            Playing,
            Finishing,
            Results
        }

        private CStateMachine mStateMachine = new CStateMachine();
        private List<CCharacter> mLocalCharacters = new List<CCharacter>();
        private List<CCharacter> mBotCharacters = new List<CCharacter>();
        private CArray<TSharedCharacterData> mSharedData = new CArray<TSharedCharacterData>();
        private bool mPaused;

        public CLevel(CLevelParams param)
        {
            LevelParams = param;
            mStateMachine.AddState(new TState((int)EState.Loading, null, OnLoopLoadingState, null));
            mStateMachine.AddState(new TState((int)EState.Playing, OnEnterPlayingState, OnLoopPlayingState, null));
            mStateMachine.AddState(new TState((int)EState.Finishing, OnEnterFinishingState, OnLoopFinishingState, null));
            mStateMachine.AddState(new TState((int)EState.Results, OnEnterResultsState, null, null));
        }

        public CLevelParams LevelParams { get; private set; }

        internal bool Playing
        {
            get { return mStateMachine.CurrentStateId == (int)EState.Playing; }
        }

        internal bool Finished
        {
            get { return mStateMachine.CurrentStateId == (int)EState.Results; }
        }

        internal bool Success { get; private set; }

        public int BotCharactersCount
        {
            get { return mBotCharacters.Count; }
        }

        public CCharacter GetBotCharacter(int index)
        {
            return mBotCharacters[index];
        }

        public CCharacter GetLocalCharacter(int index)
        {
            return index < mLocalCharacters.Count ? mLocalCharacters[index] : null;
        }

        private IEnumerable<CCharacter> Characters
        {
            get { return mLocalCharacters.Concat(mBotCharacters); }
        }

        // Loads the scenery and the characters, then opens the loading screen.
        internal void Load()
        {
            Simulator.Reset();
            World.Reset();
            LoadScenery(LevelParams.mLevel);
            CCharacterManager manager = CReflectionHelper.CreateInstance<CCharacterManager>((string)LevelParams.mLevel.Attribute("CharacterManager"), LevelParams);
            foreach (CCharacter character in manager.CreateCharacters(this, mSharedData))
            {
                (character.CharacterParams.Owner == CCharacterParams.EOwner.Local ? mLocalCharacters : mBotCharacters).Add(character);
            }
            OnFinalLoadingStep();
            CameraManager.DisableAll();
            CameraManager.EnableCamera(LevelParams.GameMode.GetFreeCamera(), true);
            mStateMachine.Begin((int)EState.Loading);
            LayerManager.OpenLayer("LoadingScreen", LevelParams);
        }

        internal void Release()
        {
            foreach (CCharacter character in Characters)
            {
                character.Release();
            }
        }

        internal void Pause(bool pause)
        {
            mPaused = pause;
            foreach (CCharacter character in Characters)
            {
                character.OnPause(pause);
            }
        }

        protected internal virtual void Update(TTime elapsed)
        {
            if (!mPaused)
            {
                mStateMachine.Update(elapsed);
                mSharedData.Clear();
                foreach (CCharacter character in Characters)
                {
                    mSharedData.Add(character.SharedData);
                }
                foreach (CCharacter character in Characters)
                {
                    character.Update(elapsed);
                }
            }
        }

        protected internal virtual void OnFinalLoadingStep()
        {
        }

        protected internal virtual void OnGamePurchased()
        {
        }

        protected virtual void Restart()
        {
        }

        protected internal virtual bool ObjectiveAchieved
        {
            get { return mLocalCharacters.Count > 0 && mLocalCharacters[0].ObjectiveAchieved; }
        }

        private int OnLoopLoadingState(TTime elapsed)
        {
            return (int)(LayerManager.IsOpen("LoadingScreen") ? EState.Loading : EState.Playing);
        }

        // Opens the HUD as each local character's display, starts play and the voice cue.
        protected internal virtual void OnEnterPlayingState()
        {
            CameraManager.EnableCamera(LevelParams.GameMode.GetFreeCamera(), false);
            foreach (CCharacter character in mLocalCharacters)
            {
                LayerManager.OpenLayer("PlayerDisplay");
                character.Display = (CCharacterDisplayLayer)LayerManager.GetLayer("PlayerDisplay");
                character.InitCameras();
                character.EnableDisplay(true);
            }
            foreach (CCharacter character in Characters)
            {
                character.StateMachine.ChangeState(CCharacter.PlayingState);
            }
            string voiceCue = LevelParams.GetCustomProperties().GetStringProperty("VoiceCue");
            if (voiceCue != null)
            {
                CActionGame.VoicePlayer.Play(voiceCue);
            }
        }

        // Calls OnTrigger for each enabled trigger the local player's capsule touches.
        protected internal virtual int OnLoopPlayingState(TTime elapsed)
        {
            foreach (CCharacter character in mLocalCharacters)
            {
                foreach (CTrigger trigger in mTriggers)
                {
                    if (trigger.Enabled && ((Triggers.CSphereTrigger)trigger).Touches(character.Position, character.CapsuleRadius, character.CapsuleHeight))
                    {
                        character.OnTrigger(trigger);
                    }
                }
            }
            bool finished = mLocalCharacters.Exists(character => character.StateMachine.CurrentStateId == CCharacter.FinishedState);
            return (int)(ObjectiveAchieved || finished ? EState.Finishing : EState.Playing);
        }

        protected internal virtual void OnEnterFinishingState()
        {
            Success = ObjectiveAchieved;
            foreach (CCharacter character in Characters)
            {
                if (character.IsPlaying)
                {
                    character.StateMachine.ChangeState(CCharacter.FinishedState);
                }
            }
        }

        private int OnLoopFinishingState(TTime elapsed)
        {
            return (int)(mStateMachine.CurrentStateLoopTime >= TTime.FromMilliseconds(1000) ? EState.Results : EState.Finishing);
        }

        // Results of each local character: entries, stored in the profile, scores submitted.
        protected internal virtual void OnEnterResultsState()
        {
            CGameMode gameMode = LevelParams.GameMode;
            CLevelResults results = new CLevelResults();
            results.IsFinalStage = gameMode.CurrentLevelIndex == gameMode.LevelCount - 1;
            results.ObjectiveAchieved = Success;
            results.LevelDescription = LevelParams.LevelDescription;
            foreach (CCharacter character in mLocalCharacters)
            {
                results.mEntries.Add(character.GetLevelResults(Success));
                character.StoreLevelResultsInProfile(gameMode.CurrentLevelIndex, Success);
                character.SubmitScores(Success);
            }
            LayerManager.OpenLayer("LevelResults", results);
        }

        internal void Show()
        {
            CScreen.Print("  level " + (string)LevelParams.mLevel.Attribute("Name") + ": " + (EState)mStateMachine.CurrentStateId + (mPaused ? ", paused" : ""));
            foreach (CCharacter character in Characters)
            {
                CScreen.Print("  " + character.Describe());
            }
            foreach (CFreeCamera camera in CameraManager.EnabledCameras)
            {
                CScreen.Print("  " + camera);
            }
            CScreen.Print("  " + SceneManager.Describe());
        }
    }

    public struct TSharedCharacterData
    {
        public bool mIsLocal;
        public int mEntityId;
        public TVector3 mPosition;
        public float mCapsuleHeight;
        public bool mIsDead;
    }

    public class CBotParams
    {
        public int AttackDamage { get; internal set; }
        public float AttackDistance { get; internal set; }
        public float HitDistance { get; internal set; }
    }

    /// <summary>
    /// A character template of ActionGameParams.xml; its attributes are the custom properties.
    /// </summary>
    public class CCharacterTemplate
    {
        internal XElement mTemplate;
        private CPropertyParser mProperties;

        internal CCharacterTemplate(XElement template)
        {
            mTemplate = template;
            mProperties = Properties(template);
        }

        internal static CPropertyParser Properties(XElement element)
        {
            CPropertyParser properties = new CPropertyParser();
            foreach (XAttribute attribute in element.Attributes())
            {
                properties.Set(attribute.Name.LocalName, attribute.Value);
            }
            return properties;
        }

        public CPropertyParser GetCustomProperties()
        {
            return mProperties;
        }

        public float WalkSpeed
        {
            get { return mProperties.GetFloatProperty("WalkSpeed"); }
        }

        public float RunSpeed
        {
            get { return mProperties.GetFloatProperty("RunSpeed"); }
        }

        public Vector2 LookSpeed
        {
            get { return ParseVector2("LookSpeed"); }
        }

        public Vector2 LookSensitivityFactor
        {
            get { return ParseVector2("LookSensitivityFactor"); }
        }

        private Vector2 ParseVector2(string name)
        {
            string[] parts = mProperties.GetStringArrayProperty(name);
            return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }

    public class CCharacterParams
    {
        public enum EOwner
        {
            Local,
            Bot
        }

        public EOwner Owner { get; internal set; }
        public int LocalIndex { get; internal set; }
        public CCharacterTemplate Template { get; internal set; }
        public CPropertyParser CustomLevelProperties { get; internal set; }
        public CBotParams BotParams { get; internal set; }
        public CArray<TSharedCharacterData> SharedData { get; internal set; }
        public Matrix WorldMatrix { get; internal set; }
        public bool PublishScores { get; internal set; }
        public int GameModeId { get; internal set; }
        public int StageId { get; internal set; }
        internal int Id { get; set; }
        internal string Name { get; set; }
        internal List<TVector3> GuideNodes { get; set; }
    }

    /// <summary>
    /// Creates the level's characters: the local player (the level's Player entry) and its bots,
    /// each at GetStartingPosition.
    /// </summary>
    public class CCharacterManager
    {
        private CLevelParams mLevelParams;

        public CCharacterManager(CLevelParams param)
        {
            mLevelParams = param;
        }

        protected internal virtual Matrix GetStartingPosition(CCharacterParams characterParams, int index, int numCharacters, CArena arena)
        {
            return Matrix.Identity;
        }

        internal List<CCharacter> CreateCharacters(CArena arena, CArray<TSharedCharacterData> sharedData)
        {
            List<XElement> entries = mLevelParams.mLevel.Elements().Where(entry => entry.Name == "Player" || entry.Name == "Bot").ToList();
            List<CCharacter> characters = new List<CCharacter>();
            for (int i = 0; i < entries.Count; i++)
            {
                XElement entry = entries[i];
                bool local = entry.Name == "Player";
                CCharacterParams param = new CCharacterParams();
                param.Id = i + 1;
                param.Owner = local ? CCharacterParams.EOwner.Local : CCharacterParams.EOwner.Bot;
                param.Name = local ? ControllerManager.GetProfileData<CCommonProfileData>(EControllerId.Id0).UserName : (string)entry.Attribute("Template") + " " + i;
                param.Template = new CCharacterTemplate(CActionGame.ActionGameParams.Elements("Template").First(template => (string)template.Attribute("Name") == (string)entry.Attribute("Template")));
                param.CustomLevelProperties = mLevelParams.GetCustomProperties();
                param.BotParams = new CBotParams() { AttackDamage = (int?)entry.Attribute("AttackDamage") ?? 0, AttackDistance = (float?)entry.Attribute("AttackDistance") ?? 0.0f, HitDistance = (float?)entry.Attribute("HitDistance") ?? 0.0f };
                param.SharedData = sharedData;
                param.PublishScores = (bool?)mLevelParams.mGameMode.Attribute("PublishScores") ?? false;
                param.GameModeId = (int)mLevelParams.mGameMode.Attribute("Id");
                param.StageId = (int?)mLevelParams.mGameMode.Attribute("Stage") ?? 0;
                param.GuideNodes = ((string)entry.Attribute("Guide") ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(CPropertyParser.ParseVector3).ToList();
                param.WorldMatrix = GetStartingPosition(param, i, entries.Count, arena);
                CCharacter character = CReflectionHelper.CreateInstance<CCharacter>((string)entry.Attribute("Class"), param);
                World.Add(character);
                character.StateMachine.Begin(CCharacter.WaitingState);
                characters.Add(character);
            }
            return characters;
        }
    }

    /// <summary>
    /// Player one's settings, kept in the save folder; the common fields are written before the
    /// game's own.
    /// </summary>
    public class CCommonProfileData
    {
        public CCommonProfileData(string userName)
        {
            UserName = userName;
            AimingAssistance = 1;
            Rumble = 1;
            MusicVolume = 8;
            SoundVolume = 8;
        }

        internal string UserName { get; private set; }
        public int InvertYAxis { get; set; }
        public int AimingSensitivityX { get; set; }
        public int AimingSensitivityY { get; set; }
        public int AimingAssistance { get; set; }
        public int MusicVolume { get; set; }
        public int SoundVolume { get; set; }
        public int Rumble { get; set; }

        public bool YAxisInverted
        {
            get { return InvertYAxis == 1; }
        }

        public bool AimingAssistanceEnabled
        {
            get { return AimingAssistance == 1; }
        }

        public bool RumbleEnabled
        {
            get { return Rumble == 1; }
        }

        private string FileName
        {
            get { return Path.Combine(CActionGame.SaveFolder, "profile-" + UserName + ".dat"); }
        }

        protected virtual void SaveData(BinaryWriter writer)
        {
        }

        protected virtual void LoadData(BinaryReader reader)
        {
        }

        public void Save()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(FileName)))
            {
                foreach (int value in new int[] { InvertYAxis, AimingSensitivityX, AimingSensitivityY, AimingAssistance, MusicVolume, SoundVolume, Rumble })
                {
                    writer.Write(value);
                }
                SaveData(writer);
            }
        }

        internal void Load()
        {
            if (File.Exists(FileName))
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(FileName)))
                {
                    InvertYAxis = reader.ReadInt32();
                    AimingSensitivityX = reader.ReadInt32();
                    AimingSensitivityY = reader.ReadInt32();
                    AimingAssistance = reader.ReadInt32();
                    MusicVolume = reader.ReadInt32();
                    SoundVolume = reader.ReadInt32();
                    Rumble = reader.ReadInt32();
                    LoadData(reader);
                }
            }
        }
    }

    public delegate void SpinnerCallback(CSpinner spinner, int spinnerValue);

    /// <summary>
    /// A menu whose spinners are loaded from the profile on open (CopyFromProfile set) and write
    /// to it on each change; the profile is saved on close when SaveChanges is set.
    /// </summary>
    public class COptionsMenu : CMenu
    {
        private Dictionary<string, SpinnerCallback> mCallbacks = new Dictionary<string, SpinnerCallback>();

        public COptionsMenu(CLayerParams param)
            : base(param)
        {
        }

        public bool CopyFromProfile { get; private set; }
        public bool SaveChanges { get; set; }

        public void RegisterSpinnerCallback(string spinnerName, SpinnerCallback callback)
        {
            mCallbacks[spinnerName] = callback;
        }

        public CCommonProfileData GetProfileData()
        {
            return ControllerManager.GetProfileData<CCommonProfileData>(EControllerId.Id0);
        }

        protected internal override void OnOpen(object param)
        {
            base.OnOpen(param);
            SaveChanges = false;
            CopyFromProfile = true;
            foreach (KeyValuePair<string, SpinnerCallback> callback in mCallbacks.ToList())
            {
                CSpinner spinner = (CSpinner)GetWindow(callback.Key);
                if (callback.Value != null)
                {
                    callback.Value(spinner, spinner.CurrentIndex);
                }
            }
            CopyFromProfile = false;
        }

        protected internal override void OnSpinnerChanged(CSpinner spinner)
        {
            SpinnerCallback callback;
            if (mCallbacks.TryGetValue(spinner.Name, out callback) && callback != null)
            {
                callback(spinner, spinner.CurrentIndex);
            }
        }

        protected internal override void OnClose(bool closingAllLayers)
        {
            CCommonProfileData profile = GetProfileData();
            if (SaveChanges && profile != null)
            {
                profile.Save();
                SoundPlayer.SoundVolume = profile.SoundVolume;
                SoundPlayer.MusicVolume = profile.MusicVolume;
            }
            base.OnClose(closingAllLayers);
        }
    }
}

namespace Engine.Games.Action.Triggers
{
    /// <summary>
    /// A trigger that a capsule touches when it comes within the sphere's radius.
    /// </summary>
    public class CSphereTrigger : CTrigger
    {
        private TVector3 mPosition;
        private float mRadius;

        internal CSphereTrigger(int id, TVector3 position, float radius)
            : base(id)
        {
            mPosition = position;
            mRadius = radius;
        }

        internal bool Touches(TVector3 position, float capsuleRadius, float capsuleHeight)
        {
            TVector3 toTrigger = mPosition - position;
            float height = CMath.Clamp(toTrigger.Y, 0.0f, capsuleHeight);
            toTrigger.Y -= height;
            return toTrigger.Length <= mRadius + capsuleRadius;
        }
    }
}
