// Stand-in for the game's engine: state machines, entities and the world, and the controllers
// that walk bots (path finder, bot guide).
using System.Collections.Generic;

namespace Engine.Logic
{
    public delegate void EnterStateHandler();
    public delegate int LoopStateHandler(TTime elapsed);
    public delegate void LeaveStateHandler();

    public struct TState
    {
        public int mId;
        public EnterStateHandler mEnter;
        public LoopStateHandler mLoop;
        public LeaveStateHandler mLeave;

        public TState(int id, EnterStateHandler enter, LoopStateHandler loop, LeaveStateHandler leave)
        {
            mId = id;
            mEnter = enter;
            mLoop = loop;
            mLeave = leave;
        }
    }

    /// <summary>
    /// Runs the current state's loop each update; the loop returns the next state id. No state is
    /// current (id -1) before Begin and after End.
    /// </summary>
    public class CStateMachine
    {
        private Dictionary<int, TState> mStates = new Dictionary<int, TState>();
        private int mCurrentStateId = -1;

        public int CurrentStateId
        {
            get { return mCurrentStateId; }
        }

        public TTime CurrentStateLoopTime { get; private set; }

        public int CurrentStateLoopCount { get; private set; }

        public void AddState(TState state)
        {
            mStates[state.mId] = state;
        }

        public void Begin(int stateId)
        {
            End();
            Enter(stateId);
        }

        public void End()
        {
            TState state;
            if (mStates.TryGetValue(mCurrentStateId, out state))
            {
                mCurrentStateId = -1;
                if (state.mLeave != null)
                {
                    state.mLeave();
                }
            }
            mCurrentStateId = -1;
        }

        public void ChangeState(int stateId)
        {
            Begin(stateId);
        }

        public void Update(TTime elapsed)
        {
            TState state;
            if (mStates.TryGetValue(mCurrentStateId, out state))
            {
                CurrentStateLoopTime = CurrentStateLoopTime + elapsed;
                int nextStateId = state.mLoop != null ? state.mLoop(elapsed) : mCurrentStateId;
                // A loop that changed the state itself has already left it.
                if (mCurrentStateId == state.mId)
                {
                    CurrentStateLoopCount++;
                    if (nextStateId != mCurrentStateId)
                    {
                        ChangeState(nextStateId);
                    }
                }
            }
        }

        private void Enter(int stateId)
        {
            mCurrentStateId = stateId;
            CurrentStateLoopTime = TTime.ZERO;
            CurrentStateLoopCount = 0;
            TState state;
            if (mStates.TryGetValue(stateId, out state) && state.mEnter != null)
            {
                state.mEnter();
            }
        }
    }

    /// <summary>
    /// Something in the world with an id; its sub-entities update with it.
    /// </summary>
    public class CEntity
    {
        private List<CEntity> mSubEntities = new List<CEntity>();

        public CEntity(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }

        protected void AddSubEntity(CEntity entity)
        {
            mSubEntities.Add(entity);
        }

        public virtual void Release()
        {
            foreach (CEntity entity in mSubEntities)
            {
                entity.Release();
            }
        }

        public virtual void Update(TTime elapsed)
        {
            foreach (CEntity entity in mSubEntities)
            {
                entity.Update(elapsed);
            }
        }
    }
}

namespace Engine.Logic.API
{
    public static class World
    {
        private static Dictionary<int, CEntity> mEntities = new Dictionary<int, CEntity>();

        internal static void Reset()
        {
            mEntities.Clear();
        }

        internal static void Add(CEntity entity)
        {
            mEntities[entity.Id] = entity;
        }

        internal static void Remove(CEntity entity)
        {
            mEntities.Remove(entity.Id);
        }

        public static T GetEntityAs<T>(int id) where T : CEntity
        {
            CEntity entity;
            return mEntities.TryGetValue(id, out entity) ? entity as T : null;
        }
    }
}

namespace Engine.Logic.Controllers
{
    /// <summary>
    /// Walks a straight line from StartPoint to EndPoint.
    /// </summary>
    public class CPathFinder
    {
        public TVector3 StartPoint { get; set; }
        public TVector3 EndPoint { get; set; }

        public bool ValidWalkDirection
        {
            get { return (EndPoint - StartPoint).Length > 0.001f; }
        }

        public TVector3 WalkDirection
        {
            get
            {
                TVector3 direction = EndPoint - StartPoint;
                direction.Normalize();
                return direction;
            }
        }

        public bool EndPointReached(float distance)
        {
            return (EndPoint - StartPoint).Length <= distance;
        }
    }

    /// <summary>
    /// Follows a bot's guide nodes from the level, if it has any.
    /// </summary>
    public class CBotGuide : Games.Action.IBotGuide
    {
        private List<TVector3> mNodes = new List<TVector3>();
        private int mNode;

        public bool HasSpline
        {
            get { return mNodes.Count > 0; }
        }

        public TVector3 Position { get; private set; }

        public void SetSpline(Games.Action.CCharacterParams param)
        {
            mNodes = new List<TVector3>(param.GuideNodes);
            ResetToFirstNode();
        }

        public void ResetToFirstNode()
        {
            mNode = 0;
            Position = HasSpline ? mNodes[0] : new TVector3();
        }

        // Moves the guide on along its nodes by distance, stopping at the last one.
        internal void Advance(float distance)
        {
            while (distance > 0.0f && mNode + 1 < mNodes.Count)
            {
                TVector3 toNext = mNodes[mNode + 1] - Position;
                float length = toNext.Length;
                if (length > distance)
                {
                    toNext.Normalize();
                    Position = Position + toNext * distance;
                    return;
                }
                distance -= length;
                Position = mNodes[++mNode];
            }
        }
    }
}
