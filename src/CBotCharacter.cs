/*
 * Runs an enemy bot as a sub-state machine (Hidden, Search, Chase, Hit, Dead) inside the
 * character's playing state. Each playing frame aims the path finder from the bot's position and
 * refreshes a cached copy of the local player's shared data. Search and Chase test that copy with
 * a line-of-sight ray to steer toward the player, attack or lose it. Bullet impacts add damage,
 * start a blood burst that fades each frame, and move the bot into Hit or Dead; the attack
 * animation's event damages the player when near. Play starts in Hidden and the bot acts only
 * after Spawn; Restart and leaving play end the sub-state machine.
 */
namespace Monastery2
{
    public class CBotCharacter : CGameCharacter
    {
        /// <summary>
        /// These values are registered as sub-state ids in the constructor; Hidden waits for Spawn,
        /// and Dead never leaves through its own loop.
        /// </summary>
        private enum ESubState
        {
            Hidden,
            Search,
            Chase,
            Hit,
            Dead
        }

        // Cached data
        private Engine.Games.Action.TSharedCharacterData mLocalCharacterData;

        // Cached configuration
        private float mViewDistance;
        private int mAttackDamage;
        /// <summary>
        /// True when the hit animation drives the whole skeleton; OnBulletImpact then reacts
        /// through the Hit sub-state instead of playing the hit animation without changing
        /// sub-state.
        /// </summary>
        private bool mFullBodyHitAnimation;

        public CBotCharacter(Engine.Games.Action.CCharacterParams param)
            : base(param)
        {
            mViewDistance = param.CustomLevelProperties.GetFloatProperty("BotViewDistance");
            mAttackDamage = param.BotParams.AttackDamage;
            mFullBodyHitAnimation = this.AnimationAffectsFullSkeleton(
                (int)EAnimationId.Hit);

            this.Reset();

            // The same handler is given for both run animation callbacks, so either event plays a
            // footstep.
            this.RegisterAnimationEventHandlers((int)EAnimationId.Run, this.RunAnimationEventHandler, 
                this.RunAnimationEventHandler);

            this.RegisterAnimationEventHandlers((int)EAnimationId.Attack, this.AttackAnimationEventHandler);

            this.RegisterAnimationEventHandlers((int)EAnimationId.Death, this.DeathAnimationEventHandler);

            // Each sub-state gets enter, loop and leave handlers; every loop returns its own id to
            // stay or another id to switch.
            this.SubStateMachine.AddState(new Engine.Logic.TState((int)ESubState.Hidden,
                this.OnEnterHiddenSubState, this.OnLoopHiddenSubState,
                this.OnLeaveHiddenSubState));
            this.SubStateMachine.AddState(new Engine.Logic.TState((int)ESubState.Chase,
                this.OnEnterChaseSubState, this.OnLoopChaseSubState,
                this.OnLeaveChaseSubState));
            this.SubStateMachine.AddState(new Engine.Logic.TState((int)ESubState.Search,
                this.OnEnterSearchSubState, this.OnLoopSearchSubState,
                this.OnLeaveSearchSubState));
            this.SubStateMachine.AddState(new Engine.Logic.TState((int)ESubState.Hit,
                this.OnEnterHitSubState, this.OnLoopHitSubState,
                this.OnLeaveHitSubState));
            this.SubStateMachine.AddState(new Engine.Logic.TState((int)ESubState.Dead,
                this.OnEnterDeadSubState, this.OnLoopDeadSubState,
                this.OnLeaveDeadSubState));

            this.AddSoundSource((int)ESoundId.FootStep, "DogFootStep");
            this.AddSoundSource((int)ESoundId.Hurt, "DogHurt");
            this.AddSoundSource((int)ESoundId.Attack, "DogAttack");
            this.AddSoundSource((int)ESoundId.RoarOnChase, "DogChase");
            this.AddSoundSource((int)ESoundId.Fall, "DemonFall");

            // Without a character template no blood emitter is added, which is why every lookup of
            // it below checks for null.
            if (this.CharacterTemplate != null)
            {
                string particleSystemGroupName = 
                    this.CharacterTemplate.GetCustomProperties().GetStringProperty("BloodParticleSystem");
                this.AddParticleEmitter((int)EParticleEmitterId.Blood, particleSystemGroupName);
            }
        }

