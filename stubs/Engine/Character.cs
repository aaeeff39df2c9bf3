// Stand-in for the game's engine: characters (states, movement, damage, sounds, particles,
// animations, weapons, bot controllers) and the animation player.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Engine.Animation;
using Engine.Audio;
using Engine.Graphics;
using Engine.Input;
using Engine.Logic;
using Engine.Logic.API;
using Engine.Logic.Controllers;
using Engine.Physics;
using Engine.Physics.API;
using Microsoft.Xna.Framework;

namespace Engine.Games.Action
{
    public interface IBotGuide
    {
        bool HasSpline { get; }
        TVector3 Position { get; }
        void ResetToFirstNode();
        void SetSpline(CCharacterParams param);
    }

    /// <summary>
    /// A character: the states Waiting, Playing and Finished, where a loop's result is the next
    /// state; it moves by LinearVelocity while playing and takes damage up to its template's
    /// maximum.
    /// </summary>
    public class CCharacter : CEntity
    {
        internal const int WaitingState = 0;
        internal const int PlayingState = 1;
        internal const int FinishedState = 2;

        private CCapsule mCapsule;
        private Dictionary<int, CSource> mSoundSources = new Dictionary<int, CSource>();
        private Dictionary<int, IParticleEmitter> mParticleEmitters = new Dictionary<int, IParticleEmitter>();
        private CAnimationPlayer mAnimations;
        private CBotGuide mBotGuide = new CBotGuide();
        private List<CWeapon> mWeapons = new List<CWeapon>();
        private int mActiveWeapon = -1;
        private bool mWeaponHidden;

        public CCharacter(CCharacterParams param)
            : base(param.Id)
        {
            CharacterParams = param;
            Name = param.Name;
            ControllerId = (EControllerId)param.LocalIndex;
            PathFinder = new CPathFinder();
            StateMachine = new CStateMachine();
            StateMachine.AddState(new TState(WaitingState, OnEnterWaitingState, OnLoopWaitingState, OnLeaveWaitingState));
            StateMachine.AddState(new TState(PlayingState, OnEnterPlayingState, OnLoopPlayingState, OnLeavePlayingState));
            StateMachine.AddState(new TState(FinishedState, OnEnterFinishedState, OnLoopFinishedState, null));
            Position = new TVector3(param.WorldMatrix.Translation);
            ForwardVector = new TVector3(param.WorldMatrix.Forward);
            Visible = true;

            CPropertyParser template = CharacterTemplate.GetCustomProperties();
            mCapsule = new CCapsule() { mOwner = this, mRadius = template.GetFloatProperty("CapsuleRadius"), mHeight = template.GetFloatProperty("CapsuleHeight"), mGroupId = template.GetIntProperty("CollisionGroup") };
            Simulator.Detector.mCapsules.Add(mCapsule);
            mAnimations = new CAnimationPlayer(CharacterTemplate.mTemplate, template.GetIntProperty("DefaultAnimation"));
        }

        public string Name { get; private set; }
        public EControllerId ControllerId { get; private set; }
        public CCharacterParams CharacterParams { get; private set; }
        public CStateMachine StateMachine { get; private set; }
        public CPathFinder PathFinder { get; private set; }
        public CCharacterDisplayLayer Display { get; internal set; }
        public TVector3 Position { get; set; }
        public TVector3 LinearVelocity { get; set; }
        public TVector3 ForwardVector { get; set; }
        public bool Visible { get; set; }
        public int Damage { get; private set; }

        public CCharacterTemplate CharacterTemplate
        {
            get { return CharacterParams.Template; }
        }

        public bool IsPlaying
        {
            get { return StateMachine.CurrentStateId == PlayingState; }
        }

        public float CapsuleRadius
        {
            get { return mCapsule.mRadius; }
        }

        public float CapsuleHeight
        {
            get { return mCapsule.mHeight; }
        }

        public bool CapsuleEnabled
        {
            get { return mCapsule.mEnabled; }
            set { mCapsule.mEnabled = value; }
        }

