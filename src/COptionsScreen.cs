/*
 * Options screen binding eight spinners to profile fields. Every callback works in two directions:
 * while CopyFromProfile is set it loads the spinner from the profile, otherwise it writes the
 * spinner's value into the profile and raises SaveChanges. Callbacks are registered by window name
 * before the base open and cleared before the base close; without profile data each callback does
 * nothing.
 */
namespace Monastery2
{
    public class COptionsScreen : Engine.Games.Action.COptionsMenu
    {
        public COptionsScreen(Engine.Gui.CLayerParams param)
            : base(param)
        {
        }

        protected override void OnOpen(object param)
        {
            // Spinner names must match windows in the layer, and the same eight names are cleared
            // in OnClose.
            this.RegisterSpinnerCallback("MusicVolume", this.OnMusicVolume);
            this.RegisterSpinnerCallback("SoundVolume", this.OnSoundVolume);
            this.RegisterSpinnerCallback("AutoReload", this.OnAutoReload);
            this.RegisterSpinnerCallback("InvertYAxis", this.OnInvertYAxis);
            this.RegisterSpinnerCallback("AimingSensitivityX", this.OnAimingSensitivityX);
            this.RegisterSpinnerCallback("AimingSensitivityY", this.OnAimingSensitivityY);
            this.RegisterSpinnerCallback("AimingAssistance", this.OnAimingAssistance);
            this.RegisterSpinnerCallback("Rumble", this.OnRumbleEnabled);

            base.OnOpen(param);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            this.RegisterSpinnerCallback("MusicVolume", null);
            this.RegisterSpinnerCallback("SoundVolume", null);
            this.RegisterSpinnerCallback("AutoReload", null);
            this.RegisterSpinnerCallback("InvertYAxis", null);
            this.RegisterSpinnerCallback("AimingSensitivityX", null);
            this.RegisterSpinnerCallback("AimingSensitivityY", null);
            this.RegisterSpinnerCallback("AimingAssistance", null);
            this.RegisterSpinnerCallback("Rumble", null);

            base.OnClose(closingAllLayers);
        }

        /// <summary>
        /// AutoReloading is a field of this game's profile type, so the profile is cast; any other
        /// profile type makes this callback do nothing.
        /// </summary>
        void OnAutoReload(Engine.Gui.CSpinner spinner, int spinnerValue)
        {
            CProfileData profileData = this.GetProfileData() as CProfileData;
            if (profileData != null)
            {
                if (this.CopyFromProfile)
                {
                    // The stored value is used directly as the spinner index, so profile values
                    // and spinner values share one range, e.g. a stored 2 selects index 2.
                    spinner.CurrentIndex = profileData.AutoReloading;
                }
                else
                {
                    profileData.AutoReloading = spinnerValue;
                    // SaveChanges is raised only when storing, never while loading from the
                    // profile.
                    this.SaveChanges = true;
                }
            }
        }

        void OnInvertYAxis(Engine.Gui.CSpinner spinner, int spinnerValue)
        {
            // The remaining settings live on the common profile data returned by GetProfileData,
            // so no cast is needed.
            Engine.Games.Action.CCommonProfileData profileData = this.GetProfileData();
            if (profileData != null)
            {
                if (this.CopyFromProfile)
                {
                    spinner.CurrentIndex = profileData.InvertYAxis;
                }
                else
                {
                    profileData.InvertYAxis = spinnerValue;
                    this.SaveChanges = true;
                }
            }
        }
        /// <summary>
        /// Horizontal and vertical sensitivity are stored separately, so each spinner changes only
        /// its own axis.
        /// </summary>
        void OnAimingSensitivityX(Engine.Gui.CSpinner spinner, int spinnerValue)
        {
            Engine.Games.Action.CCommonProfileData profileData = this.GetProfileData();
            if (profileData != null)
            {
                if (this.CopyFromProfile)
                {
                    spinner.CurrentIndex = profileData.AimingSensitivityX;
                }
                else
                {
                    profileData.AimingSensitivityX = spinnerValue;
                    this.SaveChanges = true;
                }
            }
        }

        void OnAimingSensitivityY(Engine.Gui.CSpinner spinner, int spinnerValue)
        {
            Engine.Games.Action.CCommonProfileData profileData = this.GetProfileData();
            if (profileData != null)
            {
                if (this.CopyFromProfile)
                {
                    spinner.CurrentIndex = profileData.AimingSensitivityY;
                }
                else
                {
                    profileData.AimingSensitivityY = spinnerValue;
                    this.SaveChanges = true;
                }
            }
        }

        void OnAimingAssistance(Engine.Gui.CSpinner spinner, int spinnerValue)
        {
            Engine.Games.Action.CCommonProfileData profileData = this.GetProfileData();
            if (profileData != null)
            {
                if (this.CopyFromProfile)
                {
                    spinner.CurrentIndex = profileData.AimingAssistance;
                }
                else
                {
                    // The spinner value is stored unchanged, with the same index range as when it
                    // is loaded back.
                    profileData.AimingAssistance = spinnerValue;
                    this.SaveChanges = true;
                }
            }
        }

        /// <summary>
        /// Same load-or-store pattern for the music volume.
        /// </summary>
        void OnMusicVolume(Engine.Gui.CSpinner spinner, int spinnerValue)
        {
            Engine.Games.Action.CCommonProfileData profileData = this.GetProfileData();
            if (profileData != null)
            {
                if (this.CopyFromProfile)
                {
                    spinner.CurrentIndex = profileData.MusicVolume;
                }
                else
                {
                    profileData.MusicVolume = spinnerValue;
                    // Volume reaches only the profile here; this callback applies nothing to
                    // playback.
                    this.SaveChanges = true;
                }
            }
        }

        /// <summary>
        /// Same load-or-store pattern for the sound volume.
        /// </summary>
        void OnSoundVolume(Engine.Gui.CSpinner spinner, int spinnerValue)
        {
            Engine.Games.Action.CCommonProfileData profileData = this.GetProfileData();
            if (profileData != null)
            {
                if (this.CopyFromProfile)
                {
                    spinner.CurrentIndex = profileData.SoundVolume;
                }
                else
                {
                    profileData.SoundVolume = spinnerValue;
                    this.SaveChanges = true;
                }
            }
        }

        /// <summary>
        /// Same load-or-store pattern for the rumble.
        /// </summary>
        void OnRumbleEnabled(Engine.Gui.CSpinner spinner, int spinnerValue)
        {
            Engine.Games.Action.CCommonProfileData profileData = this.GetProfileData();
            if (profileData != null)
            {
                if (this.CopyFromProfile)
                {
                    spinner.CurrentIndex = profileData.Rumble;
                }
                else
                {
                    profileData.Rumble = spinnerValue;
                    this.SaveChanges = true;
                }
            }
        }
    }
}