        /// <summary>
        /// Shared by the constructor and Restart: hides the bot and rewinds its guide to the first
        /// node when a spline is set.
        /// </summary>
        private void Reset()
        {
            this.Visible = false;
            Engine.Games.Action.IBotGuide botGuide = this.BotGuide;
            if (botGuide.HasSpline)
            {
                botGuide.ResetToFirstNode();
            }
        }

        public override void Release()
        {
            base.Release();
        }

        protected override void Restart()
        {
            base.Restart();
            this.SubStateMachine.End();
            this.Reset();
        }

        public override void Update(Engine.TTime elapsed)
        {
            base.Update(elapsed);
        }

        protected override void OnPause(bool pause)
        {
            base.OnPause(pause);
        }

        /// <summary>
        /// Sets a horizontal velocity along direction at run or walk speed and plays the matching
        /// animation; Y is zeroed after scaling, so a tilted direction moves slower, e.g. (0.6,
        /// 0.8, 0) at run speed 5 gives (3, 0, 0). Without a template nothing changes.
        /// </summary>
        private void Walk(bool run, Engine.TVector3 direction)
        {
            if (this.CharacterTemplate != null)
            {
                float speed = run ? this.CharacterTemplate.RunSpeed :
                    this.CharacterTemplate.WalkSpeed;

                Engine.TVector3 newVelocity = direction * speed;
                newVelocity.Y = 0;

                this.LinearVelocity = newVelocity;

                EAnimationId id = run ? EAnimationId.Run : EAnimationId.Walk;
                this.PlayAnimation((int)id, false);
            }
        }

        /// <summary>
        /// Scans for the first entry flagged local whose entity id differs from this bot's; the
        /// loop stops at that match and leaves mLocalCharacterData untouched when none matches or
        /// the array is empty.
        /// </summary>
        private void CacheLocalCharacterData()
        {
            bool found = false;
            Engine.CArray<Engine.Games.Action.TSharedCharacterData> sharedData =
                this.CharacterParams.SharedData;
            int size = sharedData.Size;
            int i;
            for (i = 0; i < size && !found; i++)
            {
                Engine.Games.Action.TSharedCharacterData data = sharedData.Get(i);
                if (data.mIsLocal && (data.mEntityId != this.Id))
                {
                    found = true;
                    this.mLocalCharacterData = data;
                }
            }
        }

        protected override void OnEnterPlayingState()
        {
            base.OnEnterPlayingState();

            Engine.Games.Action.IBotGuide botGuide = this.BotGuide;
            botGuide.SetSpline(this.CharacterParams);
            if (botGuide.HasSpline)
            {
                // With a spline, the bot is placed at the guide's position and the guide is moved
                // on by two capsule radii, e.g. radius 0.5 gives 1.0.
                this.Position = botGuide.Position;
                this.AdvanceBotGuide(Engine.TTime.ZERO, this.CapsuleRadius * 2);
            }
            this.Update(Engine.TTime.ZERO);

            this.Visible = true;

            // The bot stays in Hidden until Spawn moves it to Search.
            this.SubStateMachine.Begin((int)ESubState.Hidden);
        }