        public int MaxDamage
        {
            get { return CharacterTemplate.GetCustomProperties().GetIntProperty("MaxDamage"); }
        }

        public bool FullDamage
        {
            get { return Damage >= MaxDamage; }
        }

        public IBotGuide BotGuide
        {
            get { return mBotGuide; }
        }

        public IWeapon ActiveWeapon
        {
            get { return mActiveWeapon >= 0 ? mWeapons[mActiveWeapon] : null; }
        }

        internal TSharedCharacterData SharedData
        {
            get
            {
                TSharedCharacterData data = new TSharedCharacterData();
                data.mIsLocal = CharacterParams.Owner == CCharacterParams.EOwner.Local;
                data.mEntityId = Id;
                data.mPosition = Position;
                data.mCapsuleHeight = CapsuleHeight;
                data.mIsDead = FullDamage;
                return data;
            }
        }

        public void ResetLinearVelocity()
        {
            LinearVelocity = new TVector3();
        }

        public void IncreaseDamage(int damagePoints)
        {
            Damage = CMath.Clamp(Damage + damagePoints, 0, MaxDamage);
            OnIncreasedDamage();
        }

        public void AdvanceBotGuide(TTime elapsed, float distance)
        {
            mBotGuide.Advance(distance);
        }

        public override void Release()
        {
            base.Release();
            Simulator.Detector.mCapsules.Remove(mCapsule);
            World.Remove(this);
        }

        public override void Update(TTime elapsed)
        {
            // A character whose capsule is off (a dead bot) is not moved by its velocity.
            if (IsPlaying && CapsuleEnabled)
            {
                Position = Position + LinearVelocity * elapsed.FloatSeconds;
            }
            mCapsule.mPosition = Position;
            base.Update(elapsed);
            foreach (CWeapon weapon in mWeapons)
            {
                weapon.Update(elapsed);
            }
            StateMachine.Update(elapsed);
            mAnimations.Update(elapsed);
            foreach (CSource source in mSoundSources.Values)
            {
                source.Update(elapsed);
            }
        }

        protected internal virtual void Restart()
        {
        }

        protected internal virtual void InitCameras()
        {
        }

        protected internal virtual void EnableDisplay(bool enable)
        {
        }

        protected internal virtual void OnPause(bool pause)
        {
        }

        protected virtual void OnEnterWaitingState()
        {
        }

        protected virtual int OnLoopWaitingState(TTime elapsed)
        {
            return WaitingState;
        }

        protected virtual void OnLeaveWaitingState()
        {
        }

        protected virtual void OnEnterPlayingState()
        {
        }

        protected virtual int OnLoopPlayingState(TTime elapsed)
        {
            return PlayingState;
        }

        protected virtual void OnLeavePlayingState()
        {
        }

        protected virtual void OnEnterFinishedState()
        {
        }

        protected virtual int OnLoopFinishedState(TTime elapsed)
        {
            return FinishedState;
        }

        protected internal virtual void OnTrigger(CTrigger trigger)
        {
        }

        protected internal virtual void OnBulletImpact(TVector3 contactPoint, int damagePoints)
        {
        }

        protected internal virtual void OnWeaponChanged()
        {
        }

        protected virtual void OnIncreasedDamage()
        {
        }

        protected internal virtual bool ObjectiveAchieved
        {
            get { return false; }
        }

        protected internal virtual CLevelResults.TEntry GetLevelResults(bool success)
        {
            return new CLevelResults.TEntry(Name);
        }

        protected internal virtual void StoreLevelResultsInProfile(int levelIndex, bool success)
        {
        }

        protected internal virtual void SubmitScores(bool success)
        {
        }

        // *** SOUNDS AND PARTICLES ***
        protected void AddSoundSource(int id, string soundName)
        {
            mSoundSources[id] = new CSource(soundName);
        }

        protected CSource GetSoundSource(int id)
        {
            CSource source;
            return mSoundSources.TryGetValue(id, out source) ? source : null;
        }

