/*
 * Drives the locally controlled first-person player. Tuning comes from the template's custom
 * properties, and a CPlayerCamera sub-entity carries the view and the flashlight. Profile settings
 * set the Y inversion, sensitivity, aiming assistance, rumble and auto-reloading. Controller input
 * arrives through Walk and Look, which set the body velocity and turn the camera. Each playing
 * loop then moves the camera to the body, updates endurance, sounds, rumble and the HUD, and
 * returns 2 on full damage. Item triggers count toward the TargetItems objective, and at level end
 * kills, time and damage become a score stored in the profile and on the score boards.
 */
using Microsoft.Xna.Framework;

using Engine;
using Engine.Audio;
using Engine.Audio.API;
using Engine.Graphics;
using Engine.Games.Action;
using Engine.Logic;
using Engine.Input;
using Engine.Input.API;
using Engine.Gui.API;
using Engine.Games.API;

namespace Monastery2
{
  public class CLocalCharacter : CGameCharacter
  {
    // Sub-entity ids
    private enum ESubEntityId
    {
      Camera
    }

    // Character Data
    private CPlayerCamera mCamera;
    /// <summary>
    /// Count of item triggers picked in this run; it is reset when the playing state starts.
    /// </summary>
    private int mPickedItems;
    private int mTargetItems;
    /// <summary>
    /// Loop time of the playing state, recorded when that state is left; it feeds the time score
    /// and the level results.
    /// </summary>
    private TTime mLevelTime;
    /// <summary>
    /// Stamina in the range 0 to 1. It scales run speed and drives breathing, drains while running
    /// forward, and refills otherwise.
    /// </summary>
    private float mEndurance;
    private float mEnduranceIncreaseRate;
    private float mEnduranceDecreaseRate;
    /// <summary>
    /// True only for the loop that follows a Walk call with Running set and forward input, because
    /// OnLoopPlayingState clears it at the end of each loop.
    /// </summary>
    private bool mRunningForward;
    private bool mInvertYAxis;
    private bool mRumbleEnabled;
    private TVector2 mAimingSensitivity;
    /// <summary>
    /// Last applied look speeds per axis, in degrees per second. They are kept between Look calls
    /// for the acceleration blend and zeroed on entering the waiting state.
    /// </summary>
    private TVector2 mAimingSpeed;
    private float mAimingAcceleration;
    private float mAimingFriction;
    private bool mUseAimingAcceleration;
    private bool mUseAimingFriction;
    /// <summary>
    /// Filled by GetLevelResults and read by StoreLevelResultsInProfile, so the results must be
    /// built before they are stored.
    /// </summary>
    private CLevelResults.TEntry mLevelResults;

    #region Properties

    public bool Running { get; set; }

    #endregion

    public CLocalCharacter(CCharacterParams param)
      : base(param)
    {
      mPickedItems = 0;
      // TargetItems comes from the level's properties, not from the character template.
      mTargetItems = param.CustomLevelProperties.GetIntProperty("TargetItems");
      mEndurance = 1;
      mInvertYAxis = false;
      mAimingSensitivity = new TVector2(1.0f, 1.0f);
      mAimingSpeed = new TVector2();
      mAimingAcceleration = 1.0f;
      mAimingFriction = 1.0f;
      mUseAimingAcceleration = false;
      mUseAimingFriction = false;

      Running = false;

      // Without a template, no properties are read. The flashlight then has no names and zero
      // offsets, and both endurance rates stay 0, so endurance never leaves 1.
      CPropertyParser properties = param.Template != null ? param.Template.GetCustomProperties() : null;
      string flashLightName = null;
      string flashLightModelName = null;

      TVector3 flashLightModelOffset = new TVector3();
      TVector3 flashLightLightOffset = new TVector3();
      float bounceHeight = 0.0f;

      if (properties != null)
      {
        flashLightName = properties.GetStringProperty("FlashLightName");
        flashLightModelName = properties.GetStringProperty("FlashLightModelName");
        flashLightModelOffset = properties.GetVector3Property("FlashLightModelOffset");
        flashLightLightOffset = properties.GetVector3Property("FlashLightOffset");
        bounceHeight = properties.GetFloatProperty("CameraBounceHeight");

        mEnduranceIncreaseRate = properties.GetFloatProperty("EnduranceIncreaseRate");
        mEnduranceDecreaseRate = properties.GetFloatProperty("EnduranceDecreaseRate");

        mAimingAcceleration = properties.GetFloatProperty("AimingAcceleration");
        mAimingFriction = properties.GetFloatProperty("AimingFriction");
      }

      SetAvailableWeapons(param.CustomLevelProperties.GetStringArrayProperty("PlayerWeapons"));
      SelectFirstWeapon();

      mCamera = new CPlayerCamera(
        (int)ESubEntityId.Camera,
        param.LocalIndex,
        false,
        flashLightName,
        flashLightModelName,
        flashLightModelOffset,
        flashLightLightOffset,
        bounceHeight);
      AddSubEntity(mCamera);

      // Profile values override the constructor defaults for inversion, sensitivity, friction use
      // and rumble; with no profile, those defaults stay.
      ApplyProfileSettings();

      AddSoundSource((int)ESoundId.FootStep, "PlayerFootStep");
      AddSoundSource((int)ESoundId.Breathing, "PlayerBreathing");
    }

