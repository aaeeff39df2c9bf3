// Stand-in for the game's engine: sound. Nothing is heard; a sound that plays prints
// "sound NAME" at the volume the profile sets (nothing at volume 0).
using Engine.Audio.API;

namespace Engine.Audio
{
    /// <summary>
    /// A character's sound source: it counts as playing for half a second after Play, then as
    /// stopped, with StoppedTime since.
    /// </summary>
    public class CSource
    {
        private static readonly TTime mPlayTime = TTime.FromMilliseconds(500);

        private string mName;
        private TTime mTime;

        internal CSource(string name)
        {
            mName = name;
            IsStopped = true;
            mTime = TTime.FromMilliseconds(3600000);
            Volume = 1.0f;
        }

        public bool IsStopped { get; private set; }
        public float Volume { get; set; }

        public TTime StoppedTime
        {
            get { return IsStopped ? mTime : TTime.ZERO; }
        }

        public void Play()
        {
            Play(0);
        }

        public void Play(int variation)
        {
            IsStopped = false;
            mTime = TTime.ZERO;
            SoundPlayer.PlaySound(mName);
        }

        public void Play3D(TVector3 position)
        {
            Play(0);
        }

        public void Stop()
        {
            IsStopped = true;
            mTime = TTime.ZERO;
        }

        internal void Update(TTime elapsed)
        {
            mTime = mTime + elapsed;
            if (!IsStopped && mTime >= mPlayTime)
            {
                Stop();
            }
        }
    }
}

namespace Engine.Audio.API
{
    public static class SoundPlayer
    {
        // Volumes from 0 to 10, as the profile holds them.
        internal static int SoundVolume { get; set; }
        internal static int MusicVolume { get; set; }

        public static void PlaySound(string name)
        {
            if (SoundVolume > 0)
            {
                CScreen.Print("sound " + name + " (volume " + SoundVolume + ")");
            }
        }

        public static void PlaySound(string name, float pan)
        {
            PlaySound(name);
        }
    }
}