        protected void AddParticleEmitter(int id, string particleSystemName)
        {
            mParticleEmitters[id] = new CParticleEmitter();
        }

        protected IParticleEmitter GetParticleEmitter(int id)
        {
            IParticleEmitter emitter;
            return mParticleEmitters.TryGetValue(id, out emitter) ? emitter : null;
        }

        // *** ANIMATIONS ***
        public int CurrentAnimationId
        {
            get { return mAnimations.MainId; }
        }

        public bool DefaultAnimationEnabled
        {
            get { return mAnimations.DefaultEnabled; }
            set { mAnimations.DefaultEnabled = value; }
        }

        public float MainAnimationTimeRelative
        {
            get { return mAnimations.MainTimeRelative; }
        }

        public bool UpperAnimationIsActive
        {
            get { return mAnimations.UpperId != 0; }
        }

        public float UpperAnimationTimeRelative
        {
            get { return mAnimations.UpperTimeRelative; }
        }

        public void PlayAnimation(int animationId, bool restart)
        {
            mAnimations.Play(animationId, restart);
        }

        public bool AnimationAffectsFullSkeleton(int animationId)
        {
            return mAnimations.Get(animationId).mFullSkeleton;
        }

        public void RegisterAnimationEventHandlers(int animationId, params AnimationEventHandler[] handlers)
        {
            mAnimations.Get(animationId).mHandlers = handlers;
        }

        // *** WEAPONS ***
        public void SetAvailableWeapons(string[] weaponNames)
        {
            mWeapons.Clear();
            for (int i = 0; weaponNames != null && i < weaponNames.Length; i++)
            {
                XElement data = CActionGame.ActionGameParams.Elements("Weapon").First(weapon => (string)weapon.Attribute("Name") == weaponNames[i]);
                CWeapon weapon = CReflectionHelper.CreateInstance<CWeapon>((string)data.Attribute("Class"), i, new CWeaponParams(data));
                weapon.mOwner = this;
                mWeapons.Add(weapon);
            }
            mActiveWeapon = -1;
        }

        public void SelectFirstWeapon()
        {
            SelectWeapon(0);
        }

        public void SelectNextWeapon()
        {
            SelectWeapon(mActiveWeapon + 1);
        }

        public void SelectPreviousWeapon()
        {
            SelectWeapon(mActiveWeapon - 1 + mWeapons.Count);
        }

        private void SelectWeapon(int index)
        {
            if (mWeapons.Count > 0)
            {
                mActiveWeapon = index % mWeapons.Count;
                OnWeaponChanged();
            }
        }

        public void FireWeapon(bool repeat)
        {
            if (mActiveWeapon >= 0)
            {
                mWeapons[mActiveWeapon].Fire(repeat);
            }
        }

        public void ReloadWeapon()
        {
            if (mActiveWeapon >= 0)
            {
                mWeapons[mActiveWeapon].Reload();
            }
        }

        public void EnableWeaponAutoReloading(bool enable)
        {
            foreach (CWeapon weapon in mWeapons)
            {
                weapon.mAutoReloading = enable;
            }
        }

        public void SetWeaponTransform(Matrix transform)
        {
            foreach (CWeapon weapon in mWeapons)
            {
                weapon.mTransform = transform;
            }
        }

        public void HideWeapon()
        {
            mWeaponHidden = true;
        }

        internal string Describe()
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0}: {1} at {2} damage {3}/{4} {5}", Name, StateNames[StateMachine.CurrentStateId + 1], Position, Damage, MaxDamage, Visible ? "visible" : "hidden");
            line += CurrentAnimationId != 0 ? ", animation " + CurrentAnimationId : "";
            line += UpperAnimationIsActive ? ", upper animation " + mAnimations.UpperId : "";
            line += mParticleEmitters.Count > 0 ? string.Format(CultureInfo.InvariantCulture, ", blood {0:0.00}", mParticleEmitters.Values.First().Rate) : "";
            line += ActiveWeapon != null ? "; weapon " + (mWeaponHidden ? "hidden" : mWeapons[mActiveWeapon].Describe()) : "";
            return line;
        }

        private static readonly string[] StateNames = { "-", "Waiting", "Playing", "Finished" };
    }
}