    public override void Release()
    {
      ////////////////////////////////
      base.Release();
      ////////////////////////////////
    }

    #region Profile

    private CProfileData GetProfileData()
    {
      // The profile is looked up by this character's controller; every caller in this class
      // handles a null result.
      return ControllerManager.GetProfileData<CProfileData>(ControllerId);
    }

    private void ApplyProfileSettings()
    {
      CProfileData profileData = GetProfileData();

      // With no profile for this controller, the current settings are left unchanged.
      if (profileData != null)
      {
        mInvertYAxis = profileData.YAxisInverted;
        mAimingSensitivity = GetAimingSensitivity(profileData);
        mUseAimingFriction = profileData.AimingAssistanceEnabled;
        mRumbleEnabled = profileData.RumbleEnabled;
        EnableWeaponAutoReloading(profileData.AutoReloadingEnabled);
      }
    }

    private TVector2 GetAimingSensitivity(CProfileData profileData)
    {
      // Both axes start at 1, which is also the result when there is no profile or template.
      TVector2 sensitivity = new TVector2(1.0f, 1.0f);

      if (profileData != null && CharacterTemplate != null)
      {
        // High multiplies by the template factor and Low divides by it; any other value keeps 1.
        // E.g. factor 2 gives 2.0 or 0.5.
        switch (profileData.AimingSensitivityX)
        {
          case (int)EAimingSensitivity.High:
            sensitivity.X *= CharacterTemplate.LookSensitivityFactor.X;
            break;

          case (int)EAimingSensitivity.Low:
            sensitivity.X /= CharacterTemplate.LookSensitivityFactor.X;
            break;

          default:
            break;
        }


        switch (profileData.AimingSensitivityY)
        {
          case (int)EAimingSensitivity.High:
            sensitivity.Y *= CharacterTemplate.LookSensitivityFactor.Y;
            break;

          case (int)EAimingSensitivity.Low:
            sensitivity.Y /= CharacterTemplate.LookSensitivityFactor.Y;
            break;

          default:
            break;
        }
      }

      return sensitivity;
    }

    #endregion

    #region Initialization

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

      mCamera.Activate();
      mCamera.Position = Position;
      // The camera starts at the body position, facing along the spawn matrix's forward axis, with
      // the flashlight raised and speed zero.
      mCamera.LookAtVector = new TVector3(CharacterParams.WorldMatrix.Forward);
      mCamera.FlashLightDown = false;
      mCamera.Speed = 0.0f;
    }

    protected override void EnableDisplay(bool enable)
    {
      ////////////////////////////////
      base.EnableDisplay(enable);
      ////////////////////////////////

      CPlayerDisplay playerDisplay = Display as CPlayerDisplay;
      if (playerDisplay != null)
      {
        // Refreshes ammo, health and the crosshair when the display is enabled, since otherwise
        // these change only on events or in the playing loop.
        playerDisplay.UpdateAmmoDisplay(ActiveWeapon);
        playerDisplay.UpdateDamageDisplay(Damage, MaxDamage);
        playerDisplay.ShowCrosshair(true);
      }
    }

    #endregion

    #region Main

    public override void Update(TTime elapsed)
    {
      ////////////////////////////////
      base.Update(elapsed);
      ////////////////////////////////
    }

    #endregion

    #region State Machine

    protected override void OnPause(bool pause)
    {
      ////////////////////////////////
      base.OnPause(pause);
      ////////////////////////////////

      if (!pause)
      {
        // Settings are reread on unpause, so changes made to the profile while paused take effect.
        ApplyProfileSettings();
      }
    }

