// Stand-in for the game's engine: physics. Only the characters' capsules and rays against them;
// no walls.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Engine.Physics
{
    public interface ICollisionDetector
    {
        int RayCollisionGroupId { get; set; }
        int DefaultRayCollisionGroupId { get; }
        bool RayIntersectsAnything(TVector3 begin, TVector3 direction, float length);
    }

    /// <summary>
    /// An upright capsule standing on Position, owned by a character.
    /// </summary>
    internal class CCapsule
    {
        public object mOwner;
        public TVector3 mPosition;
        public float mRadius;
        public float mHeight;
        public int mGroupId;
        public bool mEnabled = true;

        // The ray's distance from the capsule's axis, and how far along the ray that is.
        public float RayDistance(Vector3 begin, Vector3 direction, float length, out float along)
        {
            Vector3 bottom = mPosition.ToXnaVector3() + Vector3.Up * mRadius;
            Vector3 axis = Vector3.Up * MathHelper.Max(mHeight - 2.0f * mRadius, 0.0f);
            Vector3 ray = direction * length;
            Vector3 between = begin - bottom;
            float a = Vector3.Dot(ray, ray);
            float e = Vector3.Dot(axis, axis);
            float f = Vector3.Dot(axis, between);
            float c = Vector3.Dot(ray, between);
            float b = Vector3.Dot(ray, axis);
            float denominator = a * e - b * b;
            float s = denominator > 0.0001f ? MathHelper.Clamp((b * f - c * e) / denominator, 0.0f, 1.0f) : 0.0f;
            float t = e > 0.0001f ? (b * s + f) / e : -1.0f;
            if (t < 0.0f || t > 1.0f)
            {
                t = MathHelper.Clamp(t, 0.0f, 1.0f);
                s = MathHelper.Clamp((b * t - c) / a, 0.0f, 1.0f);
            }
            along = s * length;
            return Vector3.Distance(begin + ray * s, bottom + axis * t);
        }
    }

    /// <summary>
    /// Tests rays against every enabled capsule whose group still collides with the ray's group.
    /// </summary>
    internal class CCollisionDetector : ICollisionDetector
    {
        internal List<CCapsule> mCapsules = new List<CCapsule>();
        internal HashSet<long> mDisabledPairs = new HashSet<long>();

        public int RayCollisionGroupId { get; set; }

        public int DefaultRayCollisionGroupId
        {
            get { return 0; }
        }

        public bool RayIntersectsAnything(TVector3 begin, TVector3 direction, float length)
        {
            float along;
            foreach (CCapsule capsule in mCapsules)
            {
                if (capsule.mEnabled && Collide(RayCollisionGroupId, capsule.mGroupId)
                    && capsule.RayDistance(begin.ToXnaVector3(), direction.ToXnaVector3(), length, out along) <= capsule.mRadius)
                {
                    return true;
                }
            }
            return false;
        }

        // The nearest capsule that the ray comes within its radius plus extra of, among those the
        // filter lets through.
        internal CCapsule FirstCapsuleOnRay(Vector3 begin, Vector3 direction, float length, float extra, System.Predicate<CCapsule> filter, out float nearest)
        {
            CCapsule first = null;
            nearest = length;
            float along;
            foreach (CCapsule capsule in mCapsules)
            {
                if (capsule.mEnabled && filter(capsule)
                    && capsule.RayDistance(begin, direction, length, out along) <= capsule.mRadius + extra && along <= nearest)
                {
                    first = capsule;
                    nearest = along;
                }
            }
            return first;
        }

        internal bool Collide(int a, int b)
        {
            return !mDisabledPairs.Contains(Pair(a, b));
        }

        internal static long Pair(int a, int b)
        {
            return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
        }
    }
}

namespace Engine.Physics.API
{
    public static class Simulator
    {
        private static CCollisionDetector mCollisionDetector = new CCollisionDetector();

        public static ICollisionDetector CollisionDetector
        {
            get { return mCollisionDetector; }
        }

        internal static CCollisionDetector Detector
        {
            get { return mCollisionDetector; }
        }

        public static void Reset()
        {
            mCollisionDetector = new CCollisionDetector();
        }

        public static void EnableCollisions(int groupA, int groupB, bool enable)
        {
            long pair = CCollisionDetector.Pair(groupA, groupB);
            if (enable)
            {
                mCollisionDetector.mDisabledPairs.Remove(pair);
            }
            else
            {
                mCollisionDetector.mDisabledPairs.Add(pair);
            }
        }
    }
}
