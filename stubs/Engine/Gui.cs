// Stand-in for the game's engine: layers, menus, dialogs, windows and the layer manager. The
// renderer stand-in prints a line as layers open and close, and the open layers on "show".
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using Engine.Input;
using Microsoft.Xna.Framework.Input;

namespace Engine.Gui
{
    /// <summary>
    /// Layers are built from XML layouts and kept by name in LayerManager, which also keeps the
    /// open ones in the order they were opened. On each frame, LayerManager.Update gives input only
    /// to the last open layer that captures input. It then updates each layer from a copy of the
    /// open list, so a layer closed during that pass is skipped and a layer opened during it waits
    /// for the next frame. A CLayer makes a CSpinner for each Spinner element and a CLabel for
    /// every other child element, and counts its time since opening, so that a Duration in the
    /// layout can close it. CMenu and CDialog bind keys and pad buttons through a CActionGroup.
    /// CMenu keeps focus on visible windows that can take focus, and for a button with no callback
    /// it uses the button's Open or Close attribute. CDialog reads its CDialogParams when it opens
    /// and calls the matching callback once it has closed itself. A layer name that is not known
    /// throws from the dictionary lookups, and Show prints the open layers from the bottom up.
    /// </summary>
    public delegate void CallbackHandler();

    /// <summary>
    /// A layer's entry in GameParams.xml: its name, class, whether it captures input, its windows.
    /// </summary>
    public class CLayerParams
    {
        internal XElement mLayout;

        internal CLayerParams(XElement layout)
        {
            mLayout = layout;
        }

        internal string Name
        {
            get { return (string)mLayout.Attribute("Name"); }
        }

        internal string Attribute(string name)
        {
            return (string)mLayout.Attribute(name);
        }
    }

    public class CWindow
    {
        internal XElement mLayout;

        internal CWindow(XElement layout)
        {
            mLayout = layout;
            Name = (string)layout.Attribute("Name");
            Visible = (string)layout.Attribute("Hidden") != "true";
        }

        public string Name { get; private set; }
        public bool Visible { get; set; }

        internal virtual bool Focusable
        {
            get { return false; }
        }

        internal virtual string Describe()
        {
            return Name;
        }
    }

    /// <summary>
    /// A label, panel or button: its text is a buffer of the layout's length.
    /// </summary>
    public class CLabel : CWindow
    {
        internal CLabel(XElement layout)
            : base(layout)
        {
            string text = (string)layout.Attribute("Text") ?? "";
            int length = (int?)layout.Attribute("Length") ?? text.Length;
            Text = new StringBuilder(text.PadRight(length));
        }

        public StringBuilder Text { get; private set; }

        internal override bool Focusable
        {
            get { return mLayout.Name == "Button"; }
        }

        internal override string Describe()
        {
            return Name + ": " + Text;
        }
    }

    public class CSpinner : CLabel
    {
        private string[] mValues;
        private int mCurrentIndex;

        internal CSpinner(XElement layout)
            : base(layout)
        {
            mValues = CStringHelper.SplitCommaSeparated((string)layout.Attribute("Values"), true);
        }

        public int CurrentIndex
        {
            get { return mCurrentIndex; }
            set { mCurrentIndex = CMath.Clamp(value, 0, mValues.Length - 1); }
        }

        internal override bool Focusable
        {
            get { return true; }
        }

        internal override string Describe()
        {
            return base.Describe() + " < " + mValues[mCurrentIndex] + " >";
        }
    }

    /// <summary>
    /// A screen of windows; the layer at the top that captures input gets the input.
    /// </summary>
    public class CLayer
    {
        private List<CWindow> mWindows = new List<CWindow>();
        private List<CActionGroup> mActionGroups = new List<CActionGroup>();
        private TTime mOpenTime;

        public CLayer(CLayerParams param)
        {
            LayerParams = param;
            Name = param.Name;
            CaptureInput = param.Attribute("CaptureInput") == "true";
            foreach (XElement layout in param.mLayout.Elements())
            {
                mWindows.Add(layout.Name == "Spinner" ? new CSpinner(layout) : new CLabel(layout));
            }
        }

        internal CLayerParams LayerParams { get; private set; }
        internal string Name { get; private set; }
        public bool CaptureInput { get; private set; }
        public bool IsOpen { get; internal set; }

        public bool IsFadingOut
        {
            get { return false; }
        }

        internal List<CWindow> Windows
        {
            get { return mWindows; }
        }

        internal void Open(object param)
        {
            mOpenTime = TTime.ZERO;
            OnOpen(param);
        }

