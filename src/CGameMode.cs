/*
 * Turns player input into commands for the local character of the controller that produced it. The
 * constructor builds one action group, only when CaptureInput is set, that binds keyboard and
 * mouse on PC and the gamepad on every platform. Every handler defined here takes the same path:
 * look up the local character for the controller id, cast it to CLocalCharacter, and act only if
 * the cast succeeds and the character is playing, so input for a controller without a playing
 * character is dropped. The lifecycle overrides only forward to the engine base class.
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
using Microsoft.Xna.Framework.Input;
using System;

namespace Monastery2
{
    /// <summary>
    /// Base game mode that maps player input to the local character.
    /// </summary>
    public class CGameMode : Engine.Games.Action.CGameMode
    {
        // *** INTERFACE ***
        public CGameMode(CLayerParams param)
            : base(param)
        {
            // The group is registered once, here at construction; a mode that does not capture
            // input gets no bindings at all, so none of the handlers below can be triggered
            // through it.
            if (CaptureInput == true)
            {
                AddInputActionGroup(CreatePlayerInputGroup());
            }
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
        }
        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
        }
        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }
        public override void QuitLevel(bool closingAllLayers)
        {
            base.QuitLevel(closingAllLayers);
        }
        /// <summary>
        /// The free camera for the engine base is looked up by the name "Free" on every access
        /// rather than cached, so it reflects whatever camera is registered under that name at the
        /// time.
        /// </summary>
        protected override IFreeCamera FreeCamera
        {
            get
            {
                return CameraManager.GetCamera<IFreeCamera>("Free");
            }
        }

        // *** HANDLE INPUT ***
        private CActionGroup CreatePlayerInputGroup()
        {
            CActionGroup actionGroup = new CActionGroup();

            // Keyboard and mouse bindings are added only on PC; the gamepad bindings after this
            // block are added on every platform, so a PC build answers to both.
            if (CPlatform.IsPC == true)
            {
                actionGroup.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Tab, OnChangeCamera));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.Key, Keys.PageUp, OnNextWeapon));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.Key, Keys.PageDown, OnPrevWeapon));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Escape, OnPause));

                // Movement uses paired descriptors: KeyDown on W, S, A or D starts walking in that
                // key's direction and KeyUp on the same key stops it, while Tab, PageUp, PageDown,
                // Escape and R use the plain Key descriptor.
                actionGroup.AddAction(new TAction(TAction.EDescriptor.KeyDown, Keys.W, OnWalkForwardDigital));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.KeyDown, Keys.S, OnWalkBackwardDigital));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.KeyDown, Keys.A, OnWalkLeftDigital));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.KeyDown, Keys.D, OnWalkRightDigital));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.KeyUp, Keys.W, OnStopWalking));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.KeyUp, Keys.S, OnStopWalking));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.KeyUp, Keys.A, OnStopWalking));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.KeyUp, Keys.D, OnStopWalking));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.Key, Keys.R, OnReloadWeapon));

                // Mouse look uses the Mouse descriptor with the left button; firing is split into
                // MouseDown for the first shot and MousePressed for repeated shots, the same split
                // the trigger bindings below use.
                actionGroup.AddAction(new TAction(TAction.EDescriptor.Mouse, TAction.EMouseButton.Left, OnLookMouse));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.MouseDown, TAction.EMouseButton.Left, OnFireWeapon));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.MousePressed, TAction.EMouseButton.Left, OnRepeatFireWeapon));
                actionGroup.AddAction(new TAction(TAction.EDescriptor.MouseScrollWheel, TAction.EMouseButton.Left, OnSwapWeapon));
            }

            // Down is used for single actions and Pressed only for repeat fire.
            TAction.EDescriptor buttonDown = TAction.EDescriptor.GamePadDown;
            TAction.EDescriptor buttonPressed = TAction.EDescriptor.GamePadPressed;

            actionGroup.AddAction(new TAction(buttonDown, Buttons.Start, OnPause));

            // Both sticks are bound without a button; their handlers read the stick value from
            // action.Analog.
            actionGroup.AddAction(new TAction(TAction.EDescriptor.GamePadAnalog, OnWalkAnalog));
            actionGroup.AddAction(new TAction(TAction.EDescriptor.GamePadLookAnalog, OnLookAnalog));

            actionGroup.AddAction(new TAction(buttonDown, Buttons.RightTrigger, OnFireWeapon));
            actionGroup.AddAction(new TAction(buttonPressed, Buttons.RightTrigger, OnRepeatFireWeapon));
            actionGroup.AddAction(new TAction(buttonDown, Buttons.LeftTrigger, OnReloadWeapon));
            actionGroup.AddAction(new TAction(buttonDown, Buttons.RightShoulder, OnNextWeapon));
            actionGroup.AddAction(new TAction(buttonDown, Buttons.LeftShoulder, OnPrevWeapon));

            return actionGroup;
        }

        // -- WALK --
        private void OnWalkForwardDigital(TAction action, EControllerId controllerId)
        {
            // Forward is the only digital direction that sets Running, so W moves the character
            // running while S, A and D walk. The vector uses Y for forward and back and X for left
            // and right: W gives (0, 1), A gives (-1, 0).
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.Running = true;
                character.Walk(new TVector2(0.0f, 1.0f));
            }
        }
        private void OnWalkBackwardDigital(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.Running = false;
                character.Walk(new TVector2(0.0f, -1.0f));
            }
        }
        private void OnWalkLeftDigital(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.Running = false;
                character.Walk(new TVector2(-1.0f, 0.0f));
            }
        }
        private void OnWalkRightDigital(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.Running = false;
                character.Walk(new TVector2(1.0f, 0.0f));
            }
        }
        private void OnWalkAnalog(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                // Analog movement always runs and passes the raw stick values through, so a
                // half-tilted stick at (0, 0.5) calls Walk with (0, 0.5) and Running true.
                character.Running = true;
                character.Walk(new TVector2(action.Analog.X, action.Analog.Y));
            }
        }
        /// <summary>
        /// Bound to KeyUp on each of W, S, A and D, so releasing any one of them clears the linear
        /// velocity and the running flag, even while another movement key is still held.
        /// </summary>
        private void OnStopWalking(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.ResetLinearVelocity();
                character.Running = false;
            }
        }
        /// <summary>
        /// Sets only the running flag, leaving velocity and walk direction as they are.
        /// </summary>
        private void OnStartRunning(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.Running = true;
            }
        }
        private void OnStopRunning(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.Running = false;
            }
        }
        // -- LOOK --
        private void OnLookAnalog(TAction action, EControllerId controllerId)
        {
            // Both axes are negated, so a stick reading of (0.3, 0.5) is passed to Look as (-0.3,
            // -0.5).
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                // flip analog values... inverts Up/Down
                character.Look(new TVector2(-action.Analog.X, -action.Analog.Y));
            }
        }
        /// <summary>
        /// Mouse movement is scaled by 0.1 on both axes with X negated and Y kept, so a move of
        /// (20, -10) becomes Look(-2, -1); this is the opposite Y sign from the analog handler.
        /// </summary>
        private void OnLookMouse(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                // invert mouse x movement
                character.Look(new TVector2(action.MouseMove.X  * -0.1F, action.MouseMove.Y * 0.1F));
            }
        }
        // -- CAMERA --
        private void OnChangeCamera(TAction action, EControllerId controllerId)
        {
            // Only the Tab key is bound to camera switching; the switch itself is left to the
            // character.
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.ChangeCamera();
            }
        }
        // -- WEAPON --
        private void OnNextWeapon(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.SelectNextWeapon();
            }
        }
        private void OnPrevWeapon(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.SelectPreviousWeapon();
            }
        }
        /// <summary>
        /// Only mouse actions are handled: a positive scroll value selects the next weapon, a
        /// negative one the previous, and zero does nothing; a non-mouse action reaching this
        /// handler is ignored.
        /// </summary>
        private void OnSwapWeapon(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                if (action.IsMouse == true)
                {
                    if (action.MouseScroll > 0)
                    {
                        character.SelectNextWeapon();
                    }
                    else if (action.MouseScroll < 0)
                    {
                        character.SelectPreviousWeapon();
                    }
                }
            }
        }
        /// <summary>
        /// FireWeapon gets false from this initial-press handler and true from OnRepeatFireWeapon,
        /// which is bound to the held-button descriptors MousePressed and GamePadPressed.
        /// </summary>
        private void OnFireWeapon(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.FireWeapon(false);
            }
        }
        private void OnRepeatFireWeapon(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.FireWeapon(true);
            }
        }
        /// <summary>
        /// Reload is bound to the R key and to the left trigger.
        /// </summary>
        private void OnReloadWeapon(TAction action, EControllerId controllerId)
        {
            CLocalCharacter character = GetLocalCharacter(controllerId) as CLocalCharacter;
            if (character != null && character.IsPlaying == true)
            {
                character.ReloadWeapon();
            }
        }
    }
}
