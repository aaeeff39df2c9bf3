// Stand-in for the game's engine: weapons. A shot is a ray from the weapon's transform (the
// player's camera) along its look vector, to the first visible character capsule it meets.
using System.Globalization;
using System.Xml.Linq;
using Engine.Audio.API;
using Engine.Logic;
using Engine.Physics;
using Engine.Physics.API;
using Microsoft.Xna.Framework;

namespace Engine.Games.Action
{
    public interface IWeapon
    {
        int CurrentClipAmmo { get; }
        int RemainingClipsAmmo { get; }
        bool IsFiring { get; }
        bool IsAimingAtEntity(float radius);
    }

    /// <summary>
    /// A weapon's entry in ActionGameParams.xml; its attributes are the custom properties.
    /// </summary>
    public class CWeaponParams
    {
        private CPropertyParser mProperties;

        internal CWeaponParams(XElement weapon)
        {
            mProperties = CCharacterTemplate.Properties(weapon);
        }

        public CPropertyParser GetCustomProperties()
        {
            return mProperties;
        }

        public bool SingleShot
        {
            get { return mProperties.GetStringProperty("SingleShot") == "true"; }
        }
    }

    /// <summary>
    /// The states Idle, Firing (one shot, for FireTime) and Reloading (for ReloadTime). A single
    /// shot weapon ignores repeat fire; with auto-reloading an empty clip reloads itself.
    /// </summary>
    public class CWeapon : CEntity, IWeapon
    {
        private enum EState
        {
            Idle,
            Firing,
            Reloading
        }

        internal CCharacter mOwner;
        internal Matrix mTransform = Matrix.Identity;
        internal bool mAutoReloading;
        private CWeaponParams mParams;
        private CPropertyParser mProperties;

        public CWeapon(int entityId, CWeaponParams param)
            : base(entityId)
        {
            mParams = param;
            mProperties = param.GetCustomProperties();
            CurrentClipAmmo = mProperties.GetIntProperty("ClipSize");
            RemainingClipsAmmo = CurrentClipAmmo * (mProperties.GetIntProperty("Clips") - 1);
            StateMachine = new CStateMachine();
            StateMachine.AddState(new TState((int)EState.Idle, null, null, null));
            StateMachine.AddState(new TState((int)EState.Firing, OnEnterFiringState, OnLoopFiringState, OnLeaveFiringState));
            StateMachine.AddState(new TState((int)EState.Reloading, OnEnterReloadingState, OnLoopReloadingState, null));
            StateMachine.Begin((int)EState.Idle);
        }

        protected CStateMachine StateMachine { get; private set; }
        public int CurrentClipAmmo { get; private set; }
        public int RemainingClipsAmmo { get; private set; }

        public bool IsFiring
        {
            get { return StateMachine.CurrentStateId == (int)EState.Firing; }
        }

        // The muzzle: half a unit ahead of the weapon's transform.
        protected Matrix FlashBoneTransform
        {
            get { return Matrix.CreateTranslation(Vector3.Forward * 0.5f) * mTransform; }
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
            StateMachine.Update(elapsed);
        }

        public bool IsAimingAtEntity(float radius)
        {
            float distance;
            return FirstTarget(radius, out distance) != null;
        }

        internal void Fire(bool repeat)
        {
            if ((repeat && mParams.SingleShot) || StateMachine.CurrentStateId != (int)EState.Idle)
            {
                return;
            }
            if (CurrentClipAmmo > 0)
            {
                StateMachine.ChangeState((int)EState.Firing);
            }
            else if (mAutoReloading)
            {
                Reload();
            }
        }

        internal void Reload()
        {
            if (StateMachine.CurrentStateId == (int)EState.Idle && CurrentClipAmmo < mProperties.GetIntProperty("ClipSize") && RemainingClipsAmmo > 0)
            {
                StateMachine.ChangeState((int)EState.Reloading);
            }
        }

        // Shoots: the first character capsule on the ray takes the weapon's damage.
        protected internal virtual void OnEnterFiringState()
        {
            CurrentClipAmmo--;
            SoundPlayer.PlaySound(mProperties.GetStringProperty("Name") + "Fire");
            float distance;
            CCapsule target = FirstTarget(0.0f, out distance);
            if (target != null)
            {
                Vector3 contact = mTransform.Translation + mTransform.Forward * distance;
                ((CCharacter)target.mOwner).OnBulletImpact(new TVector3(contact), mProperties.GetIntProperty("Damage"));
            }
        }

        protected internal virtual int OnLoopFiringState(TTime elapsed)
        {
            if (StateMachine.CurrentStateLoopTime >= TTime.FromMilliseconds(mProperties.GetIntProperty("FireTime")))
            {
                return (int)(mAutoReloading && CurrentClipAmmo == 0 && RemainingClipsAmmo > 0 ? EState.Reloading : EState.Idle);
            }
            return (int)EState.Firing;
        }

        protected internal virtual void OnLeaveFiringState()
        {
        }

        private void OnEnterReloadingState()
        {
            SoundPlayer.PlaySound(mProperties.GetStringProperty("Name") + "Reload");
        }

        private int OnLoopReloadingState(TTime elapsed)
        {
            if (StateMachine.CurrentStateLoopTime >= TTime.FromMilliseconds(mProperties.GetIntProperty("ReloadTime")))
            {
                int ammo = CMath.Clamp(mProperties.GetIntProperty("ClipSize") - CurrentClipAmmo, 0, RemainingClipsAmmo);
                CurrentClipAmmo += ammo;
                RemainingClipsAmmo -= ammo;
                return (int)EState.Idle;
            }
            return (int)EState.Reloading;
        }

        private CCapsule FirstTarget(float radius, out float distance)
        {
            return Simulator.Detector.FirstCapsuleOnRay(mTransform.Translation, mTransform.Forward, mProperties.GetFloatProperty("Range"), radius,
                capsule => capsule.mOwner != mOwner && ((CCharacter)capsule.mOwner).Visible, out distance);
        }

        internal string Describe()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}/{2} {3}", mProperties.GetStringProperty("Name"), CurrentClipAmmo, RemainingClipsAmmo, (EState)StateMachine.CurrentStateId);
        }
    }
}
