/*
 * Drives an optional muzzle-flash light for a gun. The light is named by the weapon's "LightName"
 * custom property and starts disabled. It is switched on when the firing state is entered, blinks
 * while that state loops for guns that are not single-shot, and is switched off on leaving the
 * state. While lit, Update moves it to FlashBoneTransform each frame.
 */
using Engine;
using Engine.Games;
using Engine.Games.Action;
using Engine.Gui;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Input;
using Engine.Logic;

namespace Monastery2
{
    /// <summary>
    /// A handgun weapon.
    /// </summary>
    public class CGun : CWeapon
    {
        // *** TYPES ***
        private ILight mLight; // muzzle flash light
        private float mRadius;
        private bool mSingleShot;

        // *** INTERFACE ***
        public CGun(int entityId, CWeaponParams param)
            : base(entityId, param)
        {
            CPropertyParser propertyParser = param.GetCustomProperties();
            if (propertyParser != null)
            {
                string lightName = propertyParser.GetStringProperty("LightName");
                if (string.IsNullOrEmpty(lightName) == false)
                {
                    mLight = SceneManager.GetLight(lightName);
                    if (mLight != null)
                    {
                        mLight.Enabled = false; // initially, we don't want to show the muzzleflash
                    }
                }
            }
            // The radius is copied once, here, and stays 0 when no light was found, so later
            // changes to the light's radius are not reflected by Radius.
            mRadius = mLight != null ? mLight.Radius : 0.0f;
            mSingleShot = param.SingleShot;
        }
        public override void Release()
        {
            base.Release();

            mLight = null; // not actually necessary since the light was added to the scene, we could just let the scene take care of releasing everything
        }
        public float Radius
        {
            get
            {
                return mRadius;
            }
        }

        // *** UPDATE ***
        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);

            if (mLight != null && mLight.Enabled == true)
            {
                mLight.Transform = FlashBoneTransform;
            }
        }
        protected override void OnEnterFiringState()
        {
            base.OnEnterFiringState();

            // enable light
            if (mLight != null)
            {
                mLight.Enabled = true;
            }
        }
        protected override int OnLoopFiringState(TTime elapsed)
        {
            // blink light
            if (mLight != null && mSingleShot == false)
            {
                // Toggles on loop counts 3, 7, 11 and so on, so a light switched on when firing
                // began goes off at count 3, on at 7 and off at 11; whatever state it is in,
                // OnLeaveFiringState turns it off.
                if (StateMachine.CurrentStateLoopCount % 4 == 3)
                {
                    mLight.Enabled = !mLight.Enabled;
                }
            }

            return base.OnLoopFiringState(elapsed);
        }
        protected override void OnLeaveFiringState()
        {
            base.OnLeaveFiringState();

            // disable light
            if (mLight != null)
            {
                mLight.Enabled = false;
            }
        }
    }
}