        protected internal virtual void OnOpen(object param)
        {
        }

        protected internal virtual void OnClose(bool closingAllLayers)
        {
        }

        protected internal virtual void OnGamePurchased()
        {
        }

        // A layer whose layout gives a duration in milliseconds closes itself after it.
        public virtual void Update(TTime elapsed)
        {
            mOpenTime = mOpenTime + elapsed;
            string duration = LayerParams.Attribute("Duration");
            if (duration != null && mOpenTime >= TTime.FromMilliseconds(int.Parse(duration)))
            {
                CloseThisLayer();
            }
        }

        public void CloseThisLayer()
        {
            API.LayerManager.CloseLayer(Name);
        }

        public CWindow GetWindow(string name)
        {
            return mWindows.Find(window => window.Name == name);
        }

        public void HideWindow(string name, bool hide)
        {
            GetWindow(name).Visible = !hide;
        }

        public void ChangeLabelText(string name, string text)
        {
            StringBuilder buffer = ((CLabel)GetWindow(name)).Text;
            buffer.Clear();
            buffer.Append(text);
        }

        protected void AddInputActionGroup(CActionGroup actionGroup)
        {
            mActionGroups.Add(actionGroup);
        }

        internal void DispatchInput(CInputState previous, CInputState current)
        {
            foreach (CActionGroup group in mActionGroups.ToArray())
            {
                group.Dispatch(previous, current);
            }
        }

        internal virtual void Show()
        {
            CScreen.Print("[" + Name + "]");
            foreach (CWindow window in mWindows)
            {
                if (window.Visible)
                {
                    CScreen.Print((IsFocused(window) ? "> " : "  ") + window.Describe());
                }
            }
        }

        internal virtual bool IsFocused(CWindow window)
        {
            return false;
        }
    }

    /// <summary>
    /// Moves focus over the visible buttons and spinners with Up/Down, accepts with Enter/pad.A,
    /// backs out with Escape/pad.B and steps a spinner with Left/Right. A button with no callback
    /// does what its layout says: Open a layer, or Close this one.
    /// </summary>
    public class CMenu : CLayer
    {
        private Dictionary<string, CallbackHandler> mCallbacks = new Dictionary<string, CallbackHandler>();
        private CWindow mFocus;

        public CMenu(CLayerParams param)
            : base(param)
        {
            CActionGroup group = new CActionGroup();
            group.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Up, (action, id) => MoveFocus(-1)));
            group.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Down, (action, id) => MoveFocus(1)));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadDown, Buttons.DPadUp, (action, id) => MoveFocus(-1)));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadDown, Buttons.DPadDown, (action, id) => MoveFocus(1)));
            group.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Left, (action, id) => StepSpinner(-1)));
            group.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Right, (action, id) => StepSpinner(1)));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadDown, Buttons.DPadLeft, (action, id) => StepSpinner(-1)));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadDown, Buttons.DPadRight, (action, id) => StepSpinner(1)));
            group.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Enter, (action, id) => Accept()));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadDown, Buttons.A, (action, id) => Accept()));
            group.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Escape, (action, id) => CloseThisLayer()));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadDown, Buttons.B, (action, id) => CloseThisLayer()));
            AddInputActionGroup(group);
        }

        public void RegisterButtonCallback(string buttonName, CallbackHandler callback)
        {
            mCallbacks[buttonName] = callback;
        }

        protected internal override void OnOpen(object param)
        {
            base.OnOpen(param);
            ResetFocus();
        }

        public void ClearFocus()
        {
            mFocus = null;
        }

        public void ResetFocus()
        {
            mFocus = Windows.Find(window => window.Visible && window.Focusable);
        }

        internal override bool IsFocused(CWindow window)
        {
            return window == mFocus;
        }

        protected internal virtual void OnSpinnerChanged(CSpinner spinner)
        {
        }

        private void MoveFocus(int step)
        {
            List<CWindow> focusable = Windows.FindAll(window => window.Visible && window.Focusable);
            int index = focusable.IndexOf(mFocus) + step;
            if (index >= 0 && index < focusable.Count)
            {
                mFocus = focusable[index];
            }
        }

        private void StepSpinner(int step)
        {
            CSpinner spinner = mFocus as CSpinner;
            if (spinner != null)
            {
                int index = spinner.CurrentIndex;
                spinner.CurrentIndex = index + step;
                if (spinner.CurrentIndex != index)
                {
                    OnSpinnerChanged(spinner);
                }
            }
        }

        private void Accept()
        {
            if (mFocus == null || mFocus is CSpinner)
            {
                return;
            }
            CallbackHandler callback;
            if (mCallbacks.TryGetValue(mFocus.Name, out callback) && callback != null)
            {
                callback();
            }
            else if ((string)mFocus.mLayout.Attribute("Open") != null)
            {
                API.LayerManager.OpenLayer((string)mFocus.mLayout.Attribute("Open"));
            }
            else if ((string)mFocus.mLayout.Attribute("Close") == "true")
            {
                CloseThisLayer();
            }
        }
    }

    public class CDialogParams
    {
        public CDialogParams(CallbackHandler onAccept, CallbackHandler onCancel)
        {
            OnAccept = onAccept;
            OnCancel = onCancel;
        }

        internal CallbackHandler OnAccept { get; private set; }
        internal CallbackHandler OnCancel { get; private set; }
    }

    /// <summary>
    /// Closes on accept (Enter/pad.A) or cancel (Escape/pad.B), then calls the matching callback
    /// of the CDialogParams it was opened with.
    /// </summary>
    public class CDialog : CLayer
    {
        private CDialogParams mDialogParams;

        public CDialog(CLayerParams param)
            : base(param)
        {
            CActionGroup group = new CActionGroup();
            group.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Enter, (action, id) => Close(true)));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadDown, Buttons.A, (action, id) => Close(true)));
            group.AddAction(new TAction(TAction.EDescriptor.Key, Keys.Escape, (action, id) => Close(false)));
            group.AddAction(new TAction(TAction.EDescriptor.GamePadDown, Buttons.B, (action, id) => Close(false)));
            AddInputActionGroup(group);
        }

        protected internal override void OnOpen(object param)
        {
            base.OnOpen(param);
            mDialogParams = param as CDialogParams;
        }

        private void Close(bool accept)
        {
            CDialogParams dialogParams = mDialogParams;
            CloseThisLayer();
            CallbackHandler callback = dialogParams == null ? null : accept ? dialogParams.OnAccept : dialogParams.OnCancel;
            if (callback != null)
            {
                callback();
            }
        }
    }
}