        protected override int OnLoopPlayingState(Engine.TTime elapsed)
        {
            int nextStateId = base.OnLoopPlayingState(elapsed);

            // The path finder plans from the bot's current position each frame; with a valid route
            // the forward vector is the negated walk direction.
            this.PathFinder.StartPoint = this.Position;
            if (this.PathFinder.ValidWalkDirection)
            {
                this.ForwardVector = -this.PathFinder.WalkDirection;
            }

            // Refreshing here keeps the player snapshot used by Chase, Search and the attack event
            // current to this frame.
            this.CacheLocalCharacterData();

            Engine.Graphics.IParticleEmitter emitter = this.GetParticleEmitter(
                (int)EParticleEmitterId.Blood);
            if (emitter != null)
            {
                // Blood fades at 2 rate units per second, clamped to 0..1, so a full burst from a
                // bullet impact dies out in half a second; at 0.1 s per frame it goes 1, 0.8, 0.6.
                float decSpeed = 2.0f * elapsed.FloatSeconds;
                emitter.Rate = Engine.CMath.Clamp(emitter.Rate - decSpeed, 0, 1);
            }

            return nextStateId;
        }

        protected override void OnLeavePlayingState()
        {
            base.OnLeavePlayingState();

            // IsDead reads the current sub-state, so it is captured before End; a dead bot keeps
            // its death animation, any other is switched to the Unknown animation.
            bool died = this.IsDead;
            this.SubStateMachine.End();

            this.ResetLinearVelocity();
            if (!died)
            {
                this.PlayAnimation((int)EAnimationId.Unknown, false);
            }

            Engine.Graphics.IParticleEmitter emitter = this.GetParticleEmitter(
                (int)EParticleEmitterId.Blood);
            if (emitter != null)
            {
                emitter.Rate = 0;
            }
        }

        protected override void OnEnterFinishedState()
        {
            base.OnEnterFinishedState();
        }

        protected override int OnLoopFinishedState(Engine.TTime elapsed)
        {
            return base.OnLoopFinishedState(elapsed);
        }

        public bool IsHidden
        {
            get
            {
                return this.SubStateMachine.CurrentStateId == (int)ESubState.Hidden;
            }
        }

        public bool IsDead
        {
            get
            {
                return this.SubStateMachine.CurrentStateId == (int)ESubState.Dead;
            }
        }

        // Hidden sub-state
        private void OnEnterHiddenSubState()
        {
            this.Visible = false;
        }

        private int OnLoopHiddenSubState(Engine.TTime elapsed)
        {
            ESubState nextStateId = ESubState.Hidden;

            return (int)nextStateId;
        }

        private void OnLeaveHiddenSubState()
        {
        }

        // Chase sub-state
        private void OnEnterChaseSubState()
        {
        }

        private int OnLoopChaseSubState(Engine.TTime elapsed)
        {
            ESubState nextStateId = ESubState.Chase;

            // Sight is tested every frame, so both branches below decide on this frame's ray.
            bool playerInSight = this.PlayerInSight(ref this.mLocalCharacterData);
            // Within AttackDistance of the path end point the bot stops; a visible player becomes
            // the new end point and the attack animation starts, while an unseen player sends the
            // bot to Search.
            if (this.PathFinder.EndPointReached(this.CharacterParams.BotParams.AttackDistance))
            {
                this.ResetLinearVelocity();

                if (playerInSight)
                {
                    this.PathFinder.EndPoint = mLocalCharacterData.mPosition;
                    this.PlayAnimation((int)EAnimationId.Attack, false);
                }
                else
                {
                    nextStateId = ESubState.Search;
                }
            }
            else
            {
                // While the attack animation is current the bot neither runs nor roars, so an
                // attack finishes in place.
                if (this.CurrentAnimationId != (int)EAnimationId.Attack)
                {
                    this.Walk(true, this.PathFinder.WalkDirection);

                    if (playerInSight)
                    {
                        this.PlaySound3D(ESoundId.RoarOnChase, Engine.TTime.ZERO, this.HeadPosition);
                    }
                }

                // Only a visible player moves the end point, so after losing sight the bot keeps
                // heading for the last seen position.
                if (playerInSight)
                {
                    this.PathFinder.EndPoint = mLocalCharacterData.mPosition;
                }
            }

            return (int)nextStateId;
        }

