// Stand-in for the game's engine: input actions and controllers. The input-device stand-in reads
// player one's keyboard, mouse and gamepad from standard input, one line a step (README.md). The
// sign-in stand-in signs player one in under the name GameParams.xml gives.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Engine.Input
{
    /// <summary>
    /// A single static controller and profile stand for player one: SignIn creates them, Reset
    /// drops them, and only index 0 or Id0 returns them, with null for any other. CInputState.Parse
    /// turns one line into one frame's keys, pad buttons, mouse and stick values, plus a count in
    /// brackets for how many frames the line lasts, and it throws FormatException on a token it
    /// does not know. TAction compares the current state with the previous one. Key, KeyUp,
    /// MouseDown and GamePadDown fire only on the frame the state changes, while KeyDown,
    /// MousePressed and GamePadPressed fire for as long as the input is held. Before calling its
    /// handler, a TAction copies the stick, mouse movement and scroll into itself, and it always
    /// reports controller Id0. TAction is a struct, so these values reach the handler through the
    /// copy passed to it, not the action stored in the group. CController prints a rumble line only
    /// when that motor's timer was at zero, and its Update counts both timers down to zero.
    /// </summary>
    public enum EControllerId
    {
        Id0,
        Id1,
        Id2,
        Id3
    }

    public delegate void ActionHandler(TAction action, EControllerId controllerId);

    public struct TAction
    {
        public enum EDescriptor
        {
            Key,
            KeyDown,
            KeyUp,
            Mouse,
            MouseDown,
            MousePressed,
            MouseScrollWheel,
            GamePadDown,
            GamePadPressed,
            GamePadAnalog,
            GamePadLookAnalog
        }

        public enum EMouseButton
        {
            Left
        }

        private EDescriptor mDescriptor;
        private Keys mKey;
        private Buttons mButton;
        private ActionHandler mHandler;

        public TAction(EDescriptor descriptor, Keys key, ActionHandler handler)
            : this(descriptor, handler)
        {
            mKey = key;
        }

        public TAction(EDescriptor descriptor, Buttons button, ActionHandler handler)
            : this(descriptor, handler)
        {
            mButton = button;
        }

        public TAction(EDescriptor descriptor, EMouseButton mouseButton, ActionHandler handler)
            : this(descriptor, handler)
        {
        }

        public TAction(EDescriptor descriptor, ActionHandler handler)
            : this()
        {
            mDescriptor = descriptor;
            mHandler = handler;
        }

        public Vector2 Analog { get; private set; }
        public Vector2 MouseMove { get; private set; }
        public int MouseScroll { get; private set; }

        public bool IsMouse
        {
            get { return mDescriptor >= EDescriptor.Mouse && mDescriptor <= EDescriptor.MouseScrollWheel; }
        }

        // Calls the handler when the descriptor holds on this frame's input.
        internal void Dispatch(CInputState previous, CInputState current)
        {
            bool fire = false;
            switch (mDescriptor)
            {
                case EDescriptor.Key: fire = current.mKeys.Contains(mKey) && !previous.mKeys.Contains(mKey); break;
                case EDescriptor.KeyDown: fire = current.mKeys.Contains(mKey); break;
                case EDescriptor.KeyUp: fire = !current.mKeys.Contains(mKey) && previous.mKeys.Contains(mKey); break;
                case EDescriptor.Mouse: fire = current.mMouseMove != Vector2.Zero; break;
                case EDescriptor.MouseDown: fire = current.mMouseLeft && !previous.mMouseLeft; break;
                case EDescriptor.MousePressed: fire = current.mMouseLeft; break;
                case EDescriptor.MouseScrollWheel: fire = current.mMouseScroll != 0; break;
                case EDescriptor.GamePadDown: fire = current.mButtons.Contains(mButton) && !previous.mButtons.Contains(mButton); break;
                case EDescriptor.GamePadPressed: fire = current.mButtons.Contains(mButton); break;
                // The sticks fire while pushed and once more on the frame they come back to zero.
                case EDescriptor.GamePadAnalog: fire = current.mStick != Vector2.Zero || previous.mStick != Vector2.Zero; break;
                case EDescriptor.GamePadLookAnalog: fire = current.mLook != Vector2.Zero || previous.mLook != Vector2.Zero; break;
            }
            if (fire && mHandler != null)
            {
                Analog = mDescriptor == EDescriptor.GamePadLookAnalog ? current.mLook : current.mStick;
                MouseMove = current.mMouseMove;
                MouseScroll = current.mMouseScroll;
                mHandler(this, EControllerId.Id0);
            }
        }
    }

    public class CActionGroup
    {
        private List<TAction> mActions = new List<TAction>();

        public void AddAction(TAction action)
        {
            mActions.Add(action);
        }

        internal void Dispatch(CInputState previous, CInputState current)
        {
            foreach (TAction action in mActions.ToArray())
            {
                action.Dispatch(previous, current);
            }
        }
    }

    public interface IController
    {
        PlayerIndex PlayerIndex { get; }
        bool CanPurchase { get; }
        float LeftMotorVibrationAmount { get; set; }
        float RightMotorVibrationAmount { get; set; }
        TTime LeftMotorVibrationTimer { get; set; }
        TTime RightMotorVibrationTimer { get; set; }
    }

    /// <summary>
    /// Player one's controller; a motor's rumble is printed as it starts.
    /// </summary>
    internal class CController : IController
    {
        private float[] mAmounts = new float[2];
        private TTime[] mTimers = new TTime[2];

        public CController(bool canPurchase)
        {
            CanPurchase = canPurchase;
        }

        public PlayerIndex PlayerIndex
        {
            get { return PlayerIndex.One; }
        }

        public bool CanPurchase { get; private set; }

        public float LeftMotorVibrationAmount
        {
            get { return mAmounts[0]; }
            set { mAmounts[0] = value; }
        }

        public float RightMotorVibrationAmount
        {
            get { return mAmounts[1]; }
            set { mAmounts[1] = value; }
        }

        public TTime LeftMotorVibrationTimer
        {
            get { return mTimers[0]; }
            set { Vibrate(0, value); }
        }

        public TTime RightMotorVibrationTimer
        {
            get { return mTimers[1]; }
            set { Vibrate(1, value); }
        }

        private void Vibrate(int motor, TTime time)
        {
            if (mTimers[motor] <= TTime.ZERO)
            {
                CScreen.Print(string.Format(CultureInfo.InvariantCulture, "rumble {0} {1} for {2}s", motor == 0 ? "left" : "right", mAmounts[motor], time.FloatSeconds));
            }
            mTimers[motor] = time;
        }

        internal void Update(TTime elapsed)
        {
            for (int motor = 0; motor < 2; motor++)
            {
                mTimers[motor] = mTimers[motor] <= elapsed ? TTime.ZERO : mTimers[motor] - elapsed;
            }
        }
    }

    /// <summary>
    /// What player one holds on one frame.
    /// </summary>
    internal class CInputState
    {
        public HashSet<Keys> mKeys = new HashSet<Keys>();
        public HashSet<Buttons> mButtons = new HashSet<Buttons>();
        public bool mMouseLeft;
        public Vector2 mMouseMove;
        public int mMouseScroll;
        public Vector2 mStick;
        public Vector2 mLook;

        // Reads one input line: "[N] TOKEN..."; gives the frame count (0 for a line with only a
        // comment) and whether the screen is to be shown after them.
        public static CInputState Parse(string line, out int frames, out bool show)
        {
            CInputState state = new CInputState();
            int comment = line.IndexOf('#');
            string[] tokens = (comment >= 0 ? line.Substring(0, comment) : line).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            frames = comment >= 0 && tokens.Length == 0 ? 0 : 1;
            show = false;
            foreach (string token in tokens)
            {
                Keys key;
                Buttons button;
                if (token == "show")
                {
                    show = true;
                }
                else if (token.StartsWith("[") && token.EndsWith("]"))
                {
                    frames = int.Parse(token.Substring(1, token.Length - 2), CultureInfo.InvariantCulture);
                }
                else if (token == "mouse.Left")
                {
                    state.mMouseLeft = true;
                }
                else if (token.StartsWith("mouse.move="))
                {
                    state.mMouseMove = ParseVector2(token);
                }
                else if (token.StartsWith("mouse.scroll="))
                {
                    state.mMouseScroll = int.Parse(token.Substring(13), CultureInfo.InvariantCulture);
                }
                else if (token.StartsWith("stick="))
                {
                    state.mStick = ParseVector2(token);
                }
                else if (token.StartsWith("look="))
                {
                    state.mLook = ParseVector2(token);
                }
                else if (token.StartsWith("pad.") && Enum.TryParse(token.Substring(4), out button))
                {
                    state.mButtons.Add(button);
                }
                else if (Enum.TryParse(token, out key))
                {
                    state.mKeys.Add(key);
                }
                else
                {
                    throw new FormatException("Unknown input token " + token);
                }
            }
            return state;
        }

        private static Vector2 ParseVector2(string token)
        {
            string[] parts = token.Substring(token.IndexOf('=') + 1).Split(',');
            return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }
}

namespace Engine.Input.API
{
    public static class ControllerManager
    {
        private static CController mController;
        private static Games.Action.CCommonProfileData mProfile;

        // Sign-in stand-in: player one signs in with the profile loaded from the save folder.
        internal static void SignIn(bool canPurchase, Games.Action.CCommonProfileData profile)
        {
            mController = new CController(canPurchase);
            mProfile = profile;
        }

        internal static void Update(TTime elapsed)
        {
            if (mController != null)
            {
                mController.Update(elapsed);
            }
        }

        internal static void Reset()
        {
            mController = null;
            mProfile = null;
        }

        public static IController GetActiveController(int index)
        {
            return index == 0 ? mController : null;
        }

        public static IController GetController(EControllerId controllerId)
        {
            return GetActiveController((int)controllerId);
        }

        public static T GetProfileData<T>(EControllerId controllerId) where T : Games.Action.CCommonProfileData
        {
            return controllerId == EControllerId.Id0 ? mProfile as T : null;
        }
    }
}
