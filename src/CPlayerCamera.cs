/*
 * Keeps a local player's view: the list of camera ids for that player, one of which is current,
 * and a flash light that follows the view. Setters, look commands, frustum tests and the fall
 * effect act only when the current id resolves to an enabled first-person camera, and otherwise
 * return defaults or do nothing. Activate enables the first camera and resets it; Update then
 * places the camera each frame at the stored position plus a sine head bob and moves the flash
 * light, and Change cycles to the next camera.
 */
using Engine;
using Engine.Animation;
using Engine.Audio;
using Engine.Games;
using Engine.Games.Action;
using Engine.Gui;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Input;
using Engine.Input.API;
using Engine.Logic;
using Engine.Logic.Controllers;
using Engine.Physics;
using Microsoft.Xna.Framework;

namespace Monastery2
{
    /// <summary>
    /// Camera of a local player, carrying a flash light.
    /// </summary>
    public class CPlayerCamera : CEntity
    {
        // *** TYPES ***
        private CArray<string> mCameras;
        /// <summary>
        /// Index into mCameras; Change wraps it with modulo so it stays within the list size.
        /// </summary>
        private int mCurrentCamera;
        /// <summary>
        /// Copied to the camera's ListenerIndex in Activate.
        /// </summary>
        private int mListenerIndex;
        /// <summary>
        /// Stored with the camera's offset already added; see the Position setter.
        /// </summary>
        private TVector3 mPosition;
        /// <summary>
        /// Last look direction read from an enabled camera, initially (0, 0, 1); returned when no
        /// enabled camera is available.
        /// </summary>
        private TVector3 mLookAtVector;
        private CFlashLight mFlashLight;
        private float mBounceHeight;
        /// <summary>
        /// Accumulated bob phase; grows by Speed times elapsed seconds on each Update and is reset
        /// to 0 by Activate.
        /// </summary>
        private float mSineDistance;

        // *** PROPERTIES ***
        public float Speed { get; set; }

        // *** INTERFACE ***
        public CPlayerCamera(int entityId, int localPlayerIndex, bool splitScreen, string flashLightName, string flashLightModelName, TVector3 flashLightModelOffset, TVector3 flashLightOffset, float bounceHeight)
            : base(entityId)
        {
            mCameras = CameraManager.GetPlayerCameras(localPlayerIndex, splitScreen);
            mCurrentCamera = 0;
            mListenerIndex = localPlayerIndex;
            mBounceHeight = bounceHeight;
            mSineDistance = 0;
            mLookAtVector = new TVector3(0, 0, 1);
            mFlashLight = new CFlashLight(flashLightName, flashLightModelName, flashLightModelOffset, flashLightOffset);
        }
        public override void Release()
        {
            base.Release();

            // release flash light
            mFlashLight.Release();
        }
        public bool FlashLightDown
        {
            get
            {
                return mFlashLight.PointingDown;
            }
            set
            {
                mFlashLight.PointingDown = value;
            }
        }
        public float FlashLightRadius
        {
            get
            {
                return mFlashLight.Radius;
            }
        }
        public void HideFlashLightModel()
        {
            mFlashLight.HideModel();
        }

        /// <summary>
        /// Returns null when the index is outside the camera list, and otherwise what CameraManager
        /// yields for that id as a first-person camera; every caller in this class checks for null.
        /// </summary>
        private IFirstPersonShooterCamera GetFirstPersonShooterCamera(int index)
        {
            IFirstPersonShooterCamera camera = null;

            // get camera
            if (mCameras.ValidIndex(index) == true)
            {
                string cameraId = mCameras.Get(index);
                camera = CameraManager.GetCamera<IFirstPersonShooterCamera>(cameraId);
            }

            return camera;
        }
        /// <summary>
        /// Always sets the current index back to the first camera in the list and restarts the bob
        /// phase. The flash light is placed from the camera's own position and rotation, with a
        /// freshly constructed TTime as elapsed time.
        /// </summary>
        public void Activate()
        {
            mSineDistance = 0;

            mCurrentCamera = 0;
            int index = 0;

            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera(index);
            if (camera != null)
            {
                CameraManager.EnableCamera(camera, true);
                camera.ResetRotation();
                camera.ListenerIndex = mListenerIndex;
                // Uses the stored position, which already includes the camera offset, so no head
                // bob is applied until the next Update.
                camera.Position = Position;

                mFlashLight.Update(new TTime(), camera.Position, camera.Rotation);
            }
        }
        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);

