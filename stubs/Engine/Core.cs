// Stand-in for the game's engine: basic types, math, strings, properties, reflection, the
// platform (billing stand-in) and the error screen. Headless: the screen is standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Xna.Framework;

namespace Engine
{
    public struct TTime
    {
        public static readonly TTime ZERO = new TTime();

        private long mMicroseconds;

        public static TTime FromMilliseconds(int milliseconds)
        {
            return FromMicroseconds(milliseconds * 1000L);
        }

        internal static TTime FromMicroseconds(long microseconds)
        {
            TTime time = new TTime();
            time.mMicroseconds = microseconds;
            return time;
        }

        public float FloatSeconds
        {
            get { return mMicroseconds / 1000000.0f; }
        }

        public int IntSeconds
        {
            get { return (int)(mMicroseconds / 1000000); }
        }

        public void GetAsStopWatch(out int minutes, out int seconds, out int milliseconds)
        {
            long totalMilliseconds = mMicroseconds / 1000;
            minutes = (int)(totalMilliseconds / 60000);
            seconds = (int)(totalMilliseconds / 1000 % 60);
            milliseconds = (int)(totalMilliseconds % 1000);
        }

        public static TTime operator +(TTime a, TTime b)
        {
            return FromMicroseconds(a.mMicroseconds + b.mMicroseconds);
        }

        public static TTime operator -(TTime a, TTime b)
        {
            return FromMicroseconds(a.mMicroseconds - b.mMicroseconds);
        }

        public static bool operator >=(TTime a, TTime b)
        {
            return a.mMicroseconds >= b.mMicroseconds;
        }

        public static bool operator <=(TTime a, TTime b)
        {
            return a.mMicroseconds <= b.mMicroseconds;
        }
    }

    public struct TVector2
    {
        public float X;
        public float Y;

        public TVector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static TVector2 operator *(TVector2 v, float f)
        {
            return new TVector2(v.X * f, v.Y * f);
        }
    }

    public struct TVector3
    {
        public float X;
        public float Y;
        public float Z;

        public TVector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public TVector3(Vector3 v)
            : this(v.X, v.Y, v.Z)
        {
        }

        public float Length
        {
            get { return ToXnaVector3().Length(); }
        }

        // The horizontal angle of the vector, measured from +Z towards +X.
        public TAngle AngleXZ
        {
            get { return new TAngle((float)Math.Atan2(X, Z), TAngle.EUnits.Radians); }
        }

        public void Normalize()
        {
            float length = Length;
            if (length > 0.0f)
            {
                X /= length;
                Y /= length;
                Z /= length;
            }
        }