        private void OnLeaveChaseSubState()
        {
        }

        // Search sub-state
        private void OnEnterSearchSubState()
        {
            // Making the route target the bot itself stops any travel before it idles.
            this.PathFinder.EndPoint = this.Position;
            this.ResetLinearVelocity();
            this.PlayAnimation((int)EAnimationId.Idle, false);
        }

        private int OnLoopSearchSubState(Engine.TTime elapsed)
        {
            ESubState nextStateId = ESubState.Search;

            // Seeing the player switches to Chase; the end point follows the cached player
            // position either way, so Chase starts with a current target.
            if (this.PlayerInSight(ref this.mLocalCharacterData))
            {
                nextStateId = ESubState.Chase;
            }

            this.PathFinder.EndPoint = mLocalCharacterData.mPosition;

            return (int)nextStateId;
        }

        private void OnLeaveSearchSubState()
        {
        }

        private void OnEnterHitSubState()
        {
            this.PlayAnimation((int)EAnimationId.Hit, true);
        }

        private int OnLoopHitSubState(Engine.TTime elapsed)
        {
            ESubState nextStateId = ESubState.Hit;

            // Once the hit animation is no longer current the bot resumes in Search, not Chase,
            // and must see the player again to chase.
            if (this.CurrentAnimationId != (int)EAnimationId.Hit)
            {
                nextStateId = ESubState.Search;
            }

            return (int)nextStateId;
        }

        private void OnLeaveHitSubState()
        {
        }

        // Dead sub-state
        private void OnEnterDeadSubState()
        {
            // Default animation and capsule are switched off so nothing overrides the death
            // animation and the body stops colliding.
            this.DefaultAnimationEnabled = false;
            this.CapsuleEnabled = false;

            this.PlayAnimation((int)EAnimationId.Death, false);

            this.StopSound(ESoundId.RoarOnChase);
            this.StopSound(ESoundId.Attack);
            this.PlaySound3D(ESoundId.Hurt, Engine.TTime.ZERO, this.Position);
        }

        private int OnLoopDeadSubState(Engine.TTime elapsed)
        {
            // Dead loops in place; only End, from Restart or leaving play, takes the bot out.
            ESubState nextStateId = ESubState.Dead;

            return (int)nextStateId;
        }

        private void OnLeaveDeadSubState()
        {
        }

        // General Logic

        private Engine.TVector3 HeadPosition
        {
            get
            {
                Engine.TVector3 position = this.Position;
                position.Y += this.CapsuleHeight * 0.7f;
                return position;
            }
        }

        /// <summary>
        /// Casts a ray from this bot's head to 75% of the player's capsule height above the player
        /// position; sight means nothing in the CameraLookAt group blocks it. Example: head (0,
        /// 1.4, 0), player (3, 0, 4) with height 2 gives end (3, 1.5, 4), distance about 5.0, cast
        /// when the view distance is 10. Zero distance or one beyond mViewDistance counts as not
        /// seen.
        /// </summary>
        private bool PlayerInSight(ref Engine.Games.Action.TSharedCharacterData playerData)
        {
            bool seesPlayer = false;

            Engine.TVector3 rayBegin = this.HeadPosition;
            Engine.TVector3 rayEnd = playerData.mPosition;

            rayEnd.Y += playerData.mCapsuleHeight * 0.75f;
            Engine.TVector3 rayDir = rayEnd - rayBegin;

            float distance = rayDir.Length;

            if ((distance > 0) && (distance <= this.mViewDistance))
            {
                rayDir.Normalize();

                Engine.Physics.ICollisionDetector collisionDetector =
                    Engine.Physics.API.Simulator.CollisionDetector;
                collisionDetector.RayCollisionGroupId =
                    (int)ECollisionGroupId.CameraLookAt;

                seesPlayer = 
                    false == collisionDetector.RayIntersectsAnything(rayBegin, rayDir, distance);

                // The detector is a shared global, so its ray group is restored to the default
                // right after the test.
                collisionDetector.RayCollisionGroupId =
                    collisionDetector.DefaultRayCollisionGroupId;
            }

            return seesPlayer;
        }

