// Stand-in for the game's engine: the renderer's scene and cameras, as plain objects. Nothing is
// drawn; the cameras keep their position and rotation for the game and for "show".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Engine.Graphics
{
    /// <summary>
    /// Scene and camera state live in static collections that the rest of the program reads and
    /// writes through SceneManager and CameraManager, and Reset empties them. Lights are keyed by
    /// name, so adding a light under a name already used replaces the old one, and GetLight gives
    /// null for an unknown name. Describe lists every light as on or off, but lists only the models
    /// that are hidden. CameraManager.Add builds a first-person camera only when the type is
    /// exactly "FirstPerson" and otherwise a free camera; it records a player only when one is
    /// given, and GetPlayerCameras filters on that record. GetCamera returns the first camera with
    /// that name, converted with as, so a camera of another type gives null. The first-person
    /// camera keeps yaw, pitch and roll in one TAngle3 and works out its right vector and frustum
    /// afresh on each read from the look vector, with a fixed 45-degree field of view, a 16:9
    /// aspect and clip planes at 0.1 and 1000.
    /// </summary>
    public interface ILight
    {
        float Radius { get; }
        Matrix Transform { get; set; }
        bool Enabled { get; set; }
    }

    public interface IModel
    {
        Matrix Transform { get; set; }
        bool Visible { get; set; }
        void ApplyTransforms();
    }

    public interface IParticleEmitter
    {
        float Rate { get; set; }
        TVector3 Position { get; set; }
    }

    public interface ICamera
    {
        string Name { get; }
        bool Enabled { get; }
    }

    public interface IFreeCamera : ICamera
    {
    }

    public interface IFirstPersonShooterCamera : ICamera
    {
        int ListenerIndex { get; set; }
        TVector3 Position { get; set; }
        TVector3 Offset { get; }
        TAngle3 Rotation { get; }
        TVector3 RightVector { get; }
        BoundingFrustum Frustum { get; }
        void ResetRotation();
        void LookHorizontal(TAngle angle, bool relative);
        void LookVertical(TAngle angle, bool relative, bool clamp);
        void Roll(TAngle angle, bool relative);
    }

    internal class CLight : ILight
    {
        public CLight(float radius)
        {
            Radius = radius;
            Enabled = true;
        }

        public float Radius { get; private set; }
        public Matrix Transform { get; set; }
        public bool Enabled { get; set; }
    }

    internal class CModel : IModel
    {
        public string mName;

        public Matrix Transform { get; set; }
        public bool Visible { get; set; }

        public void ApplyTransforms()
        {
        }
    }

    internal class CParticleEmitter : IParticleEmitter
    {
        public float Rate { get; set; }
        public TVector3 Position { get; set; }
    }

    internal class CFreeCamera : IFreeCamera
    {
        public CFreeCamera(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool Enabled { get; set; }

        public override string ToString()
        {
            return "camera " + Name;
        }
    }

    /// <summary>
    /// First-person camera: yaw, pitch and roll, an eye offset, its look and right vectors and a
    /// frustum.
    /// </summary>
    internal class CFirstPersonShooterCamera : CFreeCamera, IFirstPersonShooterCamera
    {
        private TAngle3 mRotation;

        public CFirstPersonShooterCamera(string name, TVector3 offset)
            : base(name)
        {
            Offset = offset;
        }

        public int ListenerIndex { get; set; }
        public TVector3 Position { get; set; }
        public TVector3 Offset { get; private set; }

        public TAngle3 Rotation
        {
            get { return mRotation; }
        }

        public TVector3 RightVector
        {
            get { return new TVector3(Vector3.Normalize(Vector3.Cross(mRotation.LookAtVector.ToXnaVector3(), Vector3.Up))); }
        }

        public BoundingFrustum Frustum
        {
            get
            {
                Vector3 position = Position.ToXnaVector3();
                Matrix view = Matrix.CreateLookAt(position, position + mRotation.LookAtVector.ToXnaVector3(), Vector3.Up);
                return new BoundingFrustum(view * Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 16.0f / 9.0f, 0.1f, 1000.0f));
            }
        }

        public void ResetRotation()
        {
            mRotation = new TAngle3();
        }

        public void LookHorizontal(TAngle angle, bool relative)
        {
            mRotation.Yaw = new TAngle((relative ? mRotation.Yaw.Radians : 0.0f) + angle.Radians, TAngle.EUnits.Radians);
        }

        // Clamped, the pitch stays within 85 degrees up or down.
        public void LookVertical(TAngle angle, bool relative, bool clamp)
        {
            float pitch = (relative ? mRotation.Pitch.Degrees : 0.0f) + angle.Degrees;
            mRotation.Pitch = new TAngle(clamp ? CMath.Clamp(pitch, -85.0f, 85.0f) : pitch);
        }

        public void Roll(TAngle angle, bool relative)
        {
            mRotation.Roll = new TAngle((relative ? mRotation.Roll.Radians : 0.0f) + angle.Radians, TAngle.EUnits.Radians);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "camera {0} at {1} yaw {2:0} pitch {3:0} roll {4:0}", Name, Position, mRotation.Yaw.Degrees, mRotation.Pitch.Degrees, mRotation.Roll.Degrees);
        }
    }
}