    protected override void OnTrigger(CTrigger trigger)
    {
      ////////////////////////////////
      base.OnTrigger(trigger);
      ////////////////////////////////

      switch (trigger.Id)
      {
        case (int)ETriggerId.Item: // Pick skull
          {
            // Disable trigger so it cannot be picked again
            trigger.Disable();
            // The HUD shows the new count against the target, for example "3/10".
            mPickedItems++;
            UpdateItemsDisplay();
            SoundPlayer.PlaySound("SkullPick");
          }
          break;

        default:
          break;
      }
    }

    public void ChangeCamera()
    {
      mCamera.Change();
    }

    #region Controller

    /// <summary>
    /// direction.Y moves along the camera's look vector and direction.X along its right vector.
    /// </summary>
    public void Walk(TVector2 direction)
    {
      // Movement applies only in first-person view while playing; otherwise LinearVelocity keeps
      // its previous value.
      if (mCamera.IsFirstPerson && CharacterTemplate != null && IsPlaying)
      {
        float moveSpeed = CharacterTemplate.WalkSpeed;
        float forwardMoveSpeed = moveSpeed;

        mRunningForward = Running && direction.Y > 0;
        if (mRunningForward)
        {
          // Running scales run speed by endurance but never drops below walk speed. With walk 2
          // and run 5, endurance 0.3 gives max(1.5, 2) = 2, and endurance 1 gives 5. Sideways
          // movement always uses walk speed.
          forwardMoveSpeed = CMath.Max(CharacterTemplate.RunSpeed * mEndurance, moveSpeed);
        }

        TVector3 forwardMove = mCamera.LookAtVector * direction.Y * forwardMoveSpeed;
        TVector3 lateralMove = mCamera.RightVector * direction.X * moveSpeed;

        TVector3 move = forwardMove + lateralMove;
        // Zeroing Y keeps the motion on the ground plane when the camera looks up or down.
        move.Y = 0.0f;

        LinearVelocity = move;
      }
    }

    public void Look(TVector2 analog)
    {
      if (CharacterTemplate != null && IsPlaying)
      {
        // Uses the time cached by the latest Update. For example, analog 0.5, look speed 120 and
        // sensitivity 1 give 60 degrees per second, which is about 0.96 degrees over 0.016 s.
        float elapsedTimeInS = ElapsedTime.FloatSeconds;

        Vector2 lookSpeed = CharacterTemplate.LookSpeed;

        // While the weapon aims at an entity within the flashlight radius, the stick input is
        // scaled by mAimingFriction.
        analog *= GetAimingFriction();

        float horizontalSpeed = analog.X * lookSpeed.X * mAimingSensitivity.X;
        if (mUseAimingAcceleration && CMath.Abs(horizontalSpeed) > CMath.Abs(mAimingSpeed.X))
        {
          // With acceleration on, a speed of larger magnitude is blended from the previous speed
          // by mAimingAcceleration; a speed of equal or smaller magnitude is taken at once.
          mAimingSpeed.X = CMath.Lerp(mAimingSpeed.X, horizontalSpeed, mAimingAcceleration);
        }
        else
        {
          mAimingSpeed.X = horizontalSpeed;
        }
        mCamera.LookHorizontal(new TAngle(mAimingSpeed.X * elapsedTimeInS, TAngle.EUnits.Degrees));


        // Inversion flips only the vertical axis.
        float invertCoef = mInvertYAxis ? -1.0f : 1.0f;
        float verticalSpeed = analog.Y * invertCoef * lookSpeed.Y * mAimingSensitivity.Y;
        if (mUseAimingAcceleration && CMath.Abs(verticalSpeed) > CMath.Abs(mAimingSpeed.Y))
        {
          mAimingSpeed.Y = CMath.Lerp(mAimingSpeed.Y, verticalSpeed, mAimingAcceleration);
        }
        else
        {
          mAimingSpeed.Y = verticalSpeed;
        }
        mCamera.LookVertical(new TAngle(mAimingSpeed.Y * elapsedTimeInS, TAngle.EUnits.Degrees));
      }

      // This runs even when not playing, so the weapon follows the camera on every Look call.
      PlaceWeaponOnCamera();
    }

    private void PlaceWeaponOnCamera()
    {
      Vector3 position = mCamera.Position.ToXnaVector3();
      Vector3 lookAtVector = mCamera.LookAtVector.ToXnaVector3();
      SetWeaponTransform(Matrix.CreateWorld(position, lookAtVector, Vector3.Up));
    }

    private float GetAimingFriction()
    {
      float coef = 1.0f;

      IWeapon weapon = ActiveWeapon;
      if (mUseAimingFriction
          && weapon != null
          && weapon.IsAimingAtEntity(mCamera.FlashLightRadius))
      {
        coef = mAimingFriction;
      }

      return coef;
    }