namespace Engine.Animation
{
    public delegate void AnimationEventHandler(int eventIndex);

    /// <summary>
    /// An animation of a character template: its length, looping, full skeleton or upper body,
    /// and the times of its events.
    /// </summary>
    public class CAnimation
    {
        internal int mId;
        internal float mLength;
        internal bool mLoop;
        internal bool mFullSkeleton;
        internal float[] mEventTimes;
        internal AnimationEventHandler[] mHandlers = new AnimationEventHandler[0];

        internal CAnimation(XElement animation)
        {
            mId = (int)animation.Attribute("Id");
            mLength = (int)animation.Attribute("Length") / 1000.0f;
            mLoop = (bool?)animation.Attribute("Loop") ?? false;
            mFullSkeleton = (string)animation.Attribute("UpperBody") != "true";
            mEventTimes = (CStringHelper.SplitCommaSeparated((string)animation.Attribute("Events"), true) ?? new string[0]).Select(time => int.Parse(time) / 1000.0f).ToArray();
        }

        // Moves time on, calling the handlers of the events passed; true once a one-shot ends.
        internal bool Advance(ref float time, float elapsed)
        {
            float from = time;
            time += elapsed;
            bool ended = time >= mLength;
            if (ended && mLoop)
            {
                FireEvents(from, mLength);
                time -= mLength;
                from = -1.0f;
            }
            FireEvents(from, ended && !mLoop ? mLength : time);
            return ended && !mLoop;
        }

        private void FireEvents(float from, float to)
        {
            for (int i = 0; i < mEventTimes.Length; i++)
            {
                if (mEventTimes[i] > from && mEventTimes[i] <= to && i < mHandlers.Length && mHandlers[i] != null)
                {
                    mHandlers[i](i);
                }
            }
        }
    }

    /// <summary>
    /// Plays one main animation and one upper-body overlay; a finished one-shot returns to the
    /// default animation while that is enabled. Id 0 plays nothing.
    /// </summary>
    internal class CAnimationPlayer
    {
        private Dictionary<int, CAnimation> mAnimations = new Dictionary<int, CAnimation>();
        private int mDefaultId;
        private float mMainTime;
        private float mUpperTime;

        public CAnimationPlayer(XElement template, int defaultId)
        {
            foreach (XElement animation in template.Elements("Animation"))
            {
                CAnimation item = new CAnimation(animation);
                mAnimations[item.mId] = item;
            }
            mDefaultId = defaultId;
            DefaultEnabled = true;
        }

        public int MainId { get; private set; }
        public int UpperId { get; private set; }
        public bool DefaultEnabled { get; set; }

        public float MainTimeRelative
        {
            get { return MainId != 0 ? mMainTime / Get(MainId).mLength : 0.0f; }
        }

        public float UpperTimeRelative
        {
            get { return UpperId != 0 ? mUpperTime / Get(UpperId).mLength : 0.0f; }
        }

        public CAnimation Get(int id)
        {
            return mAnimations[id];
        }

        public void Play(int id, bool restart)
        {
            if (id == 0)
            {
                MainId = 0;
                UpperId = 0;
            }
            else if (!Get(id).mFullSkeleton)
            {
                UpperId = id;
                mUpperTime = 0.0f;
            }
            else if (id != MainId || restart)
            {
                MainId = id;
                mMainTime = 0.0f;
            }
        }

        public void Update(TTime elapsed)
        {
            if (MainId != 0 && Get(MainId).Advance(ref mMainTime, elapsed.FloatSeconds))
            {
                if (DefaultEnabled)
                {
                    MainId = mDefaultId;
                    mMainTime = 0.0f;
                }
                else
                {
                    mMainTime = Get(MainId).mLength;
                }
            }
            if (UpperId != 0 && Get(UpperId).Advance(ref mUpperTime, elapsed.FloatSeconds))
            {
                UpperId = 0;
            }
        }
    }
}