namespace Engine.Gui.API
{
    public static class LayerManager
    {
        private static Dictionary<string, CLayer> mLayers = new Dictionary<string, CLayer>();
        private static List<CLayer> mOpenLayers = new List<CLayer>();

        internal static void Reset()
        {
            mLayers.Clear();
            mOpenLayers.Clear();
        }

        internal static void Add(CLayer layer)
        {
            mLayers[layer.Name] = layer;
        }

        internal static bool AnyOpen
        {
            get { return mOpenLayers.Count > 0; }
        }

        internal static CLayer GetLayer(string name)
        {
            return mLayers[name];
        }

        internal static bool IsOpen(string name)
        {
            return mLayers[name].IsOpen;
        }

        public static void OpenLayer(string name)
        {
            OpenLayer(name, null);
        }

        // Opening a layer that is open already only restarts its time.
        public static void OpenLayer(string name, object param)
        {
            CLayer layer = mLayers[name];
            if (layer.IsOpen)
            {
                layer.Open(param);
                return;
            }
            mOpenLayers.Add(layer);
            layer.IsOpen = true;
            CScreen.Print("open " + name);
            layer.Open(param);
        }

        public static void CloseLayer(string name)
        {
            CloseLayer(mLayers[name], false);
        }

        private static void CloseLayer(CLayer layer, bool closingAllLayers)
        {
            if (layer.IsOpen)
            {
                mOpenLayers.Remove(layer);
                layer.IsOpen = false;
                CScreen.Print("close " + layer.Name);
                layer.OnClose(closingAllLayers);
            }
        }

        internal static void CloseAllLayers()
        {
            while (mOpenLayers.Count > 0)
            {
                CloseLayer(mOpenLayers[mOpenLayers.Count - 1], true);
            }
        }

        internal static void Update(TTime elapsed, CInputState previous, CInputState current)
        {
            CLayer input = mOpenLayers.FindLast(layer => layer.CaptureInput);
            if (input != null)
            {
                input.DispatchInput(previous, current);
            }
            foreach (CLayer layer in mOpenLayers.ToArray())
            {
                if (layer.IsOpen)
                {
                    layer.Update(elapsed);
                }
            }
        }

        internal static void NotifyGamePurchased()
        {
            foreach (CLayer layer in mOpenLayers.ToArray())
            {
                layer.OnGamePurchased();
            }
        }

        internal static void Show()
        {
            foreach (CLayer layer in mOpenLayers)
            {
                layer.Show();
            }
        }
    }
}