            // set camera position and rotation
            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera(mCurrentCamera);
            if (camera != null && camera.Enabled == true)
            {
                // The camera gets the bob offset, but the flash light is updated from Position
                // without it, so the light does not bounce with the view.
                camera.Position = Position + GetHeightOffset(elapsed);

                mFlashLight.Update(elapsed, Position, camera.Rotation);
            }
        }
        // change camera
        public void Change()
        {
            // Does nothing when the current index is not valid, which includes an empty camera
            // list; with a single camera the modulo gives 0 again, so that camera is disabled and
            // then re-enabled.
            if (mCameras.ValidIndex(mCurrentCamera) == true)
            {
                // disable current camera
                string cameraId = mCameras.Get(mCurrentCamera);
                CameraManager.EnableCamera(cameraId, false);

                // change to next camera
                mCurrentCamera = (mCurrentCamera + 1) % mCameras.Size;

                // enable new current camera
                cameraId = mCameras.Get(mCurrentCamera);
                CameraManager.EnableCamera(cameraId, true);

                // Runs Update with a freshly constructed TTime so the newly enabled camera is
                // positioned right away instead of on the next frame.
                Update(new TTime());
            }
        }

        public bool IsFirstPerson
        {
            get
            {
                IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera(mCurrentCamera);
                return camera != null && camera.Enabled == true;
            }
        }
        public TVector3 Position
        {
            get
            {
                return mPosition;
            }
            set
            {
                IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera(mCurrentCamera);
                if (camera != null && camera.Enabled == true)
                {
                    // With no enabled first-person camera nothing is stored and the getter keeps
                    // returning the last value. Example: value (10, 0, 5) with camera offset (0,
                    // 1.7, 0) stores (10, 1.7, 5).
                    mPosition = value + camera.Offset;
                }
            }
        }
        public TVector3 LookAtVector
        {
            get
            {
                IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera(mCurrentCamera);
                if (camera != null && camera.Enabled == true)
                {
                    // Reading refreshes the cached direction whenever an enabled camera exists.
                    mLookAtVector = camera.Rotation.LookAtVector;
                }

                return mLookAtVector;
            }
            set
            {
                IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera(mCurrentCamera);
                if (camera != null && camera.Enabled == true)
                {
                    // Only the horizontal XZ angle of the given vector is applied; its vertical
                    // part is ignored.
                    camera.LookHorizontal(value.AngleXZ, false);
                }
            }
        }
        public TVector3 RightVector
        {
            get
            {
                IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera(mCurrentCamera);
                // Falls back to the +X axis when there is no enabled first-person camera.
                return camera != null && camera.Enabled == true ? camera.RightVector : new TVector3(1, 0, 0);
            }
        }

        // *** COMMANDS ***
        public void LookHorizontal(TAngle increment)
        {
            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera(mCurrentCamera);
            if (camera != null && camera.Enabled == true)
            {
                camera.LookHorizontal(increment, true);
            }
        }
        public void LookVertical(TAngle increment)
        {
            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera(mCurrentCamera);
            if (camera != null && camera.Enabled == true)
            {
                camera.LookVertical(increment, true, true);
            }
        }

        // *** GRAPHICS ***
        private TVector3 GetHeightOffset(TTime elapsed)
        {
            TVector3 offset = new TVector3();

            // With Speed 0 the phase stops growing, so the offset stays at a fixed height instead
            // of bouncing.
            mSineDistance += Speed * elapsed.FloatSeconds;
            // The modulo binds before the multiply, so the phase is kept in [0, 2) and then scaled
            // to [0, 2π). For example, a distance of 2.5 gives 0.5π and a full bounce height lift.
            offset.Y += mBounceHeight * CMath.Sin(mSineDistance % 2.0f * CMath.Pi);

            return offset;
        }
        // returns true if specified sphere is visible
        public bool SphereInFrustum(TVector3 center, float radius)
        {
            bool visible = false;

            // get camera
            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera(mCurrentCamera);
            if (camera != null && camera.Enabled == true)
            {
                BoundingFrustum frustum = camera.Frustum;
                if (frustum != null)
                {
                    // The sphere counts as visible when it intersects the frustum or lies inside
                    // it.
                    BoundingSphere sphere = new BoundingSphere(center.ToXnaVector3(), radius);
                    visible = frustum.Intersects(sphere);
                }
            }

            return visible;
        }
        // returns true if specified capsule is visible
        public bool CapsuleInFrustum(TVector3 position, float height, float radius)
        {
            bool visible = false;

            // get camera
            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera(mCurrentCamera);
            if (camera != null && camera.Enabled == true)
            {
                BoundingFrustum frustum = camera.Frustum;
                if (frustum != null)
                {
                    // The radius on X and Z, so the box is 2*radius wide and extends up by height
                    // from position.
                    TVector3 halfExtent = new TVector3(radius, 0.0f, radius);
                    // Example: position (0, 0, 0), radius 0.5 and height 2 give a box from (-0.5,
                    // 0, -0.5) to (0.5, 2, 0.5); the Y half-extent is zero, so position is the
                    // bottom of the capsule.
                    TVector3 minDimensions = position - halfExtent;
                    TVector3 maxDimensions = position + halfExtent + new TVector3(0.0f, height, 0.0f);
                    visible = frustum.Intersects(new BoundingBox(minDimensions.ToXnaVector3(), maxDimensions.ToXnaVector3()));
                }
            }

            return visible;
        }

        // *** GRAPHICS ***
        public void Fall(float factor)
        {
            // Lowers the current camera by 0.9 times factor and rolls it by a TAngle of 55 times
            // factor; factor 1 gives a drop of 0.9 and an angle of 55. The drop starts from the
            // camera's present position, but the next Update sets the camera position to Position
            // plus the bob, so the lowering lasts only until then.
            IFirstPersonShooterCamera camera = GetFirstPersonShooterCamera(mCurrentCamera);
            if (camera != null && camera.Enabled == true)
            {
                TVector3 position = camera.Position;
                position.Y -= factor * 0.90f;
                camera.Position = position;

                camera.Roll(new TAngle(55.0f * factor), false);
            }
        }
    }
}