    #endregion

    /// <summary>
    /// Only the ammo text is refreshed, for the new active weapon.
    /// </summary>
    protected override void OnWeaponChanged()
    {
      CPlayerDisplay playerDisplay = Display as CPlayerDisplay;
      if (playerDisplay != null)
      {
        playerDisplay.UpdateAmmoDisplay(ActiveWeapon);
      }
    }

    // Waiting

    protected override void OnEnterWaitingState()
    {
      ////////////////////////////////
      base.OnEnterWaitingState();
      ////////////////////////////////

      mAimingSpeed = new TVector2();
    }

    // Playing

    protected override void OnEnterPlayingState()
    {
      ////////////////////////////////
      base.OnEnterPlayingState();
      ////////////////////////////////

      mEndurance = 1.0f;
      // Each playing run starts with full endurance, walking, and no picked items shown.
      Running = false;
      mRunningForward = false;

      mPickedItems = 0;
      UpdateItemsDisplay();
    }

    protected override int OnLoopPlayingState(TTime elapsed)
    {
      int result = base.OnLoopPlayingState(elapsed);

      // The body speed set through Walk feeds both the camera and the footstep pacing.
      float velocity = LinearVelocity.Length;

      mCamera.Position = Position;
      mCamera.Speed = velocity;

      // On PC the weapon is placed each loop; on other platforms only Look places it.
      if (CPlatform.IsPC)
      {
        // Update weapon orientation relative to the camera
        PlaceWeaponOnCamera();
      }

      // Endurance
      float enduranceDelta = (mRunningForward ? -mEnduranceDecreaseRate : +mEnduranceIncreaseRate);
      // For example, a decrease rate of 0.5 while running forward for 0.1 s subtracts 0.05; the
      // clamp keeps the value between 0 and 1.
      mEndurance = CMath.Clamp(mEndurance + enduranceDelta * elapsed.FloatSeconds, 0.0f, 1.0f);

      // Sounds
      PlaySounds(velocity);

      UpdateFiringRumble();
      // Display
      CPlayerDisplay playerDisplay = Display as CPlayerDisplay;
      if (playerDisplay != null)
      {
        playerDisplay.UpdateAmmoDisplay(ActiveWeapon);
      }
      // Cleared so that running forward counts only when Walk requests it again before the next
      // loop.
      mRunningForward = false;

      if (FullDamage)
      {
        // Full damage replaces the base result with 2 and hides the weapon and flashlight model
        // for the finished state.
        result = 2;
        HideWeapon();
        mCamera.HideFlashLightModel();
      }

      return result;
    }

    protected override void OnLeavePlayingState()
    {
      // The playing time is recorded before the base leave runs; the flashlight is then raised and
      // the camera speed zeroed.
      mLevelTime = StateMachine.CurrentStateLoopTime;

      mCamera.FlashLightDown = false;
      mCamera.Speed = 0.0f;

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
      int result = base.OnLoopFinishedState(elapsed);

      if (FullDamage)
      {
        // The factor ramps from 0 to 1 over the first 3.5 s of the finished state, then holds at
        // 1; at 1.75 s it is 0.5.
        float factor = CMath.Clamp(StateMachine.CurrentStateLoopTime.FloatSeconds / 3.5f, 0.0f, 1.0f);
        mCamera.Fall(factor);
      }

      return result;
    }

    #endregion

    #region Score

    private void UpdateItemsDisplay()
    {
      CPlayerDisplay playerDisplay = Display as CPlayerDisplay;

      if (playerDisplay != null)
      {
        playerDisplay.UpdateItemsDisplay(mPickedItems, mTargetItems);
      }
    }

    protected override bool ObjectiveAchieved
    {
      // With a target of 0, the objective already holds when play starts.
      get { return mPickedItems >= mTargetItems; }
    }

    private int CalculateLevelScore(bool success)
    {
      int kills = CountKills();
      // Time and damage bonuses count only on success. For example, 3 kills, 200 s and damage 40
      // give 300 + 280 + 60 * 2 = 700, while the same run scores 300 on failure.
      int timeScore = success ? CMath.Max(480 - mLevelTime.IntSeconds, 0) : 0;
      int damageScore = success ? CMath.Max(100 - Damage, 0) : 0;

      return kills * 100 + timeScore + damageScore * 2;
    }