        // Animation Callbacks

        private void RunAnimationEventHandler(int eventIndex)
        {
            this.PlaySound3D(ESoundId.FootStep, Engine.TTime.ZERO, this.Position);
        }

        /// <summary>
        /// Damage uses the cached player snapshot and HitDistance between positions; the target is
        /// looked up by entity id and skipped when the lookup returns null. The attack sound plays
        /// whether or not the hit lands.
        /// </summary>
        private void AttackAnimationEventHandler(int eventIndex)
        {
            float distance = (this.Position - mLocalCharacterData.mPosition).Length;
            if (distance <= this.CharacterParams.BotParams.HitDistance)
            {
                CGameCharacter target = Engine.Logic.API.World.GetEntityAs<CGameCharacter>(
                    mLocalCharacterData.mEntityId);
                if (target != null)
                {
                    target.IncreaseDamage(mAttackDamage);
                }
            }

            this.PlaySound3D(ESoundId.Attack, Engine.TTime.ZERO, this.HeadPosition);
        }

        private void DeathAnimationEventHandler(int eventIndex)
        {
            this.PlaySound3D(ESoundId.Fall, Engine.TTime.ZERO, this.Position);
        }

        // Collisions

        protected override void OnBulletImpact(Engine.TVector3 contactPoint, int damagePoints)
        {
            // Once Dead, further bullets neither bleed nor add damage.
            if (this.SubStateMachine.CurrentStateId != (int)ESubState.Dead)
            {
                Engine.Graphics.IParticleEmitter emitter = this.GetParticleEmitter(
                    (int)EParticleEmitterId.Blood);
                if (emitter != null)
                {
                    // Each hit restarts the blood burst at full rate at the contact point;
                    // OnLoopPlayingState then fades it.
                    emitter.Rate = 1;
                    emitter.Position = contactPoint;
                }

                this.IncreaseDamage(damagePoints);
                if (this.FullDamage)
                {
                    this.SubStateMachine.ChangeState((int)ESubState.Dead);
                }
                else
                {
                    if (mFullBodyHitAnimation)
                    {
                        // A bot already in Hit and past 40% of the animation restarts it in place,
                        // e.g. at 0.6; earlier, as at 0.2, or from any other sub-state it goes
                        // through ChangeState to Hit, whose enter handler plays it.
                        if (((int)ESubState.Hit == this.SubStateMachine.CurrentStateId) &&
                            (this.MainAnimationTimeRelative > 0.4f))
                        {
                            this.PlayAnimation((int)EAnimationId.Hit, true);
                        }
                        else
                        {
                            this.SubStateMachine.ChangeState((int)ESubState.Hit);
                        }
                    }
                    else
                    {
                        // The sub-state is kept here, so a chasing bot keeps chasing; the hit
                        // plays only when no upper animation runs or the current one is past half
                        // way, so rapid hits do not restart it every time.
                        if (!this.UpperAnimationIsActive || (this.UpperAnimationTimeRelative > 0.5f))
                        {
                            this.PlayAnimation((int)EAnimationId.Hit, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Activates a Hidden bot at position with its end point one direction vector ahead, e.g.
        /// (5, 0, 5) and (0, 0, 1) give (5, 0, 6), then shows it and starts Search; calls in any
        /// other sub-state are ignored.
        /// </summary>
        public void Spawn(Engine.TVector3 position, Engine.TVector3 direction)
        {
            if (this.SubStateMachine.CurrentStateId == (int)ESubState.Hidden)
            {
                this.Position = position;
                this.PathFinder.EndPoint = position + direction;
                this.Update(Engine.TTime.ZERO);
                this.Visible = true;

                this.SubStateMachine.ChangeState((int)ESubState.Search);
            }
        }
    }
}