        public Vector3 ToXnaVector3()
        {
            return new Vector3(X, Y, Z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", X, Y, Z);
        }

        public static TVector3 operator +(TVector3 a, TVector3 b)
        {
            return new TVector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static TVector3 operator -(TVector3 a, TVector3 b)
        {
            return new TVector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static TVector3 operator -(TVector3 a)
        {
            return new TVector3(-a.X, -a.Y, -a.Z);
        }

        public static TVector3 operator *(TVector3 a, float f)
        {
            return new TVector3(a.X * f, a.Y * f, a.Z * f);
        }
    }

    public struct TAngle
    {
        public enum EUnits
        {
            Degrees,
            Radians
        }

        private float mRadians;

        public TAngle(float degrees)
            : this(degrees, EUnits.Degrees)
        {
        }

        public TAngle(float value, EUnits units)
        {
            mRadians = units == EUnits.Degrees ? MathHelper.ToRadians(value) : value;
        }

        public float Radians
        {
            get { return mRadians; }
        }

        public float Degrees
        {
            get { return MathHelper.ToDegrees(mRadians); }
        }
    }

    public struct TAngle3
    {
        public TAngle Yaw { get; set; }
        public TAngle Pitch { get; set; }
        public TAngle Roll { get; set; }

        // Yaw 0 and pitch 0 look along +Z; a positive pitch looks down.
        public TVector3 LookAtVector
        {
            get
            {
                float cosPitch = (float)Math.Cos(Pitch.Radians);
                return new TVector3((float)Math.Sin(Yaw.Radians) * cosPitch, -(float)Math.Sin(Pitch.Radians), (float)Math.Cos(Yaw.Radians) * cosPitch);
            }
        }
    }

    public static class CMath
    {
        public const float Pi = (float)Math.PI;

        private static Random mRandom = new Random();

        public static int Clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static float Abs(float value)
        {
            return Math.Abs(value);
        }

        public static float Lerp(float from, float to, float amount)
        {
            return from + (to - from) * amount;
        }

        public static float Sin(float radians)
        {
            return (float)Math.Sin(radians);
        }

        public static int Round(float value)
        {
            return (int)Math.Round(value);
        }

        public static int GetRandomInt(int count)
        {
            return mRandom.Next(count);
        }
    }

    public class CArray<T>
    {
        private List<T> mItems = new List<T>();

        public int Size
        {
            get { return mItems.Count; }
        }

        public void Add(T item)
        {
            mItems.Add(item);
        }

        public T Get(int index)
        {
            return mItems[index];
        }

        public void RemoveAt(int index)
        {
            mItems.RemoveAt(index);
        }

        public bool ValidIndex(int index)
        {
            return index >= 0 && index < mItems.Count;
        }

        internal void Clear()
        {
            mItems.Clear();
        }
    }

    public static class CStringHelper
    {
        public static string[] SplitCommaSeparated(string text, bool trim)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            string[] parts = text.Split(',');
            for (int i = 0; trim && i < parts.Length; i++)
            {
                parts[i] = parts[i].Trim();
            }
            return parts;
        }

        // Writes the digits of number from index on, as far as the buffer goes, and moves index on.
        public static void CopyNumberDigitsLeftAlign(int number, StringBuilder buffer, ref int index)
        {
            string digits = number.ToString(CultureInfo.InvariantCulture);
            for (int i = 0; i < digits.Length && index < buffer.Length; i++)
            {
                buffer[index++] = digits[i];
            }
        }

        public static void FillString(char character, StringBuilder buffer, int index)
        {
            for (int i = index; i < buffer.Length; i++)
            {
                buffer[i] = character;
            }
        }
    }

    /// <summary>
    /// Named properties of a layout or data entry; a missing property reads as 0, null or zero.
    /// </summary>
    public class CPropertyParser
    {
        private Dictionary<string, string> mProperties = new Dictionary<string, string>();

        internal void Set(string name, string value)
        {
            mProperties[name] = value;
        }

        public string GetStringProperty(string name)
        {
            string value;
            return mProperties.TryGetValue(name, out value) ? value : null;
        }

        public string[] GetStringArrayProperty(string name)
        {
            return CStringHelper.SplitCommaSeparated(GetStringProperty(name), true);
        }

        public float GetFloatProperty(string name)
        {
            string value = GetStringProperty(name);
            return value != null ? float.Parse(value, CultureInfo.InvariantCulture) : 0.0f;
        }

        public int GetIntProperty(string name)
        {
            string value = GetStringProperty(name);
            return value != null ? int.Parse(value, CultureInfo.InvariantCulture) : 0;
        }

        public TVector3 GetVector3Property(string name)
        {
            return ParseVector3(GetStringProperty(name));
        }

        internal static TVector3 ParseVector3(string text)
        {
            string[] parts = CStringHelper.SplitCommaSeparated(text, true);
            if (parts == null)
            {
                return new TVector3();
            }
            return new TVector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Creates the game's classes by name, from the assemblies added and the engine's own.
    /// </summary>
    public static class CReflectionHelper
    {
        private static List<Assembly> mAssemblies = new List<Assembly>() { typeof(CReflectionHelper).Assembly };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddCurrentAssembly()
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            if (!mAssemblies.Contains(assembly))
            {
                mAssemblies.Insert(0, assembly);
            }
        }

        internal static T CreateInstance<T>(string className, params object[] args)
        {
            foreach (Assembly assembly in mAssemblies)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.Name == className && typeof(T).IsAssignableFrom(type))
                    {
                        return (T)Activator.CreateInstance(type, args);
                    }
                }
            }
            throw new TypeLoadException("No class named " + className);
        }
    }

    /// <summary>
    /// The platform. Billing stand-in: the game is never bought here; only a test may call
    /// MarkGameBoughtForTest.
    /// </summary>
    public static class CPlatform
    {
        private static bool mDemoVersion = true;

        public static bool IsPC
        {
            get { return true; }
        }

        public static bool IsDemoVersion
        {
            get { return mDemoVersion; }
        }

        internal static void Reset()
        {
            mDemoVersion = true;
        }

        public static void ShowMarketplaceDialog(PlayerIndex playerIndex)
        {
            CScreen.Print("marketplace " + playerIndex + ": nothing was bought");
        }

        // For tests only: marks the game bought and tells the open layers and the running level.
        public static void MarkGameBoughtForTest()
        {
            mDemoVersion = false;
            Gui.API.LayerManager.NotifyGamePurchased();
        }
    }

    /// <summary>
    /// Screen stand-in: every line goes to standard output.
    /// </summary>
    internal static class CScreen
    {
        public static void Print(string line)
        {
            Console.Out.WriteLine(line);
            Console.Out.Flush();
        }
    }

    /// <summary>
    /// Error screen: prints the exception, then waits for accept (Enter or pad.A) or the end of
    /// input.
    /// </summary>
    public class CExceptionHandler : IDisposable
    {
        private Exception mException;

        public CExceptionHandler(Exception exception, PlayerIndex playerIndex, string fontName)
        {
            mException = exception;
        }

        public void Run()
        {
            CScreen.Print("error: " + mException.GetType().Name + ": " + mException.Message);
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                int frames;
                bool show;
                Input.CInputState input = Input.CInputState.Parse(line, out frames, out show);
                if (input.mKeys.Contains(Microsoft.Xna.Framework.Input.Keys.Enter) || input.mButtons.Contains(Microsoft.Xna.Framework.Input.Buttons.A))
                {
                    break;
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