    protected override CLevelResults.TEntry GetLevelResults(bool success)
    {
      CProfileData profileData = GetProfileData();
      int levelScore = CalculateLevelScore(success);

      mLevelResults = new CLevelResults.TEntry(Name)
      {
        mScore = levelScore,
        mMaxScore = levelScore + (profileData != null ? profileData.GetTotalScore() : 0),
        mTime = mLevelTime,
      };

      return mLevelResults;
    }

    protected override void StoreLevelResultsInProfile(int levelIndex, bool success)
    {
      CProfileData profileData = GetProfileData();

      if (profileData != null)
      {
        // Stores the score from the latest GetLevelResults, overwriting that level's earlier
        // entry.
        profileData.SetLevelScore(levelIndex, mLevelResults.mScore);
      }
    }

    protected override void SubmitScores(bool success)
    {
      if (CharacterParams.PublishScores)
      {
        CProfileData profileData = GetProfileData();
        // Submits the profile's summed level scores, not this level's score, to both the global
        // and local boards; the value is 0 without a profile.
        int totalScore = profileData != null ? profileData.GetTotalScore() : 0;

        ScoreBoardManager.InsertGlobalScore(CharacterParams.GameModeId, CharacterParams.StageId, Name, totalScore);
        ScoreBoardManager.InsertLocalScore(CharacterParams.GameModeId, CharacterParams.StageId, Name, totalScore);
      }
    }

    #endregion

    /// <summary>
    /// The base runs first, then the health text is refreshed, then the impact rumble plays.
    /// </summary>
    protected override void OnIncreasedDamage()
    {
      base.OnIncreasedDamage();

      CPlayerDisplay playerDisplay = Display as CPlayerDisplay;
      if (playerDisplay != null)
      {
        playerDisplay.UpdateDamageDisplay(Damage, MaxDamage);
      }

      ApplyImpactRumble();
    }

    private void PlaySounds(float velocity)
    {
      CSource source;

      // Walk
      source = GetSoundSource((int)ESoundId.FootStep);
      if (source != null && velocity > 0.0f)
      {
        float walkSpeed = 1.0f;
        // Footsteps replay once the sound has been stopped longer than 1 / velocity seconds. At
        // velocity 2 the gap is 0.5 s and at 4 it is 0.25 s, so faster movement steps more often.
        float factor = velocity / walkSpeed;
        float cycle = 1.0f / factor;

        if (source.IsStopped)
        {
          TTime stoppedTime = source.StoppedTime;

          if (stoppedTime.FloatSeconds > cycle)
          {
            source.Play();
          }
        }
      }

      // Breathing
      source = GetSoundSource((int)ESoundId.Breathing);
      if (source != null && mEndurance < 1.0f)
      {
        // Lower endurance shortens the gap and raises the volume: endurance 0.25 gives a 0.2 s gap
        // and volume 0.75, and the volume never goes below 0.1.
        float cycle = mEndurance * 0.8f;

        if (source.IsStopped)
        {
          TTime stoppedTime = source.StoppedTime;

          if (stoppedTime.FloatSeconds > cycle)
          {
            source.Volume = CMath.Max(1.0f - mEndurance, 0.1f);
            source.Play(CMath.Round(mEndurance));
          }
        }
      }
    }

    private void UpdateFiringRumble()
    {
      // Visual Vibration
      IWeapon weapon = ActiveWeapon;
      IController controller = ControllerManager.GetController(ControllerId);

      if (controller != null
          && mRumbleEnabled
          && weapon != null
          && weapon.IsFiring)
      {
        // While the weapon fires, each loop re-arms the right motor at 0.4 for 80 ms, so it keeps
        // vibrating until firing stops.
        controller.RightMotorVibrationAmount = 0.4f;
        controller.RightMotorVibrationTimer = TTime.FromMilliseconds(80);
      }
    }

    private void ApplyImpactRumble()
    {
      IController controller = ControllerManager.GetController(ControllerId);

      if (controller != null && mRumbleEnabled)
      {
        // Damage gives a stronger left-motor pulse, at full amount for 250 ms, when rumble is on
        // in the profile.
        controller.LeftMotorVibrationAmount = 1.0f;
        controller.LeftMotorVibrationTimer = TTime.FromMilliseconds(250);
      }
    }

    private int CountKills()
    {
      int kills = 0;

      CArray<TSharedCharacterData> sharedData = CharacterParams.SharedData;

      for (int i = 0, count = sharedData.Size; i < count; ++i)
      {
        TSharedCharacterData data = sharedData.Get(i);

        // Every non-local character marked dead counts as a kill; the check does not look at who
        // caused the death.
        if (!data.mIsLocal && data.mIsDead)
        {
          kills++;
        }
      }

      return kills;
    }
  }
}
