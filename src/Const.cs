/*
 * Named integer ids shared by the game for modes, difficulty, sounds, particle emitters, collision
 * groups, triggers, aim sensitivity and animations.
 */
using Engine;
using Engine.Games.Action;
using Engine.Games.Action.Triggers;

namespace Monastery2 {
    public enum EGameMode {
        
        SinglePlayer = 1,
        
        Demo = 2,
    }

    public enum EDifficulty {
        Easy,
        Medium,
        Hard,
    }
    
    public enum ESoundId {
        FootStep = 1,
        Attack = 2,
        RoarOnChase = 3,
        Hurt = 4,
        Fall = 5,
        Breathing = 6,
    }
    
    public enum EParticleEmitterId {
        Blood = 1,
    }
    
    public enum ECollisionGroupId {
        /// <summary>
        /// This is physics collision group 3, the id CGameLevel passes to the simulator when it
        /// turns off collisions with groups 1 and 2.
        /// </summary>
        CameraLookAt = 3,
    }
    
    public enum ETriggerId {
        Item = 1,
    }
    
    public enum EAimingSensitivity {
        /// <summary>
        /// Because Medium is 0, it is this enum's default value.
        /// </summary>
        Medium = 0,
        High = 1,
        Low = 2,
    }
    
    public enum EAnimationId {
        Unknown = 0,
        Idle = 1,
        Walk = 2,
        Run = 3,
        Attack = 4,
        Stalk = 5,
        Hit = 6,
        Death = 7,
    }
}