namespace Engine.Graphics.API
{
    public static class SceneManager
    {
        private static Dictionary<string, ILight> mLights = new Dictionary<string, ILight>();
        private static List<CModel> mModels = new List<CModel>();

        internal static void Reset()
        {
            mLights.Clear();
            mModels.Clear();
        }

        // The lights with their state and the models that are hidden.
        internal static string Describe()
        {
            IEnumerable<string> lights = mLights.Select(light => light.Key + (light.Value.Enabled ? " on" : " off"));
            return "scene: " + string.Join(", ", lights.Concat(mModels.FindAll(model => !model.Visible).Select(model => model.mName + " hidden")));
        }

        internal static void AddLight(string name, float radius)
        {
            mLights[name] = new CLight(radius);
        }

        public static ILight GetLight(string name)
        {
            ILight light;
            return mLights.TryGetValue(name, out light) ? light : null;
        }

        public static IModel CreateModel(string name)
        {
            CModel model = new CModel();
            model.mName = name;
            model.Visible = true;
            mModels.Add(model);
            return model;
        }

        public static void RemoveModel(IModel model)
        {
            mModels.Remove((CModel)model);
        }
    }

    /// <summary>
    /// The cameras GameParams.xml lists; a camera with a Player attribute is one of that player's.
    /// </summary>
    public static class CameraManager
    {
        private static List<CFreeCamera> mCameras = new List<CFreeCamera>();
        private static Dictionary<CFreeCamera, int> mPlayers = new Dictionary<CFreeCamera, int>();

        internal static void Reset()
        {
            mCameras.Clear();
            mPlayers.Clear();
        }

        internal static void Add(string name, string type, int? player, TVector3 offset)
        {
            CFreeCamera camera = type == "FirstPerson" ? new CFirstPersonShooterCamera(name, offset) : new CFreeCamera(name);
            mCameras.Add(camera);
            if (player.HasValue)
            {
                mPlayers[camera] = player.Value;
            }
        }

        internal static void DisableAll()
        {
            mCameras.ForEach(camera => camera.Enabled = false);
        }

        internal static IEnumerable<CFreeCamera> EnabledCameras
        {
            get { return mCameras.FindAll(camera => camera.Enabled); }
        }

        public static T GetCamera<T>(string name) where T : class, ICamera
        {
            return mCameras.Find(camera => camera.Name == name) as T;
        }

        public static CArray<string> GetPlayerCameras(int playerIndex, bool splitScreen)
        {
            CArray<string> names = new CArray<string>();
            foreach (CFreeCamera camera in mCameras)
            {
                int player;
                if (mPlayers.TryGetValue(camera, out player) && player == playerIndex)
                {
                    names.Add(camera.Name);
                }
            }
            return names;
        }

        public static void EnableCamera(ICamera camera, bool enable)
        {
            if (camera != null)
            {
                ((CFreeCamera)camera).Enabled = enable;
            }
        }

        public static void EnableCamera(string name, bool enable)
        {
            EnableCamera(GetCamera<ICamera>(name), enable);
        }
    }
}
