/*
 * Extends CCharacter with a second state machine and a cached frame time, while its lifecycle and
 * state hooks pass straight through to the base. Update runs the base update, stores the frame's
 * elapsed time for code that runs outside Update, then advances the sub-state machine with the
 * same time. Two helpers play or stop a registered sound source looked up by ESoundId, so derived
 * characters can trigger sounds without touching the sources directly.
 */
using Microsoft.Xna.Framework;

using Engine;
using Engine.Audio;
using Engine.Graphics;
using Engine.Games;
using Engine.Games.API;
using Engine.Logic;
using Engine.Input;
using Engine.Input.API;
using Engine.Games.Action;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Network.API;

namespace Monastery2
{
  public class CGameCharacter : CCharacter
  {
    //SubState Machine
    protected CStateMachine SubStateMachine { get; private set; }

    /// <summary>
    /// Holds the elapsed time from the latest Update, so input handlers in derived classes, such as
    /// Look, can scale their movement by frame time.
    /// </summary>
    protected TTime ElapsedTime { get; private set; }

    public CGameCharacter(CCharacterParams param)
      : base(param)
    {
      // This machine is separate from the base StateMachine and only advances inside Update, after
      // the base update.
      SubStateMachine = new CStateMachine();
    }

    #region Initialization

    public override void Release()
    {
      ////////////////////////////////
      base.Release();
      ////////////////////////////////
    }

    protected override void Restart()
    {
      ////////////////////////////////
      base.Restart();
      ////////////////////////////////
    }

    protected override void InitCameras()
    {
      ////////////////////////////////
      base.InitCameras();
      ////////////////////////////////
    }

    protected override void EnableDisplay(bool enable)
    {
      ////////////////////////////////
      base.EnableDisplay(enable);
      ////////////////////////////////
    }

    #endregion

    #region Main

    /// <summary>
    /// The order matters: the base update runs first, then ElapsedTime is stored, and then the
    /// sub-state machine steps with the same elapsed time.
    /// </summary>
    public override void Update(TTime elapsed)
    {
      ////////////////////////////////
      base.Update(elapsed);
      ////////////////////////////////

      ElapsedTime = elapsed;

      //SubState Machine update
      SubStateMachine.Update(elapsed);
    }

    #endregion

    #region State Machine

    protected override void OnPause(bool pause)
    {
      ////////////////////////////////
      base.OnPause(pause);
      ////////////////////////////////
    }

    // Waiting

    protected override void OnEnterWaitingState()
    {
      ////////////////////////////////
      base.OnEnterWaitingState();
      ////////////////////////////////
    }

    protected override int OnLoopWaitingState(TTime elapsed)
    {
      return base.OnLoopWaitingState(elapsed);
    }

    protected override void OnLeaveWaitingState()
    {
      ////////////////////////////////
      base.OnLeaveWaitingState();
      ////////////////////////////////
    }

    // Playing

    protected override void OnEnterPlayingState()
    {
      ////////////////////////////////
      base.OnEnterPlayingState();
      ////////////////////////////////
    }

    protected override int OnLoopPlayingState(TTime elapsed)
    {
      return base.OnLoopPlayingState(elapsed);
    }

    protected override void OnLeavePlayingState()
    {
      ////////////////////////////////
      base.OnLeavePlayingState();
      ////////////////////////////////
    }

    // Finished

    protected override void OnEnterFinishedState()
    {
      ////////////////////////////////
      base.OnEnterFinishedState();
      ////////////////////////////////
    }

    protected override int OnLoopFinishedState(TTime elapsed)
    {
      return base.OnLoopFinishedState(elapsed);
    }

    #endregion

    /// <summary>
    /// Plays only when the source exists, is currently stopped, and its StoppedTime has reached
    /// stoppedTime. Calling this every frame therefore replays the sound at most once per gap of
    /// that length, and calls made during playback are ignored.
    /// </summary>
    protected void PlaySound3D(ESoundId id, TTime stoppedTime, TVector3 position)
    {
      CSource soundSource = GetSoundSource((int)id);
      if (soundSource != null
          && soundSource.IsStopped
          && soundSource.StoppedTime >= stoppedTime)
      {
        soundSource.Play3D(position);
      }
    }

    /// <summary>
    /// Stop is sent only to a playing source; an unknown id or an already stopped source is
    /// ignored.
    /// </summary>
    protected void StopSound(ESoundId id)
    {
      CSource soundSource = GetSoundSource((int)id);
      if (soundSource != null && !soundSource.IsStopped)
      {
        soundSource.Stop();
      }
    }
  }
}
